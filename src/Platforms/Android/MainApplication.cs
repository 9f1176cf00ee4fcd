using Android.App;
using Android.Runtime;

namespace MideTra;

/// <summary>
/// The class Android creates first; it builds the MAUI app, whose App then shows the first page.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp()
    {
        // The Android speech-to-text service that App looks up.
        DependencyService.Register<ISpeechToText, SpeechToTextImplementation>();
        return MauiProgram.CreateMauiApp();
    }
}
