// Stand-in for Mono.Android's Android.App/.Widget/.Graphics (not available here): app, activity, dialogs and toasts printed for the console host.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) => Context = this;
        public static Context Context { get; private set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        // The host phone has granted the app every permission it asks for.
        public Permission CheckSelfPermission(string permission) => Permission.Granted;
        /// <summary>
        /// RequestPermissions calls OnRequestPermissionsResult at once, on the caller's thread,
        /// with every permission granted. On Android the system first shows a prompt the user may
        /// refuse, and the result arrives later.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, _ => Permission.Granted));
    }

    public class AlertDialog : Java.Lang.Object
    {
        readonly List<(string Label, int Which, EventHandler<DialogClickEventArgs> Handler)> buttons;
        AlertDialog(List<(string, int, EventHandler<DialogClickEventArgs>)> buttons) => this.buttons = buttons;

        // Host hook: the dialog on screen (null once a button closed it).
        public static AlertDialog LastShown { get; private set; }

        // Host hook: the user presses the button labelled `label`; the dialog closes.
        public void Press(string label)
        {
            var button = buttons.Find(b => b.Label == label);
            if (button.Label == null) throw new ArgumentException($"no button '{label}'", nameof(label));
            if (LastShown == this) LastShown = null;
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
        }

        public class Builder
        {
            string title, message;
            readonly List<(string, int, EventHandler<DialogClickEventArgs>)> buttons = new();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons.Add((text, -1, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons.Add((text, -2, handler)); return this; }
            public AlertDialog Show()
            {
                Console.WriteLine($"[dialog] {title}: {message} " + string.Join(" ", buttons.Select(b => $"[{b.Item1}]")));
                return LastShown = new AlertDialog(buttons);
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) => this.text = text;
        /// <summary>
        /// MakeText ignores the context and the duration and keeps only the text, which Show
        /// prints. Android's toast stays on screen for a short or long time depending on the
        /// duration.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new(text);
        public void Show() => Console.WriteLine($"[toast] {text}");
    }
}

namespace Android.Graphics
{
    public abstract class Bitmap : Java.Lang.Object
    {
        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract int GetPixel(int x, int y);
    }

    public static class BitmapFactory
    {
        // Android resources are not shipped, so there is nothing to decode.
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => null;
    }

    public static class Color
    {
        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
        public static int GetBlueComponent(int color) => color & 0xFF;
    }
}
