// Stand-in for Mono.Android's Android.Content/.OS/.Net/.Provider/.Runtime and the AndroidX FileProvider (not available here).
using Android.Content.PM;
using Android.Content.Res;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// SdkInt is fixed at UpsideDownCake (34) in this stub, so any code that checks for
            /// older versions never takes its older-version branch. On Android, SdkInt reports the
            /// running device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, IList<string>> lists = new();
        public void PutStringArrayList(string key, IList<string> value) => lists[key] = value;
        public IList<string> GetStringArrayList(string key) => lists.GetValueOrDefault(key);
    }

    public sealed class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid) => Uuid = uuid;
        public Java.Util.UUID Uuid { get; }
    }

    public static class Process
    {
        // Host hook: raised instead of ending the process; the host ends the program on it.
        public static event Action Killed;
        public static int MyPid() => Environment.ProcessId;
        public static void KillProcess(int pid)
        {
            if (pid == MyPid()) Killed?.Invoke();
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string value;
        Uri(string value) => this.value = value;
        public static Uri Parse(string uriString) => new(uriString);
        public override string ToString() => value;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageUnknownAppSources = "android.settings.MANAGE_UNKNOWN_APP_SOURCES";
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000 }

    public class PackageManager : Java.Lang.Object
    {
        // The host phone lets the app install packages.
        public bool CanRequestPackageInstalls() => true;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        // No Android resources are shipped, so every name is unknown (0, as Android answers).
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        // The package is the app: the assembly of the running Application subclass.
        public string PackageName => (Android.App.Application.Context ?? this).GetType().Assembly.GetName().Name.ToLowerInvariant();
        public PackageManager PackageManager { get; } = new();
        public Resources Resources { get; } = new();
        // Another app's screen: the console host reads it from standard output.
        public void StartActivity(Intent intent) => Console.WriteLine($"[activity] {intent.Action} {intent.Data}");
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public Intent(string action) => Action = action;
        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public IDictionary<string, string> Extras { get; } = new Dictionary<string, string>();
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;
        public int Which { get; }
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// GetUriForFile builds the URI from the authority and the file name alone and performs no
        /// checks. AndroidX's FileProvider maps the path through the paths configured for the
        /// authority and throws IllegalArgumentException for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}/{file.Name}");
    }
}

namespace Android.Database.Sqlite
{
    public static class SQLiteDatabase { }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant { }
}
