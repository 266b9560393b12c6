// Stand-in for Microsoft.Maui.Controls: a plain object model of elements, layouts, pages, navigation, styles and
// bindings. Properties are plain; bindings are applied by reflection when a BindingContext is set. Nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public interface IActivationState { }
    public interface IWindow { }
    public interface IApplication { IWindow CreateWindow(IActivationState activationState); }
}

namespace Microsoft.Maui.Controls
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute(string name) : Attribute { public string Name { get; } = name; }

    public sealed class BindableProperty
    {
        static readonly Dictionary<(Type, string), BindableProperty> _todas = new();
        BindableProperty(Type t, string n) { DeclaringType = t; PropertyName = n; }
        public Type DeclaringType { get; }
        public string PropertyName { get; }
        public static BindableProperty Get(Type t, string name)
        {
            lock (_todas) return _todas.TryGetValue((t, name), out var p) ? p : _todas[(t, name)] = new BindableProperty(t, name);
        }
    }

    public class BindableObject
    {
        object _contexto;
        bool _contextoProprio;
        readonly Dictionary<string, string> _ligacoes = new();
        public event EventHandler BindingContextChanged;
        public object BindingContext
        {
            get => _contexto;
            set { _contextoProprio = value != null; MudaContexto(value); }
        }
        internal void Herda(object ctx) { if (!_contextoProprio) MudaContexto(ctx); }
        void MudaContexto(object ctx)
        {
            _contexto = ctx;
            foreach (var l in _ligacoes) Aplica(l.Key, l.Value);
            foreach (var f in Descendentes()) f.Herda(ctx);
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }
        internal virtual IEnumerable<BindableObject> Descendentes() => [];
        public void SetBinding(BindableProperty property, string path)
        {
            _ligacoes[property.PropertyName] = path;
            if (_contexto != null) Aplica(property.PropertyName, path);
        }
        /// <summary>
        /// A value is read once, when the binding is made or the context changes. Unlike MAUI, the
        /// stub does not listen to INotifyPropertyChanged and writes nothing back to the source, so
        /// later changes on either side are lost. A dotted path matches no property and passes null
        /// on.
        /// </summary>
        void Aplica(string prop, string path)
        {
            if (_contexto == null) return;
            var v = path == "." ? _contexto : _contexto.GetType().GetProperty(path)?.GetValue(_contexto);
            Conversor.Define(this, prop, v);
        }
    }

    public class Element : BindableObject
    {
        internal readonly Dictionary<string, object> Anexas = new();
        internal Dictionary<string, object> Nomes;
        public Element Parent { get; set; }
        public Guid Id { get; } = Guid.NewGuid();
        public string AutomationId { get; set; }
        public string ClassId { get; set; }
        public string StyleId { get; set; }
        public IViewHandler Handler { get; set; }
        public IDispatcher Dispatcher => Dispatching.Dispatcher.Main;
        public bool IsLoaded { get; private set; }
        public event EventHandler Loaded, Unloaded;

        public virtual IEnumerable<Element> LogicalChildren => [];
        internal override IEnumerable<BindableObject> Descendentes() => LogicalChildren;

        internal void Adota(Element filho)
        {
            if (filho == null) return;
            filho.Parent = this;
            filho.Herda(BindingContext);
            if (IsLoaded) filho.EnviaLoaded();
        }
        internal void EnviaLoaded()
        {
            if (!IsLoaded) { IsLoaded = true; Loaded?.Invoke(this, EventArgs.Empty); }
            foreach (var f in LogicalChildren.ToList()) f.EnviaLoaded();
        }
        internal void EnviaUnloaded()
        {
            if (IsLoaded) { IsLoaded = false; Unloaded?.Invoke(this, EventArgs.Empty); }
            foreach (var f in LogicalChildren.ToList()) f.EnviaUnloaded();
        }

        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.Nomes != null) return e.Nomes.TryGetValue(name, out var o) ? o : null;
            return null;
        }

        public Window GetParentWindow()
        {
            for (var e = this; e != null; e = e.Parent)
                if (e is Page p && p.Janela != null) return p.Janela;
            return null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public static class VisualTreeElementExtensions
    {
        public static IReadOnlyList<Element> GetVisualTreeDescendants(this Element e)
        {
            var l = new List<Element> { e };
            foreach (var f in e.LogicalChildren) l.AddRange(f.GetVisualTreeDescendants());
            return l;
        }
    }

    // A list whose items become children of the owner (parent, binding context, Loaded).
    public class ElementCollection<T>(Element dono) : Collection<T> where T : class
    {
        /// <summary>
        /// Removing an item leaves its Parent, binding context and IsLoaded unchanged, whereas MAUI
        /// clears the Parent of a removed child.
        /// </summary>
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); (item as Element)?.Let(dono.Adota); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); (item as Element)?.Let(dono.Adota); }
    }

    static class Ext { public static void Let<T>(this T o, Action<T> a) => a(o); }

    public class VisualElement : Element
    {
        Style _style;
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public bool InputTransparent { get; set; }
        public double Opacity { get; set; } = 1;
        public double Scale { get; set; } = 1;
        public double Rotation { get; set; }
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public double MinimumWidthRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; } = -1;
        public double MaximumWidthRequest { get; set; } = double.PositiveInfinity;
        public double MaximumHeightRequest { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// Width and Height echo WidthRequest and HeightRequest, so they are -1 when no request is
        /// set. In MAUI they hold the size the element was laid out at.
        /// </summary>
        public double Width => WidthRequest;
        public double Height => HeightRequest;
        public Color BackgroundColor { get; set; }
        public Brush Background { get; set; }
        public Shadow Shadow { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public ResourceDictionary Resources { get; set; } = new();
        /// <summary>
        /// This is a plain list: adding a behavior does not attach it to the element, as MAUI does.
        /// </summary>
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();
        public Window Window => GetParentWindow();
        public Style Style { get => _style; set { _style = value; value?.Aplica(this); } }
        /// <summary>
        /// Focus always returns true and Unfocus does nothing, whereas in MAUI both go through the
        /// platform view and change IsFocused.
        /// </summary>
        public bool Focus() => true;
        public void Unfocus() { }
    }

    public struct LayoutOptions(LayoutAlignment alignment, bool expands)
    {
        public LayoutAlignment Alignment { get; } = alignment;
        public bool Expands { get; } = expands;
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false), Center = new(LayoutAlignment.Center, false),
            End = new(LayoutAlignment.End, false), Fill = new(LayoutAlignment.Fill, false),
            StartAndExpand = new(LayoutAlignment.Start, true), CenterAndExpand = new(LayoutAlignment.Center, true),
            EndAndExpand = new(LayoutAlignment.End, true), FillAndExpand = new(LayoutAlignment.Fill, true);
    }
    public enum LayoutAlignment { Start, Center, End, Fill }

    public class View : VisualElement
    {
        public View() { GestureRecognizers = new ElementCollection<GestureRecognizer>(this); }
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<GestureRecognizer> GestureRecognizers { get; }
    }

    [ContentProperty(nameof(Children))]
    public class Layout : View, IEnumerable<View>
    {
        public Layout() { Children = new ElementCollection<View>(this); }
        public IList<View> Children { get; }
        public Thickness Padding { get; set; }
        public bool IsClippedToBounds { get; set; }
        public int Count => Children.Count;
        public View this[int i] => Children[i];
        public void Add(View v) => Children.Add(v);
        public bool Remove(View v) => Children.Remove(v);
        public void Clear() => Children.Clear();
        public override IEnumerable<Element> LogicalChildren => Children;
        public IEnumerator<View> GetEnumerator() => Children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum StackOrientation { Vertical, Horizontal }
    public class StackBase : Layout { public double Spacing { get; set; } }
    public class StackLayout : StackBase { public StackOrientation Orientation { get; set; } }
    public class VerticalStackLayout : StackBase { }
    public class HorizontalStackLayout : StackBase { }

    public class RowDefinition { public RowDefinition() { } public RowDefinition(GridLength h) { Height = h; } public GridLength Height { get; set; } = GridLength.Star; }
    public class ColumnDefinition { public ColumnDefinition() { } public ColumnDefinition(GridLength w) { Width = w; } public GridLength Width { get; set; } = GridLength.Star; }
    public class RowDefinitionCollection : List<RowDefinition> { }
    public class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout
    {
        public RowDefinitionCollection RowDefinitions { get; set; } = new();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }
        static int Le(BindableObject b, string k) => b is Element e && e.Anexas.TryGetValue(k, out var v) ? (int)v : k.EndsWith("Span") ? 1 : 0;
        static void Grava(BindableObject b, string k, int v) { if (b is Element e) e.Anexas[k] = v; }
        public static void SetRow(BindableObject b, int v) => Grava(b, "Row", v);
        public static void SetColumn(BindableObject b, int v) => Grava(b, "Column", v);
        public static void SetRowSpan(BindableObject b, int v) => Grava(b, "RowSpan", v);
        public static void SetColumnSpan(BindableObject b, int v) => Grava(b, "ColumnSpan", v);
        public static int GetRow(BindableObject b) => Le(b, "Row");
        public static int GetColumn(BindableObject b) => Le(b, "Column");
        public static int GetRowSpan(BindableObject b) => Le(b, "RowSpan");
        public static int GetColumnSpan(BindableObject b) => Le(b, "ColumnSpan");
        public void SetRow(View v, int row) => SetRow((BindableObject)v, row);
        public void SetColumn(View v, int col) => SetColumn((BindableObject)v, col);
        public void SetRowSpan(View v, int n) => SetRowSpan((BindableObject)v, n);
        public void SetColumnSpan(View v, int n) => SetColumnSpan((BindableObject)v, n);
        public void Add(View v, int column, int row) { SetColumn(v, column); SetRow(v, row); Add(v); }
        public void AddRowDefinition(RowDefinition r) => RowDefinitions.Add(r);
        public void AddColumnDefinition(ColumnDefinition c) => ColumnDefinitions.Add(c);
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        View _content;
        public View Content { get => _content; set { _content = value; Adota(value); } }
        public Thickness Padding { get; set; }
        public override IEnumerable<Element> LogicalChildren => _content == null ? [] : [_content];
    }

    public class Frame : ContentView
    {
        public Color BorderColor { get; set; }
        public float CornerRadius { get; set; } = -1;
        public bool HasShadow { get; set; } = true;
    }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public class ScrollView : ContentView
    {
        public ScrollOrientation Orientation { get; set; }
        /// <summary>
        /// Completes at once without scrolling, whereas MAUI scrolls and updates ScrollX and
        /// ScrollY.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated) => Task.CompletedTask;
    }

    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Get(typeof(Label), nameof(Text));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Get(typeof(Label), nameof(FontSize));
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; } = LineBreakMode.WordWrap;
        public Thickness Padding { get; set; }
        public double CharacterSpacing { get; set; }
        public int MaxLines { get; set; } = -1;
    }

    public class Command : ICommand
    {
        readonly Action<object> _acao;
        public Command(Action acao) { _acao = _ => acao(); }
        public Command(Action<object> acao) { _acao = acao; }
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// CanExecute is always true and CanExecuteChanged is never raised. MAUI's Command also
        /// accepts a canExecute delegate and raises the event from ChangeCanExecute.
        /// </summary>
        public bool CanExecute(object p) => true;
        public void Execute(object p) => _acao(p);
    }

    // Button and ImageButton: the host raises Pressed, Released and Clicked through SendPressed/SendReleased/SendClicked.
    public class ButtonBase : View
    {
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public Thickness Padding { get; set; }
        public event EventHandler Clicked, Pressed, Released;
        public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);
        public void SendReleased() => Released?.Invoke(this, EventArgs.Empty);
        public void SendClicked() { Command?.Execute(CommandParameter); Clicked?.Invoke(this, EventArgs.Empty); }
    }

    public class Button : ButtonBase
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Get(typeof(Button), nameof(Text));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Get(typeof(Button), nameof(FontSize));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Get(typeof(Button), nameof(CommandParameter));
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public int CornerRadius { get; set; } = -1;
        public ImageSource ImageSource { get; set; }
        public double CharacterSpacing { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
    }

    public class ImageButton : ButtonBase
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Get(typeof(ImageButton), nameof(Source));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Get(typeof(ImageButton), nameof(CommandParameter));
        public static readonly BindableProperty AspectProperty = BindableProperty.Get(typeof(ImageButton), nameof(Aspect));
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
        public int CornerRadius { get; set; }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Get(typeof(Image), nameof(Source));
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Get(typeof(Image), nameof(IsLoading));
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
        /// <summary>
        /// Always false here, whereas in MAUI it is true while the source is loading.
        /// </summary>
        public bool IsLoading => false;
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static implicit operator ImageSource(string file) => file == null ? null : FromFile(file);
    }
    public class FileImageSource : ImageSource { public string File { get; set; } public override string ToString() => File; }
    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        public override string ToString() => "(stream)";
    }

    public class TextChangedEventArgs(string o, string n) : EventArgs { public string OldTextValue { get; } = o; public string NewTextValue { get; } = n; }
    public class ToggledEventArgs(bool v) : EventArgs { public bool Value { get; } = v; }

    public class Entry : View
    {
        string _text;
        public string Text
        {
            get => _text;
            set { var o = _text; _text = value; if (o != value) TextChanged?.Invoke(this, new TextChangedEventArgs(o, value)); }
        }
        public string Placeholder { get; set; }
        public Color PlaceholderColor { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public bool IsPassword { get; set; }
        public bool IsReadOnly { get; set; }
        public int MaxLength { get; set; } = int.MaxValue;
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public double CharacterSpacing { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Switch : View
    {
        bool _on;
        public bool IsToggled { get => _on; set { if (_on != value) { _on = value; Toggled?.Invoke(this, new ToggledEventArgs(value)); } } }
        public Color OnColor { get; set; }
        public Color ThumbColor { get; set; }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class Picker : View
    {
        int _indice = -1;
        IList _fonte;
        public string Title { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public IList<string> Items { get; } = new List<string>();
        public IList ItemsSource { get => _fonte; set { _fonte = value; Items.Clear(); foreach (var i in value ?? Array.Empty<object>()) Items.Add(i?.ToString()); } }
        public int SelectedIndex
        {
            get => _indice;
            // There is no range check. MAUI coerces the index into -1 to Items.Count - 1, but here
            // an index beyond the items is stored, and SelectedItem then throws.
            set { if (_indice != value) { _indice = value; SelectedIndexChanged?.Invoke(this, EventArgs.Empty); } }
        }
        public object SelectedItem
        {
            get => _indice < 0 ? null : _fonte != null ? _fonte[_indice] : Items[_indice];
            set => SelectedIndex = _fonte != null ? _fonte.IndexOf(value) : Items.IndexOf(value as string);
        }
        public event EventHandler SelectedIndexChanged;
    }

    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum SelectionMode { None, Single, Multiple }
    public class ItemsLayout(ItemsLayoutOrientation o) { public ItemsLayoutOrientation Orientation { get; } = o; }
    public class LinearItemsLayout(ItemsLayoutOrientation o) : ItemsLayout(o) { public double ItemSpacing { get; set; } }
    public class GridItemsLayout(int span, ItemsLayoutOrientation o) : ItemsLayout(o)
    {
        public int Span { get; set; } = span;
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }
    }

    // Materializes one view per item from ItemTemplate, with the item as its BindingContext.
    public class CollectionView : View
    {
        IEnumerable _fonte;
        DataTemplate _modelo;
        readonly List<View> _itens = new();
        public IEnumerable ItemsSource { get => _fonte; set { _fonte = value; Gera(); } }
        public DataTemplate ItemTemplate { get => _modelo; set { _modelo = value; Gera(); } }
        public ItemsLayout ItemsLayout { get; set; } = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public SelectionMode SelectionMode { get; set; }
        public int PosicaoRolagem { get; private set; }
        public override IEnumerable<Element> LogicalChildren => _itens;
        /// <summary>
        /// Builds a view for every item at once and rebuilds them all only when ItemsSource or
        /// ItemTemplate is assigned. MAUI virtualizes and follows INotifyCollectionChanged, so here
        /// items added to an observable source never appear.
        /// </summary>
        void Gera()
        {
            _itens.Clear();
            if (_fonte == null || _modelo == null) return;
            foreach (var item in _fonte)
            {
                var v = (View)_modelo.CreateContent();
                v.BindingContext = item;
                _itens.Add(v);
                Adota(v);
            }
        }
        /// <summary>
        /// Only records the index in PosicaoRolagem and ignores the other arguments, whereas MAUI
        /// scrolls the list.
        /// </summary>
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) => PosicaoRolagem = index;
    }

    public class DataTemplate
    {
        readonly Func<object> _fabrica;
        public DataTemplate(Func<object> loadTemplate) { _fabrica = loadTemplate; }
        public DataTemplate(Type type) { _fabrica = () => Activator.CreateInstance(type); }
        public object CreateContent() => _fabrica();
    }

    public class GestureRecognizer : Element { }
    public class TappedEventArgs(object parameter) : EventArgs { public object Parameter { get; } = parameter; }
    public class TapGestureRecognizer : GestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; } = 1;
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event EventHandler<TappedEventArgs> Tapped;
        public void SendTapped(View sender) { Command?.Execute(CommandParameter); Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter)); }
    }

    public class Behavior : BindableObject { }
    public class Behavior<T> : Behavior where T : BindableObject { }

    public class Shadow
    {
        public Point Offset { get; set; }
        public float Radius { get; set; }
        public float Opacity { get; set; }
        public Brush Brush { get; set; }
    }

    public class Brush { public static implicit operator Brush(Color c) => new SolidColorBrush(c); }
    public class SolidColorBrush(Color color) : Brush { public Color Color { get; } = color; }

    public class ResourceDictionary : Dictionary<string, object> { }

    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public class Style(Type targetType)
    {
        public Type TargetType { get; } = targetType;
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal void Aplica(BindableObject alvo)
        {
            BasedOn?.Aplica(alvo);
            foreach (var s in Setters) Conversor.Define(alvo, s.Property.PropertyName, s.Value);
        }
    }

    // Parsed and kept; states are not applied (nothing is drawn).
    public class VisualState { public string Name { get; set; } public IList<Setter> Setters { get; } = new List<Setter>(); }
    [ContentProperty(nameof(States))]
    public class VisualStateGroup { public string Name { get; set; } public IList<VisualState> States { get; } = new List<VisualState>(); }
    public class VisualStateGroupList : List<VisualStateGroup> { }
    public static class VisualStateManager
    {
        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement v) =>
            (IList<VisualStateGroup>)(v.Anexas.TryGetValue("VisualStateGroups", out var g) ? g : v.Anexas["VisualStateGroups"] = new VisualStateGroupList());
    }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    public static class Device
    {
        public const string Android = "Android", iOS = "iOS", WinUI = "WinUI";
        /// <summary>
        /// Always Android, whatever platform the host runs on.
        /// </summary>
        public static string RuntimePlatform => Android;
        // Android's named font sizes.
        public static double GetNamedSize(NamedSize size, Type targetElementType) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12, _ => 14,
        };
        public static double GetNamedSize(NamedSize size, Element e) => GetNamedSize(size, e?.GetType());
    }

    public class PropertyChangingEventArgs(string propertyName) : EventArgs { public string PropertyName { get; } = propertyName; }

    public enum SemanticHeadingLevel { None, Level1, Level2, Level3, Level4, Level5, Level6, Level7, Level8, Level9 }
    public static class SemanticProperties
    {
        public static void SetHeadingLevel(BindableObject b, SemanticHeadingLevel v) { if (b is Element e) e.Anexas["HeadingLevel"] = v; }
    }

    public class Easing { public static readonly Easing Linear = new(), CubicIn = new(), CubicOut = new(), SinInOut = new(); }

    // Animations complete at once with their end value.
    public static class ViewExtensions
    {
        public static Task<bool> ScaleTo(this VisualElement v, double scale, uint length = 250, Easing easing = null) { v.Scale = scale; return Task.FromResult(true); }
        public static Task<bool> FadeTo(this VisualElement v, double opacity, uint length = 250, Easing easing = null) { v.Opacity = opacity; return Task.FromResult(true); }
        public static Task<bool> RotateTo(this VisualElement v, double rotation, uint length = 250, Easing easing = null) { v.Rotation = rotation; return Task.FromResult(true); }
        public static Task<bool> TranslateTo(this VisualElement v, double x, double y, uint length = 250, Easing easing = null)
        { v.TranslationX = x; v.TranslationY = y; return Task.FromResult(true); }
    }
}
