/*
 * Android launcher activity that asks for runtime permissions when created and resumes a pending
 * APK install when the app comes back to the foreground. On SDK 31 and later, Bluetooth scan,
 * connect and fine location are requested in one prompt if scan or connect is missing. On older
 * versions only the microphone is requested. OnResume hands a flagged install back to
 * InstallApkHelper once the system lets the app install packages.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Widget;
using Microsoft.Maui.Controls.Maps;
using MideTra.Helpers;

namespace MideTra;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>
    /// The request codes tell the two prompts apart in OnRequestPermissionsResult; only the
    /// Bluetooth code is handled there.
    /// </summary>
    private const int RequestBluetoothPermissionsId = 0;
    private const int RequestMicrophonePermissionsId = 2;


    protected override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        var bluetoothRequested = false;

        // SDK 31 is Android 12, where Bluetooth scan and connect became runtime permissions.
        if ((int)Android.OS.Build.VERSION.SdkInt >= 31)
        {
            if (CheckSelfPermission(Android.Manifest.Permission.BluetoothScan) != Permission.Granted ||
                CheckSelfPermission(Android.Manifest.Permission.BluetoothConnect) != Permission.Granted)
            {
                RequestPermissions(new[]
                {
            Android.Manifest.Permission.BluetoothScan,
            Android.Manifest.Permission.BluetoothConnect,
            Android.Manifest.Permission.AccessFineLocation
        }, RequestBluetoothPermissionsId);
                bluetoothRequested = true;
            }
        }

        // Microphone access is requested on every launch until it is granted.
        // When the Bluetooth prompt is pending, the microphone prompt follows its result.
        if (!bluetoothRequested && CheckSelfPermission(Android.Manifest.Permission.RecordAudio) != Permission.Granted)
        {
            RequestPermissions(new[] { Android.Manifest.Permission.RecordAudio }, RequestMicrophonePermissionsId);
        }
    }
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        if (requestCode == RequestBluetoothPermissionsId)
        {
            var allPermissionsGranted = grantResults.All(grantResult => grantResult == Permission.Granted);

            // Runs whatever the user chose for Bluetooth, so a denial still leads on to the
            // microphone prompt.
            if (CheckSelfPermission(Android.Manifest.Permission.RecordAudio) != Permission.Granted)
            {
                RequestPermissions(new[] { Android.Manifest.Permission.RecordAudio }, RequestMicrophonePermissionsId);
            }
        }
    }

    protected override void OnResume()
    {
        base.OnResume();

        // The flag is cleared only once installs are allowed, so every resume without that
        // permission shows the toast again.
        if (InstallApkHelper.IsInstallRequested)
        {
            // Context'i Android.App.Application.Context üzerinden alın
            var context = Android.App.Application.Context;

            if (context.PackageManager.CanRequestPackageInstalls())
            {
                InstallApkHelper.IsInstallRequested = false;
                InstallApkHelper.ContinueApkInstall();
            }
            else
            {
                Toast.MakeText(context, "Bilinmeyen kaynaklara izin verilmedi.", ToastLength.Long).Show();
            }
        }
    }




}
