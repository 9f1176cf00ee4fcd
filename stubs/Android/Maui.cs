// Stand-in for MAUI's Android-only MauiApplication and MauiAppCompatActivity (not available here), with hooks the host starts them by.
using Android.OS;
using Android.Runtime;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : global::Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }
        protected abstract MauiApp CreateMauiApp();

        // The app built by OnCreate.
        public MauiApp Application { get; private set; }

        // Host hook: Android's Application.onCreate, which builds the MAUI app.
        public virtual void OnCreate() => Application = CreateMauiApp();
    }

    public class MauiAppCompatActivity : global::Android.App.Activity
    {
        // Host hooks: Android's calls of the activity's lifecycle methods.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
    }
}
