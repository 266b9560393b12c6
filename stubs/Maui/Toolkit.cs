// Stand-in for CommunityToolkit.Maui (+ MediaElement): builder hooks, Popup with ShowPopup/Close and its result,
// MediaElement (its state follows Play/Pause/Stop; nothing is decoded or shown), IconTintColorBehavior.
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    /// <summary>
    /// Popups join Window.Overlays on the main thread and complete Result once Close removes them;
    /// a repeated Close does nothing.
    /// </summary>
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Both return the builder untouched, while the toolkit registers its handlers and services
        /// here.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
        public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : Element
    {
        View _content;
        readonly TaskCompletionSource<object> _resultado = new();
        public View Content { get => _content; set { _content = value; Adota(value); } }
        public override IEnumerable<Element> LogicalChildren => _content == null ? [] : [_content];
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;
        public Color Color { get; set; }
        public Size Size { get; set; }
        public object ResultWhenUserTapsOutsideOfPopup { get; set; }
        public Task<object> Result => _resultado.Task;
        public event EventHandler<PopupClosedEventArgs> Closed;
        public event EventHandler<EventArgs> Opened;

        internal void Abre(Page pagina)
        {
            Parent = pagina;
            Window.Overlays.Add(this);
            EnviaLoaded();
            Opened?.Invoke(this, EventArgs.Empty);
        }

        public void Close(object result = null) => MainThread.BeginInvokeOnMainThread(() =>
        {
            if (!Window.Overlays.Remove(this)) return;
            EnviaUnloaded();
            // The tap-outside flag is always false here, even after SendBackgroundClick; the
            // toolkit reports true for such a dismissal.
            Closed?.Invoke(this, new PopupClosedEventArgs(result, false));
            _resultado.TrySetResult(result);
        });

        public Task CloseAsync(object result = null) { Close(result); return Result; }

        // What a tap outside the popup's content does.
        public void SendBackgroundClick()
        {
            if (CanBeDismissedByTappingOutsideOfPopup) Close(ResultWhenUserTapsOutsideOfPopup);
        }
    }

    public class PopupClosedEventArgs(object result, bool wasDismissedByTappingOutsideOfPopup) : EventArgs
    {
        public object Result { get; } = result;
        public bool WasDismissedByTappingOutsideOfPopup { get; } = wasDismissedByTappingOutsideOfPopup;
    }

    public static class PopupExtensions
    {
        public static void ShowPopup<TPopup>(this Page page, TPopup popup) where TPopup : Popup =>
            MainThread.BeginInvokeOnMainThread(() => popup.Abre(page));
        public static Task<object> ShowPopupAsync<TPopup>(this Page page, TPopup popup) where TPopup : Popup
        {
            page.ShowPopup(popup);
            return popup.Result;
        }
    }

    public abstract class MediaSource
    {
        public static MediaSource FromFile(string path) => new FileMediaSource { Path = path };
        public static implicit operator MediaSource(string path) => path == null ? null : FromFile(path);
    }
    public class FileMediaSource : MediaSource { public string Path { get; set; } public override string ToString() => Path; }

    public enum MediaElementState { None, Opening, Buffering, Playing, Paused, Stopped, Failed }

    public class MediaElement : View
    {
        public MediaSource Source { get; set; }
        public bool ShouldAutoPlay { get; set; }
        public bool ShouldLoopPlayback { get; set; }
        public bool ShouldShowPlaybackControls { get; set; } = true;
        public Aspect Aspect { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public void Play() => CurrentState = MediaElementState.Playing;
        public void Pause() => CurrentState = MediaElementState.Paused;
        public void Stop() => CurrentState = MediaElementState.Stopped;
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    public class IconTintColorBehavior : Behavior<View>
    {
        /// <summary>
        /// Plain storage here; nothing gets tinted, unlike the toolkit behavior.
        /// </summary>
        public Color TintColor { get; set; }
    }
}
