/*
 * Starts installing an APK through the Android package installer. InstallApk stores the path in a
 * static field. On Android 8.0 and later, if the app may not yet install packages, it shows a
 * dialog that can open the unknown-sources settings screen and then returns; otherwise it installs
 * at once. After the user returns, ContinueApkInstall retries with the stored path, and
 * IsInstallRequested records whether the settings screen was opened. PerformApkInstall checks that
 * the file exists and opens it through a FileProvider content URI.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.Core.Content;
using Android.OS;
using Java.IO;
using Android.Net;

namespace MideTra.Helpers
{
    public static class InstallApkHelper
    {
        /// <summary>
        /// This field is shared by InstallApk and ContinueApkInstall, so ContinueApkInstall only
        /// has a path after InstallApk has run.
        /// </summary>
        private static string _apkFilePath;

        // Kullanıcı ayarlara yönlendirildiyse, geri dönüşte yükleme tetiklenecek
        public static bool IsInstallRequested { get; set; } = false;

        public static void InstallApk(string filePath)
        {
            _apkFilePath = filePath;

            var context = Android.App.Application.Context;
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

            // Android 8.0 (API 26) ve üzeri için bilinmeyen kaynaklardan izin kontrolü
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                if (!context.PackageManager.CanRequestPackageInstalls())
                {
                    // İzin ekranı göster
                    new AlertDialog.Builder(activity)
                        .SetTitle("İzin Gerekiyor")
                        .SetMessage("Bu uygulamayı yüklemek için ayarlardan bilinmeyen kaynaklardan yüklemeye izin vermelisiniz.")
                        .SetPositiveButton("Ayarlar", (sender, args) =>
                        {
                            IsInstallRequested = true;
                            var intent = new Intent("android.settings.MANAGE_UNKNOWN_APP_SOURCES");
                            intent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName));
                            activity.StartActivity(intent);
                        })
                        .SetNegativeButton("İptal", (sender, args) =>
                        {
                            IsInstallRequested = false;
                        })
                        .Show();

                    // The install stays pending here. ContinueApkInstall goes straight to
                    // PerformApkInstall without repeating the permission check.
                    return;
                }
            }

            // İzin varsa direkt yükle
            PerformApkInstall();
        }

        // MainActivity.OnResume içinden çağrılacak metod
        public static void ContinueApkInstall()
        {
            PerformApkInstall();
        }

        // Gerçek kurulum
        private static void PerformApkInstall()
        {
            var context = Android.App.Application.Context;
            var apkFile = new Java.IO.File(_apkFilePath);

            if (apkFile.Exists() == false)
            {
                Toast.MakeText(context, "APK dosyası bulunamadı.", ToastLength.Long).Show();
                return;
            }

            // URI oluştur
            var apkUri = FileProvider.GetUriForFile(context,
                context.PackageName + ".fileprovider",
                apkFile);

            var installIntent = new Intent(Intent.ActionView);
            installIntent.SetDataAndType(apkUri, "application/vnd.android.package-archive");
            // The read grant lets the installer open the content URI. NewTask is required because
            // the intent is started from the application context, not an activity.
            installIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);

            context.StartActivity(installIntent);
        }
    }
}
