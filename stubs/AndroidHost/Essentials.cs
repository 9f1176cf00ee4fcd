// Console stand-in for the Android phone: the Essentials platform parts (storage, GPS, share, launcher,
// file picker) and the UI thread that plain net10.0 lacks.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace AndroidHost;

/// <summary>The phone's UI thread: a SynchronizationContext that is also MAUI's dispatcher.</summary>
public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(SendOrPostCallback, object)> _q = new();
    readonly Thread _t;
    volatile bool _running;
    public Action<Exception> Crashed;

    public UiThread()
    {
        _t = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var (cb, s) in _q.GetConsumingEnumerable())
            {
                _running = true;
                try { cb(s); } catch (Exception e) { Crashed?.Invoke(e); }
                _running = false;
            }
        }) { IsBackground = true, Name = "UI" };
        _t.Start();
    }

    public bool IsIdle => _q.Count == 0 && !_running;
    public override void Post(SendOrPostCallback d, object s) => _q.Add((d, s));
    public override void Send(SendOrPostCallback d, object s) { if (!IsDispatchRequired) d(s); else RunAsync(() => { d(s); return Task.CompletedTask; }).Wait(); }
    public override SynchronizationContext CreateCopy() => this;
    public bool IsDispatchRequired => Thread.CurrentThread != _t;
    public bool Dispatch(Action a) { Post(_ => a(), null); return true; }
    public bool DispatchDelayed(TimeSpan d, Action a) { _ = Task.Delay(d).ContinueWith(_ => Dispatch(a)); return true; }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    public IDispatcher GetForCurrentThread() => this;

    public Task<T> RunAsync<T>(Func<Task<T>> f)
    {
        var t = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(async _ => { try { t.SetResult(await f()); } catch (Exception e) { t.SetException(e); } }, null);
        return t.Task;
    }
    public Task RunAsync(Func<Task> f) => RunAsync(async () => { await f(); return 0; });
    public Task<T> RunAsync<T>(Func<T> f) => RunAsync(() => Task.FromResult(f()));

    sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        Timer _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;
        public void Start() { Stop(); _timer = new Timer(_ => ui.Dispatch(() => { if (!IsRunning) return; if (!IsRepeating) Stop(); Tick?.Invoke(this, EventArgs.Empty); }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan); }
        public void Stop() { _timer?.Dispose(); _timer = null; }
    }
}

/// <summary>Android's SharedPreferences: kept in HOST_DATA/preferences.json so they survive restarts.</summary>
sealed class JsonPreferences(string file) : IPreferences
{
    readonly Dictionary<string, Dictionary<string, string>> _all =
        File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file)) : new();

    Dictionary<string, string> Of(string shared) => _all.TryGetValue(shared ?? "", out var d) ? d : _all[shared ?? ""] = new();
    void Save() => File.WriteAllText(file, JsonSerializer.Serialize(_all, new JsonSerializerOptions { WriteIndented = true }));

    public bool ContainsKey(string key, string sharedName = null) { lock (_all) return Of(sharedName).ContainsKey(key); }
    public void Remove(string key, string sharedName = null) { lock (_all) { Of(sharedName).Remove(key); Save(); } }
    public void Clear(string sharedName = null) { lock (_all) { Of(sharedName).Clear(); Save(); } }
    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (_all)
        {
            if (value == null) Of(sharedName).Remove(key);
            else Of(sharedName)[key] = value is DateTime dt ? dt.ToString("O") : Convert.ToString(value, CultureInfo.InvariantCulture);
            Save();
        }
    }
    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        string s;
        lock (_all) if (!Of(sharedName).TryGetValue(key, out s)) return defaultValue;
        var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        try { return (T)(t == typeof(DateTime) ? DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : Convert.ChangeType(s, t, CultureInfo.InvariantCulture)); }
        catch (FormatException) { return defaultValue; }
    }
}

/// <summary>Android's SecureStorage (values encrypted with a Keystore key): the host keeps them in the process's memory.</summary>
sealed class HostSecureStorage : ISecureStorage
{
    readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> _values = new();
    public Task<string> GetAsync(string key) => Task.FromResult(_values.TryGetValue(key, out var v) ? v : null);
    public Task SetAsync(string key, string value) { _values[key] = value; return Task.CompletedTask; }
    public bool Remove(string key) => _values.TryRemove(key, out _);
    public void RemoveAll() => _values.Clear();
}

sealed class HostFileSystem(string data) : IFileSystem
{
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(data, "files")).FullName;
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(data, "cache")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

sealed class HostGps(Phone phone) : IGeolocation
{
    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(phone.Gps);
    /// <summary>
    /// Ignores the request's accuracy and timeout and the token, and at once gives the position
    /// last set with the gps command, where Android asks a location provider and can fail or give
    /// null.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(phone.Gps);
    public bool IsListeningForeground { get; private set; }
    /// <summary>
    /// Always true here, while Android reports whether location services are switched on.
    /// </summary>
    public bool IsEnabled => true;
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(IsListeningForeground = true);
    public void StopListeningForeground() => IsListeningForeground = false;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
    /// <summary>
    /// Never raised by this stub.
    /// </summary>
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;
    public void Moved() { if (IsListeningForeground) LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(phone.Gps)); }
}

sealed class HostShare(Phone phone) : IShare
{
    /// <summary>
    /// Prints the text instead of opening Android's share sheet.
    /// </summary>
    public Task RequestAsync(ShareTextRequest r) { phone.Print($"share text: {r.Title} {r.Text} {r.Uri}"); return Task.CompletedTask; }
    public Task RequestAsync(ShareFileRequest r) => Files(r.File);
    public Task RequestAsync(ShareMultipleFilesRequest r) => Files(r.Files.ToArray());
    Task Files(params ShareFile[] files)
    {
        var dir = Directory.CreateDirectory(Path.Combine(phone.DataDir, "shared")).FullName;
        // Copies each file into DataDir/shared, overwriting a file of the same name, instead of
        // handing it to another app through the share sheet.
        foreach (var f in files) { var to = Path.Combine(dir, Path.GetFileName(f.FullPath)); File.Copy(f.FullPath, to, true); phone.Print("shared: " + to); }
        return Task.CompletedTask;
    }
}

sealed class HostLauncher(Phone phone) : ILauncher
{
    /// <summary>
    /// Always true, whereas Android answers false when no installed app can handle the URI.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { phone.Print("open: " + uri); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { phone.Print("open file: " + request.File.FullPath); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

sealed class HostFilePicker(Phone phone) : IFilePicker
{
    /// <summary>
    /// Ignores the options' file types and title; without any user step it gives the file set by
    /// the file command, or null as a cancelled pick does.
    /// </summary>
    public Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(phone.PickedFile == null ? null : HostFile.Of(phone.PickedFile));
    public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) => await PickAsync(options) is { } f ? new[] { f } : Array.Empty<FileResult>();
}

/// <summary>net10.0's FileResult cannot open its file (Essentials leaves that to each platform): the picked file is a
/// FileResult subclass, emitted at run time, whose PlatformOpenReadAsync opens the file on disk.</summary>
public static class HostFile
{
    static Type _type;
    public static FileResult Of(string path) => (FileResult)Activator.CreateInstance(_type ??= Build(), path);
    public static Task<Stream> Open(FileBase f) => Task.FromResult<Stream>(File.OpenRead(f.FullPath));

    static Type Build()
    {
        var ab = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("HostFiles"), AssemblyBuilderAccess.Run);
        ab.SetCustomAttribute(new CustomAttributeBuilder(typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor([typeof(string)]), [typeof(FileBase).Assembly.GetName().Name]));
        var tb = ab.DefineDynamicModule("HostFiles").DefineType("HostFileResult", TypeAttributes.Public | TypeAttributes.Sealed, typeof(FileResult));
        var il = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]).GetILGenerator();
        il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldarg_1); il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor([typeof(string)])); il.Emit(OpCodes.Ret);
        var open = typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic);
        var m = tb.DefineMethod(open.Name, MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(Task<Stream>), Type.EmptyTypes);
        il = m.GetILGenerator(); il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Call, typeof(HostFile).GetMethod(nameof(Open))); il.Emit(OpCodes.Ret);
        tb.DefineMethodOverride(m, open);
        return tb.CreateType();
    }
}

sealed class NamedSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
        NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 14, NamedSize.Subtitle => 16, NamedSize.Title => 24, _ => 14,
    };
}
