// Stand-in for .NET MAUI Core, Essentials and Hosting (Microsoft.Maui.*): value types, the single main-thread
// dispatcher, display, file system, preferences, permissions, file picker, app builder. Nothing is drawn.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui
{
    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double u) : this(u, u, u, u) { }
        public Thickness(double h, double v) : this(h, v, h, v) { }
        public Thickness(double l, double t, double r, double b) { Left = l; Top = t; Right = r; Bottom = b; }
        public static implicit operator Thickness(double u) => new(u);
        public static Thickness Parse(string s)
        {
            var p = s.Split(',').Select(x => double.Parse(x.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return p.Length switch { 1 => new(p[0]), 2 => new(p[0], p[1]), _ => new(p[0], p[1], p[2], p[3]) };
        }
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static readonly GridLength Auto = new(1, GridUnitType.Auto);
        public static readonly GridLength Star = new(1, GridUnitType.Star);
        public static implicit operator GridLength(double v) => new(v);
        public static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (s.EndsWith("*")) return new(s.Length == 1 ? 1 : double.Parse(s[..^1], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
            return new(double.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public enum Aspect { AspectFit, AspectFill, Fill, Center }
    public enum TextAlignment { Start, Center, End, Justify }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }

    public class Keyboard
    {
        public static readonly Keyboard Default = new(), Chat = new(), Numeric = new(), Text = new();
    }

    public interface IViewHandler { void DisconnectHandler(); }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool IsDispatchRequired { get; }
        bool Dispatch(Action action);
        bool DispatchDelayed(TimeSpan delay, Action action);
    }

    // The one main thread: a queue of work run by the host on its main thread, with a SynchronizationContext
    // so that awaits started there come back there.
    public class Dispatcher : IDispatcher
    {
        public static Dispatcher Main { get; } = new();
        readonly BlockingCollection<Action> _fila = new();
        int _threadId = -1;
        public bool IsDispatchRequired => Environment.CurrentManagedThreadId != _threadId;
        public bool Dispatch(Action action) { _fila.Add(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) { _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action)); return true; }
        /// <summary>
        /// Returns Main on every thread, whereas MAUI gives null on a thread that has no
        /// dispatcher.
        /// </summary>
        public static IDispatcher GetForCurrentThread() => Main;

        // Makes the calling thread the main thread, runs `inicio` on it, then the queued work until the token ends.
        public void Run(CancellationToken token, Action inicio = null)
        {
            _threadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new Contexto(this));
            if (inicio != null) Dispatch(inicio);
            try
            {
                foreach (var acao in _fila.GetConsumingEnumerable(token))
                {
                    try { acao(); }
                    catch (Exception ex) { Console.Error.WriteLine($"[main thread] {ex}"); }
                }
            }
            catch (OperationCanceledException) { }
        }

        class Contexto(Dispatcher d) : SynchronizationContext
        {
            public override void Post(SendOrPostCallback cb, object state) => d.Dispatch(() => cb(state));
            public override void Send(SendOrPostCallback cb, object state)
            {
                if (!d.IsDispatchRequired) cb(state); else MainThread.InvokeOnMainThreadAsync(() => cb(state)).Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class MainThread
    {
        public static bool IsMainThread => !Dispatcher.Main.IsDispatchRequired;
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action(); else Dispatcher.Main.Dispatch(action);
        }
        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (IsMainThread) return Task.FromResult(func());
            var tcs = new TaskCompletionSource<T>();
            Dispatcher.Main.Dispatch(() => { try { tcs.SetResult(func()); } catch (Exception ex) { tcs.SetException(ex); } });
            return tcs.Task;
        }
        public static Task InvokeOnMainThreadAsync(Func<Task> func) => InvokeOnMainThreadAsync<Task>(func).Unwrap();
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> func) => InvokeOnMainThreadAsync<Task<T>>(func).Unwrap();
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    // Every permission the app asks for is answered Granted (Bluetooth included): there is no user to ask.
    public static class Permissions
    {
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }
        public class BasePlatformPermission : BasePermission { }
        public class Bluetooth : BasePlatformPermission { }
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => new T().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => new T().RequestAsync();
    }
}

namespace Microsoft.Maui.Devices
{
    public enum DisplayOrientation { Unknown, Portrait, Landscape }
    public enum DisplayRotation { Unknown, Rotation0, Rotation90, Rotation180, Rotation270 }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        { Width = width; Height = height; Density = density; Orientation = orientation; Rotation = rotation; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
    }

    public class DisplayInfoChangedEventArgs(DisplayInfo d) : EventArgs { public DisplayInfo DisplayInfo { get; } = d; }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Until the host sets it, the display is a fixed 1080 by 1920 portrait screen at density
        /// 1.
        /// </summary>
        static DisplayInfo _info = new(1080, 1920, 1, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
        // Set by the host (stand-in for the device); a change raises MainDisplayInfoChanged like a rotation does.
        public static DisplayInfo MainDisplayInfo
        {
            get => _info;
            set { _info = value; MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(value)); }
        }
        public static bool KeepScreenOn { get; set; }
    }
}

namespace Microsoft.Maui.Storage
{
    public interface IFileSystem { string AppDataDirectory { get; } string CacheDirectory { get; } }

    public class FileSystem : IFileSystem
    {
        // The app-data folder is given to the host on its command line.
        public static string AppDataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "appdata");
        /// <summary>
        /// Here the cache folder sits inside the app-data folder, so clearing app data also clears
        /// the cache. In MAUI the cache is a separate platform folder.
        /// </summary>
        public static string CacheDirectory => Path.Combine(AppDataDirectory, "cache");
        public static IFileSystem Current { get; } = new FileSystem();
        string IFileSystem.AppDataDirectory => AppDataDirectory;
        string IFileSystem.CacheDirectory => CacheDirectory;
    }

    // Kept in shared_prefs/preferences.json in the app-data folder (a folder of its own, as on Android: the app
    // clears the files at the top of its folder).
    public static class Preferences
    {
        static readonly object _lock = new();
        static string Arquivo => Path.Combine(FileSystem.AppDataDirectory, "shared_prefs", "preferences.json");
        static Dictionary<string, JsonElement> Ler() => File.Exists(Arquivo)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Arquivo)) : new();
        public static T Get<T>(string key, T defaultValue)
        {
            lock (_lock)
                return Ler().TryGetValue(key, out var v) ? v.Deserialize<T>() : defaultValue;
        }
        public static void Set<T>(string key, T value)
        {
            lock (_lock)
            {
                var d = Ler();
                d[key] = JsonSerializer.SerializeToElement(value);
                Directory.CreateDirectory(Path.GetDirectoryName(Arquivo));
                File.WriteAllText(Arquivo, JsonSerializer.Serialize(d));
            }
        }
        public static bool ContainsKey(string key) { lock (_lock) return Ler().ContainsKey(key); }
        public static void Remove(string key)
        {
            lock (_lock) { var d = Ler(); if (d.Remove(key)) File.WriteAllText(Arquivo, JsonSerializer.Serialize(d)); }
        }
    }

    public class FilePickerFileType
    {
        public static FilePickerFileType Images { get; } = new();
        public static FilePickerFileType Png { get; } = new();
        public static FilePickerFileType Jpeg { get; } = new();
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult(string fullPath)
    {
        public string FullPath { get; } = fullPath;
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    // Answers with the file the host was given (null: the user cancelled).
    public static class FilePicker
    {
        public static string HostPath { get; set; }
        /// <summary>
        /// The options are ignored, so neither the file types nor the title affect which file is
        /// returned.
        /// </summary>
        public static Task<FileResult> PickAsync(PickOptions options = null) =>
            Task.FromResult(string.IsNullOrEmpty(HostPath) || !File.Exists(HostPath) ? null : new FileResult(HostPath));
    }
}

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection { IFontCollection AddFont(string filename, string alias = null); }

    public class MauiAppBuilder : IFontCollection
    {
        internal Func<Application> _fabrica;
        public Dictionary<string, string> Fontes { get; } = new();
        public MauiAppBuilder UseMauiApp<TApp>() where TApp : Application, new() { _fabrica = () => new TApp(); return this; }
        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configure) { configure?.Invoke(this); return this; }
        IFontCollection IFontCollection.AddFont(string filename, string alias) { Fontes[alias ?? filename] = filename; return this; }
        public MauiApp Build() => new(this);
    }

    // Services answers the Application (IApplication) that UseMauiApp named; it is created on first request.
    public class MauiApp : IServiceProvider
    {
        readonly MauiAppBuilder _b;
        Application _app;
        internal MauiApp(MauiAppBuilder b) { _b = b; }
        public static MauiAppBuilder CreateBuilder() => new();
        public IServiceProvider Services => this;
        public IReadOnlyDictionary<string, string> Fonts => _b.Fontes;
        /// <summary>
        /// Only Application and IApplication are served, and any other service type gives null,
        /// unlike MAUI's dependency-injection container.
        /// </summary>
        public object GetService(Type t) =>
            typeof(IApplication).IsAssignableFrom(t) || typeof(Application).IsAssignableFrom(t) ? _app ??= _b._fabrica?.Invoke() : null;
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public interface ILifecycleBuilder { }

    public static class LifecycleExtensions
    {
        class Builder : ILifecycleBuilder { }
        /// <summary>
        /// The callback gets a builder that records nothing, so lifecycle handlers registered here
        /// are never called.
        /// </summary>
        public static Hosting.MauiAppBuilder ConfigureLifecycleEvents(this Hosting.MauiAppBuilder b, Action<ILifecycleBuilder> configure)
        { configure?.Invoke(new Builder()); return b; }
    }
}
