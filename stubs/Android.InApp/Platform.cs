// Stand-in for MAUI's Android-only Platform.CurrentActivity (Microsoft.Maui.Essentials on Android).
// Compiled into the app, since on net10.0 Essentials has an empty Platform class of the same name;
// this one shadows it (warning CS0436). The host sets it when it creates MainActivity.
namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; set; }
    }
}
