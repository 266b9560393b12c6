// Stand-in for Mopups (PopupPage, MopupService, ConfigureMopups): popups are pushed on the window's overlay stack
// that the host shows on top of the page; appearing/disappearing run at once (no animation is played).
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Mopups.Pages;

namespace Mopups.Pages
{
    /// <summary>
    /// Popups are tracked in a locked list mirrored on Window.Overlays, and pushes and removals run
    /// on the main thread.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public event EventHandler BackgroundClicked;
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool BackgroundInputTransparent { get; set; }
        public bool HasSystemPadding { get; set; } = true;
        public bool IsAnimationEnabled { get; set; } = true;
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
        // What a tap outside the popup's content does.
        public async void SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked()) await Services.MopupService.Instance.RemovePageAsync(this);
        }
    }
}

namespace Mopups.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public class MopupService : IPopupNavigation
    {
        readonly List<PopupPage> _pilha = new();
        public static IPopupNavigation Instance { get; } = new MopupService();
        public IReadOnlyList<PopupPage> PopupStack { get { lock (_pilha) return _pilha.ToList(); } }

        /// <summary>
        /// The animate argument is ignored, while Mopups animates the push when it is true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true) => Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            lock (_pilha) _pilha.Add(page);
            Window.Overlays.Add(page);
            page.Parent = Application.Current?.MainPage;
            page.SendAppearing();
        });

        public Task PopAsync(bool animate = true)
        {
            PopupPage topo;
            lock (_pilha) topo = _pilha.LastOrDefault();
            return topo == null ? Task.CompletedTask : RemovePageAsync(topo, animate);
        }

        public async Task PopAllAsync(bool animate = true) { while (PopupStack.Count > 0) await PopAsync(animate); }

        public Task RemovePageAsync(PopupPage page, bool animate = true) => Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            lock (_pilha) if (!_pilha.Remove(page)) return;
            Window.Overlays.Remove(page);
            page.SendDisappearing();
            page.EnviaUnloaded();
            page.Parent = null;
        });
    }
}

namespace Mopups.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>
        /// Returns the builder untouched, while Mopups registers its handlers here.
        /// </summary>
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder) => builder;
    }
}
