// Console stand-in for the Android phone: starts the app the way Android does. The only file that names
// the app's and the Android stand-in's types; everything else is the phone itself.
using Android.Runtime;

namespace AndroidHost;

public static class Program
{
    /// <summary>Android's start: the Application object builds the MAUI app (MauiProgram.CreateMauiApp), MAUI resolves
    /// the application and creates its window, then the launcher activity is created and resumed.</summary>
    public static Task<Phone> StartAsync(string dataDir, string gps = null)
    {
        Android.OS.Process.Killed -= Killed;
        Android.OS.Process.Killed += Killed;
        return Phone.StartAsync(() =>
        {
            var application = new MideTra.MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            return application.Application;
        }, dataDir, () =>
        {
            Phone.Current.AnswerNativeDialog = Press;
            var activity = new MideTra.MainActivity();
            activity.PerformCreate(null);
            activity.PerformResume();
        }, gps);
    }

    static void Killed() => Phone.Current?.End();

    static bool Press(string label)
    {
        var dialog = Android.App.AlertDialog.LastShown;
        try { dialog?.Press(label); return dialog != null; }
        catch (ArgumentException e) { Phone.Current.Print(e.Message); return true; }
    }

    public static async Task Main()
    {
        var phone = await StartAsync(Environment.GetEnvironmentVariable("HOST_DATA") ?? "hostdata", Environment.GetEnvironmentVariable("HOST_GPS"));
        if (Environment.GetEnvironmentVariable("HOST_APK_URL") is { Length: > 0 } apk) Preferences.Default.Set("ApkUrl", apk);   // where "Versiyon Güncelle" downloads from
        await phone.RunConsoleAsync(Console.In, Console.Out);
    }
}
