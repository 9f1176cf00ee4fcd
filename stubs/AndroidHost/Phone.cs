// Console stand-in for the Android phone: set-up of the headless MAUI app (UI thread, Essentials parts,
// window with stub handlers, dialogs) and the command entry point shared by the console and the tests.
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace AndroidHost;

public sealed class Phone
{
    static readonly UiThread Ui = new();
    static int _httpInFlight;
    static bool _installed;
    readonly StringBuilder _out = new();
    readonly List<(string Text, Action<string> Answer)> _dialogs = new();
    readonly TaskCompletionSource _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    HostGps _gps;
    bool _inputEnded;

    public static Phone Current { get; private set; }
    public string DataDir { get; private init; }
    public MauiApp MauiApp { get; private set; }
    public Application App { get; private set; }
    public Window Window { get; private set; }
    public Location Gps { get; private set; }
    public string PickedFile { get; set; }
    public Task Ended => _ended.Task;
    public static int HttpInFlight => _httpInFlight;
    public Screen Screen { get; }
    /// <summary>Answers a native (Android stand-in) dialog when no MAUI dialog is open; set by Program.</summary>
    public Func<string, bool> AnswerNativeDialog { get; set; }
    public int PendingDialogs { get { lock (_dialogs) return _dialogs.Count; } }

    Phone(string dataDir) { DataDir = dataDir; Screen = new Screen(this); }

    /// <summary>Installs the phone's parts, then on the UI thread builds the app (createApp), resolves the
    /// application, creates its window and runs <paramref name="started"/> (the activity's OnCreate/OnResume).</summary>
    public static async Task<Phone> StartAsync(Func<MauiApp> createApp, string dataDir, Action started = null, string gps = null)
    {
        dataDir = Directory.CreateDirectory(dataDir ?? "hostdata").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);   // LocalApplicationData → the app's norvelia.db3
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture =
            new System.Globalization.CultureInfo("tr-TR");                  // the phone's language
        var p = Current = new Phone(dataDir);
        p.SetGps(gps ?? "41.0082,28.9784");
        InstallOnce();
        Install(typeof(Preferences), "SetDefault", new JsonPreferences(Path.Combine(dataDir, "preferences.json")));
        Install(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataDir));
        Install(typeof(SecureStorage), "SetDefault", new HostSecureStorage());
        Install(typeof(Geolocation), "SetDefault", p._gps = new HostGps(p));
        Install(typeof(Share), "SetDefault", new HostShare(p));
        Install(typeof(Launcher), "SetDefault", new HostLauncher(p));
        Install(typeof(FilePicker), "SetDefault", new HostFilePicker(p));
        Ui.Crashed = e => Current?.Print("! unhandled " + Short(e));
        await Ui.RunAsync(() =>
        {
            p.MauiApp = createApp();
            p.App = (Application)p.MauiApp.Services.GetRequiredService<IApplication>();
            // Dialogs are printed and wait for an answer command instead of showing a native
            // dialog: an alert is true only when the answer equals its Accept text, ignoring case;
            // an action sheet gives the matching button or else the typed text; a prompt gives
            // null when its Cancel text is typed.
            var ctx = new MauiContext(new HostServices(p.MauiApp.Services, new()
            {
                ["Microsoft.Maui.Controls.DisplayAlert"] = (Func<Page, AlertArguments, Task<bool>>)((_, a) =>
                    p.Ask($"alert: {a.Title} | {a.Message} [{string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(s => s != null))}]",
                          s => s != null && a.Accept != null && string.Equals(s, a.Accept, StringComparison.OrdinalIgnoreCase), false)),
                ["Microsoft.Maui.Controls.DisplayActionSheet"] = (Func<Page, ActionSheetArguments, Task<string>>)((_, a) =>
                    p.Ask($"choose: {a.Title} [{string.Join(" / ", new[] { a.Cancel, a.Destruction }.Concat(a.Buttons).Where(s => s != null))}]",
                          s => a.Buttons.Append(a.Cancel).Append(a.Destruction).FirstOrDefault(b => string.Equals(b, s, StringComparison.OrdinalIgnoreCase)) ?? s, a.Cancel)),
                ["Microsoft.Maui.Controls.DisplayPrompt"] = (Func<Page, PromptArguments, Task<string>>)((_, a) =>
                    p.Ask($"prompt: {a.Title} | {a.Message} \"{a.InitialValue}\" [{a.Accept} / {a.Cancel}]",
                          s => string.Equals(s, a.Cancel, StringComparison.OrdinalIgnoreCase) ? null : s, null)),
            }));
            p.App.Handler = new StubHandler(ctx);
            p.App.DescendantAdded += (_, e) => { if (e.Element is Page pg) pg.IsPlatformEnabled = true; };
            p.App.PageAppearing += (_, pg) => Screen.LayOut(pg);
            p.Window = (Window)((IApplication)p.App).CreateWindow(null);
            p.Window.Handler = new StubHandler(ctx);
            foreach (var el in ((IVisualTreeElement)p.Window).GetVisualTreeDescendants()) if (el is Page pg) pg.IsPlatformEnabled = true;
            if (p.Window.Page is { Handler: null } root) root.Handler = new StubHandler(ctx);
            ((IWindow)p.Window).Created();
            ((IWindow)p.Window).Activated();
            started?.Invoke();
            return 0;
        });
        return p;
    }

    static void Install(Type t, string method, object impl) =>
        t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new[] { impl });

    static void InstallOnce()
    {
        if (_installed) return;
        _installed = true;
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedSizes());
        DispatcherProvider.SetCurrent(Ui);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, new object[] { (Func<bool>)(() => !Ui.IsDispatchRequired), (Action<Action>)(a => Ui.Dispatch(a)) });
        DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
    }

    /// <summary>Counts requests of every HttpClient in the process (HttpHandlerDiagnosticListener Request/Response).</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref _httpInFlight);
            else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref _httpInFlight);
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>The window's services: the app's own plus the keyed dialog delegates MAUI's AlertManager asks for.</summary>
    sealed class HostServices(IServiceProvider app, Dictionary<string, object> keyed) : IServiceProvider, IKeyedServiceProvider
    {
        public object GetService(Type t) => app.GetService(t);
        public object GetKeyedService(Type t, object key) =>
            key is string s && keyed.TryGetValue(s, out var v) && t.IsInstanceOfType(v) ? v : (app as IKeyedServiceProvider)?.GetKeyedService(t, key);
        public object GetRequiredKeyedService(Type t, object key) => GetKeyedService(t, key) ?? throw new InvalidOperationException($"no {t} for {key}");
    }

    Task<T> Ask<T>(string text, Func<string, T> answer, T cancel)
    {
        Print(text);
        // Once input has ended, a dialog returns its cancel value at once, so an alert gives false
        // and a prompt gives null.
        if (_inputEnded) return Task.FromResult(cancel);
        var tcs = new TaskCompletionSource<T>();
        lock (_dialogs) _dialogs.Add((text, s => tcs.TrySetResult(s == null ? cancel : answer(s))));
        return tcs.Task;
    }

    /// <summary>Answers the oldest open dialog (null = cancel). False when none is open.</summary>
    public bool Answer(string text)
    {
        Action<string> a;
        // Dialogs are answered oldest first, one per call.
        lock (_dialogs) { if (_dialogs.Count == 0) return false; a = _dialogs[0].Answer; _dialogs.RemoveAt(0); }
        a(text);
        return true;
    }

    /// <summary>Standard input ended: every open and later dialog is cancelled.</summary>
    public string EndInput() { _inputEnded = true; Ui.Dispatch(() => { while (Answer(null)) { } }); return null; }

    public string End() { if (_ended.TrySetResult()) Print("-- the app's process ended"); return null; }

    public string SetGps(string latLon)
    {
        var parts = latLon.Split(',', StringSplitOptions.TrimEntries);
        Gps = new Location(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture),
                           double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)) { Timestamp = DateTimeOffset.Now };
        _gps?.Moved();
        return null;
    }

    public void Print(string line) { lock (_out) _out.AppendLine(line); }

    public string TakeOutput() { lock (_out) { var s = _out.ToString(); _out.Clear(); return s; } }

    public static string Short(Exception e)
    {
        e = e is TargetInvocationException { InnerException: { } i } ? i : e;
        return $"{e.GetType().Name}: {e.Message}\n   " + string.Join("\n   ", (e.StackTrace ?? "").Split('\n').Take(3).Select(l => l.Trim()));
    }

    public Task<T> RunAsync<T>(Func<T> f) => Ui.RunAsync(f);
    public Task RunAsync(Func<Task> f) => Ui.RunAsync(f);

    /// <summary>Waits until the UI thread has nothing to do and no HTTP request is in flight, 300 ms in a row.</summary>
    public async Task WaitIdleAsync(int timeoutMs = 60000)
    {
        var sw = Stopwatch.StartNew();
        for (int quiet = 0; quiet < 15 && sw.ElapsedMilliseconds < timeoutMs;)
        {
            await Task.Delay(20);
            quiet = Ui.IsIdle && _httpInFlight <= 0 && ThreadPool.PendingWorkItemCount == 0 ? quiet + 1 : 0;
        }
    }

    /// <summary>The console: one command per line from input, the phone's output after each; ends on quit,
    /// on the app killing its process, or at the end of input (open dialogs are then cancelled).</summary>
    public async Task RunConsoleAsync(TextReader input, TextWriter output)
    {
        output.Write(await DoAsync(""));
        while (!Ended.IsCompleted)
        {
            var read = Task.Run(input.ReadLine);
            if (await Task.WhenAny(read, Ended) != read) { output.Write(TakeOutput()); break; }
            var line = await read;
            if (line != null && Console.IsInputRedirected) output.WriteLine("> " + line);
            output.Write(await DoAsync(line));
            output.Flush();
            if (line == null) break;
        }
    }

    (string, string) Snapshot()
    {
        try { return (Screen.Where(), Screen.Show()); } catch (Exception e) { return (Screen.Where(), e.Message); }
    }

    /// <summary>Runs one command line as typed on standard input (null: the input ended); returns what the phone printed meanwhile.</summary>
    public async Task<string> DoAsync(string commandLine)
    {
        var line = (commandLine ?? "").Trim();
        var (verb, rest) = line.IndexOf(' ') is var i and > 0 ? (line[..i], line[(i + 1)..].Trim()) : (line, "");
        var before = await Ui.RunAsync(Snapshot);
        try
        {
            var r = commandLine == null ? EndInput()
                : verb == "quit" ? End()
                : verb == "answer" ? await Ui.RunAsync(() => Answer(rest) || AnswerNativeDialog?.Invoke(rest) == true ? null : "no dialog is open")
                : verb == "gps" ? SetGps(rest)
                : verb == "file" ? "file: " + (PickedFile = Path.GetFullPath(rest))
                : verb == "" ? null : await Ui.RunAsync(() => Screen.Do(verb, rest));
            if (!string.IsNullOrEmpty(r)) Print(r.TrimEnd());
        }
        catch (Exception e) { Print("! " + (e is HostError ? e.Message : Short(e))); }
        await WaitIdleAsync();
        var after = await Ui.RunAsync(Snapshot);
        if (after.Item1 != before.Item1) Print("-> " + after.Item1);
        else if (verb != "show")
            foreach (var l in after.Item2.Split('\n').Except(before.Item2.Split('\n')).Take(12)) Print("+ " + l);
        return TakeOutput();
    }
}

/// <summary>A handler without a platform view: navigation requests complete at once, each new root page gets one.</summary>
sealed class StubHandler(IMauiContext context) : IViewHandler
{
    public IElement VirtualView { get; private set; }
    public IMauiContext MauiContext { get; private set; } = context;
    /// <summary>
    /// No native view exists, so anything reading PlatformView gets null.
    /// </summary>
    public object PlatformView => null;
    public bool HasContainer { get => false; set { } }
    public object ContainerView => null;
    IView IViewHandler.VirtualView => VirtualView as IView;
    public void SetMauiContext(IMauiContext c) => MauiContext = c;
    public void SetVirtualView(IElement v) => VirtualView = v;
    public void UpdateValue(string property)
    {
        // Runs on any property update without looking at the property name, so a root page set
        // later on the window is given a handler at that point.
        if (VirtualView is Window { Page: { Handler: null } page }) page.Handler = new StubHandler(MauiContext);
    }
    public void Invoke(string command, object args = null)
    {
        // The requested stack is reported as finished within this call, with no animation or
        // native transition; any other command does nothing.
        if (command == "RequestNavigation" && args is NavigationRequest r && VirtualView is IStackNavigation n) n.NavigationFinished(r.NavigationStack);
    }
    public void DisconnectHandler() { }
    /// <summary>
    /// Every view measures as zero, so layout sizes carry no information in this host.
    /// </summary>
    public Size GetDesiredSize(double w, double h) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}
