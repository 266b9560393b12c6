// Stand-in for Microsoft.Maui.Controls pages: Page/ContentPage, NavigationPage and its stack, Shell, Application,
// Window with its overlay stack (popups and alerts shown on top of the page). A page that becomes current gets
// Appearing then Loaded; the one it covers gets Disappearing.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Navigation stacks live in Navegacao, reached by every page under the same NavigationPage
    /// through its parent chain; setting Window.Page sends Appearing, which NavigationPage and
    /// Shell pass on to their current page, and alerts are ordinary pages placed on the static
    /// overlay list.
    /// </summary>
    public class Page : VisualElement
    {
        internal Window Janela;
        public string Title { get; set; }
        public Thickness Padding { get; set; }
        public ImageSource BackgroundImageSource { get; set; }
        public bool IsBusy { get; set; }
        public event EventHandler Appearing, Disappearing;
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        public bool SendBackButtonPressed() => OnBackButtonPressed();
        public virtual Page PaginaAtual => this;

        public void SendAppearing() { OnAppearing(); Appearing?.Invoke(this, EventArgs.Empty); EnviaLoaded(); }
        public void SendDisappearing() { OnDisappearing(); Disappearing?.Invoke(this, EventArgs.Empty); }

        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent) if (e is NavigationPage np) return np.Pilha;
                return (Application.Current?.MainPage as NavigationPage)?.Pilha ?? new Navegacao(null);
            }
        }

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);
        // Shown on top as a small page with the buttons; the task ends when one is tapped.
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var tcs = new TaskCompletionSource<bool>();
            var alerta = new ContentPage { Title = "Alert" };
            var pilha = new VerticalStackLayout();
            pilha.Add(new Label { Text = title });
            pilha.Add(new Label { Text = message });
            foreach (var (texto, valor) in new[] { (accept, true), (cancel, false) })
            {
                if (texto == null) continue;
                var b = new Button { Text = texto };
                b.Clicked += (s, e) => { Window.Overlays.Remove(alerta); tcs.TrySetResult(valor); };
                pilha.Add(b);
            }
            alerta.Content = pilha;
            Window.Overlays.Add(alerta);
            alerta.SendAppearing();
            return tcs.Task;
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        View _content;
        public View Content { get => _content; set { _content = value; Adota(value); } }
        public override IEnumerable<Element> LogicalChildren => _content == null ? [] : [_content];
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
    }

    class Navegacao(NavigationPage np) : INavigation
    {
        internal readonly List<Page> Paginas = new();
        NavigationPage Np => np ?? throw new InvalidOperationException("PushAsync is not supported globally, please use a NavigationPage.");
        public IReadOnlyList<Page> NavigationStack => Paginas;
        public Task PushAsync(Page page) => PushAsync(page, true);
        /// <summary>
        /// The animated argument is ignored; MAUI animates the transition when it is true.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var anterior = Np.CurrentPage;
            Paginas.Add(page);
            page.Parent = Np;
            if (Np.IsLoaded) { anterior.SendDisappearing(); anterior.EnviaUnloaded(); page.SendAppearing(); }
            return Task.CompletedTask;
        }
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (Np.Paginas.Count < 2) return Task.FromResult<Page>(null);
            var p = Paginas[^1];
            Paginas.RemoveAt(Paginas.Count - 1);
            p.SendDisappearing();
            p.EnviaUnloaded();
            Np.CurrentPage.SendAppearing();
            return Task.FromResult(p);
        }
        public async Task PopToRootAsync() { while (Paginas.Count > 1) await PopAsync(); }
    }

    public class NavigationPage : Page
    {
        internal readonly Navegacao Pilha;
        internal List<Page> Paginas => Pilha.Paginas;
        public NavigationPage(Page root) { Pilha = new Navegacao(this); Paginas.Add(root); Adota(root); }
        public Page CurrentPage => Paginas[^1];
        public Page RootPage => Paginas[0];
        public override Page PaginaAtual => CurrentPage.PaginaAtual;
        public Color BarBackgroundColor { get; set; }
        public Color BarTextColor { get; set; }
        public override IEnumerable<Element> LogicalChildren => [CurrentPage];
        protected override void OnAppearing() => CurrentPage.SendAppearing();
        protected override void OnDisappearing() => CurrentPage.SendDisappearing();
        public static void SetHasNavigationBar(BindableObject page, bool value) { if (page is Element e) e.Anexas["HasNavigationBar"] = value; }
        public static bool GetHasNavigationBar(BindableObject page) => page is not Element e || !e.Anexas.TryGetValue("HasNavigationBar", out var v) || (bool)v;
    }

    public enum FlyoutBehavior { Disabled, Flyout, Locked }

    public class BaseShellItem : Element
    {
        public string Title { get; set; }
        public ImageSource Icon { get; set; }
    }

    [ContentProperty(nameof(Content))]
    public class ShellContent : BaseShellItem
    {
        Page _content;
        public DataTemplate ContentTemplate { get; set; }
        public Page Content { get => _content; set { _content = value; Adota(value); } }
        internal Page Pagina => Content ??= (Page)ContentTemplate?.CreateContent();
        public override IEnumerable<Element> LogicalChildren =>
            (Parent as ShellSection)?.CurrentItem == this && Pagina != null ? [Pagina] : [];
    }

    [ContentProperty(nameof(Items))]
    public class ShellSection : BaseShellItem
    {
        ShellContent _atual;
        public ShellSection() { Items = new ElementCollection<ShellContent>(this); }
        public IList<ShellContent> Items { get; }
        public ShellContent CurrentItem
        {
            get => _atual ?? Items.FirstOrDefault();
            set { _atual = value; if (IsLoaded) value?.Pagina?.SendAppearing(); }
        }
        public override IEnumerable<Element> LogicalChildren => Items;
    }
    public class Tab : ShellSection { }

    [ContentProperty(nameof(Items))]
    public class ShellItem : BaseShellItem
    {
        public ShellItem() { Items = new ElementCollection<ShellSection>(this); }
        public IList<ShellSection> Items { get; }
        public override IEnumerable<Element> LogicalChildren => Items;
    }
    public class TabBar : ShellItem { }

    [ContentProperty(nameof(Items))]
    public class Shell : Page
    {
        public Shell() { Items = new ElementCollection<ShellItem>(this); }
        public IList<ShellItem> Items { get; }
        /// <summary>
        /// Always the first item and read-only here, whereas MAUI's Shell.CurrentItem can be set
        /// and follows navigation.
        /// </summary>
        public ShellItem CurrentItem => Items.FirstOrDefault();
        public override IEnumerable<Element> LogicalChildren => Items;
        public override Page PaginaAtual => CurrentItem?.Items.FirstOrDefault()?.CurrentItem?.Pagina ?? this;
        public FlyoutBehavior FlyoutBehavior { get; set; }
        protected override void OnAppearing() { if (PaginaAtual != this) PaginaAtual.SendAppearing(); }
        public static void SetNavBarIsVisible(BindableObject o, bool v) { if (o is Element e) e.Anexas["NavBarIsVisible"] = v; }
        public static bool GetNavBarIsVisible(BindableObject o) => o is not Element e || !e.Anexas.TryGetValue("NavBarIsVisible", out var v) || (bool)v;
        /// <summary>
        /// Objects other than a Shell are ignored, while MAUI stores the attached value on any
        /// bindable object, such as a page.
        /// </summary>
        public static void SetFlyoutBehavior(BindableObject o, FlyoutBehavior v) { if (o is Shell s) s.FlyoutBehavior = v; }
    }

    public class Window : Element, IWindow
    {
        Page _page;
        // Popups (Mopups and toolkit) and alerts, last one on top.
        public static List<Element> Overlays { get; } = new();
        public Window() { }
        public Window(Page page) { Page = page; }
        public string Title { get; set; }
        public Page Page
        {
            get => _page;
            set
            {
                _page?.SendDisappearing();
                if (_page != null) _page.Janela = null;
                _page = value;
                if (value == null) return;
                value.Janela = this;
                value.Parent = this;
                value.SendAppearing();
            }
        }
        public override IEnumerable<Element> LogicalChildren => _page == null ? [] : [_page];
    }

    public enum AppTheme { Unspecified, Light, Dark }

    public class Application : Element, IApplication
    {
        Page _mainPage;
        readonly List<Window> _janelas = new();
        public Application() { Current = this; }
        public static Application Current { get; set; }
        public ResourceDictionary Resources { get; set; } = new();
        public AppTheme UserAppTheme { get; set; }
        /// <summary>
        /// Always Light here; MAUI reports the theme the operating system is using.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public IReadOnlyList<Window> Windows => _janelas;
        public Page MainPage
        {
            get => _mainPage;
            set { _mainPage = value; if (_janelas.Count > 0) _janelas[0].Page = value; }
        }
        protected virtual Window CreateWindow(IActivationState activationState) => new();
        protected virtual void OnStart() { }
        IWindow IApplication.CreateWindow(IActivationState state)
        {
            var w = CreateWindow(state);
            _janelas.Add(w);
            Adota(w);
            w.EnviaLoaded();
            if (w.Page == null && _mainPage != null) w.Page = _mainPage;
            OnStart();
            return w;
        }
    }
}
