// Stand-in for the platform head (the device), in-process: sets the display and the app-data folder, starts the app
// through MauiProgram.CreateMauiApp() with its window, and runs one command line (see Program.cs) on the main thread.
// Used by Program and by the tests; the main thread is whichever thread runs Dispatcher.Main.Run.
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Mopups.Pages;
using Mopups.Services;

public static class Dispositivo
{
    static IApplication app;

    public static void Inicia(double largura, double altura, string pasta, string arquivoPicker = null)
    {
        FileSystem.AppDataDirectory = Path.GetFullPath(pasta);
        Directory.CreateDirectory(FileSystem.AppDataDirectory);
        FilePicker.HostPath = arquivoPicker == null ? null : Path.GetFullPath(arquivoPicker);
        DeviceDisplay.MainDisplayInfo = Tela(largura, altura);
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            app = (IApplication)QrCodeGenerator.MauiProgram.CreateMauiApp().Services.GetService(typeof(IApplication));
            app.CreateWindow(null);
        }).Wait();
    }

    public static string Executa(string linha)
    {
        var partes = linha.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (partes.Length == 0) return "";
        if (partes[0] == "wait") { Thread.Sleep(int.Parse(partes[1])); return ""; }
        try { return MainThread.InvokeOnMainThreadAsync(() => Executa(partes)).Result; }
        catch (Exception ex) { return $"? {ex.GetBaseException().Message}\n"; }
    }

    static DisplayInfo Tela(double w, double h) =>
        new(w, h, 1, w > h ? DisplayOrientation.Landscape : DisplayOrientation.Portrait, w > h ? DisplayRotation.Rotation90 : DisplayRotation.Rotation0);

    static Page Pagina() => ((Application)app).Windows[0].Page.PaginaAtual;
    static Element Topo() => Window.Overlays.LastOrDefault() ?? Pagina();

    static string Executa(string[] c)
    {
        int n = c[0] == "tap" && c.Length > 2 && int.TryParse(c[2], out var k) ? k : 1;
        var alvo = c.Length > 1 && c[0] != "rotate" ? Acha(Topo(), c[1], ref n) : null;
        if (c.Length > 1 && alvo == null && c[1] != "background") return $"? {c[1]} not found\n";
        switch (c[0])
        {
            case "screen":
                var sb = new System.Text.StringBuilder();
                Arvore(Pagina(), 0, sb);
                if (Window.Overlays.Count > 0) { sb.AppendLine("-- on top:"); Arvore(Window.Overlays[^1], 0, sb); }
                return sb.ToString();
            case "tap" when c[1] == "background":
                if (Window.Overlays.LastOrDefault() is PopupPage pp) pp.SendBackgroundClick();
                else if (Window.Overlays.LastOrDefault() is Popup tp) tp.SendBackgroundClick();
                return "";
            case "tap":
                if (alvo is VisualElement { IsEnabled: false }) return $"? {c[1]} is disabled\n";
                if (alvo is ButtonBase b) { b.SendPressed(); b.SendReleased(); b.SendClicked(); return ""; }
                if (alvo is ShellContent sc) { ((ShellSection)sc.Parent).CurrentItem = sc; return ""; }
                for (var e = alvo; e != null; e = e.Parent)
                    if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } gs)
                    {
                        gs.ForEach(g => g.SendTapped(v));
                        return "";
                    }
                return $"? {c[1]} does not take taps\n";
            case "type" when alvo is Entry en:
                en.Text = c.Length > 2 ? c[2] : "";
                en.SendCompleted();
                return "";
            case "toggle" when alvo is Switch sw:
                sw.IsToggled = !sw.IsToggled;
                return "";
            case "pick" when alvo is Picker pk:
                var i = pk.Items.IndexOf(c.Length > 2 ? c[2] : "");
                if (i < 0) return $"? no item {c[2]}; items: {string.Join(" | ", pk.Items)}\n";
                pk.SelectedIndex = i;
                return "";
            case "back":
                if (Window.Overlays.LastOrDefault() is PopupPage p) { if (!p.SendBackButtonPressed()) MopupService.Instance.RemovePageAsync(p); }
                else if (Window.Overlays.LastOrDefault() is Popup t) t.SendBackgroundClick();
                else if (!Pagina().SendBackButtonPressed()) Pagina().Navigation.PopAsync();
                return "";
            case "rotate":
                var d = DeviceDisplay.MainDisplayInfo;
                DeviceDisplay.MainDisplayInfo = Tela(d.Height, d.Width);
                return "";
            default:
                return $"? unknown command or wrong target: {string.Join(' ', c)}\n";
        }
    }

    // Depth-first over visible elements (screen order), the n-th that matches: x:Name, AutomationId, Text, Title, then the image's file name.
    static Element Acha(Element e, string x, ref int n)
    {
        if (e is VisualElement { IsVisible: false }) return null;
        if ((e.StyleId == x || e.AutomationId == x || Texto(e) == x || Path.GetFileName(Fonte(e) ?? "") == x || Cor(e) == x) && --n == 0) return e;
        foreach (var f in e.LogicalChildren) if (Acha(f, x, ref n) is { } a) return a;
        return null;
    }

    // A colour swatch (a Frame painted with a colour, e.g. UploadImagePage's palette) is named by its colour.
    static string Cor(Element e) => e is Frame { BackgroundColor: { } c } ? c.ToArgbHex() : null;

    static string Texto(Element e) => e switch
    {
        Label l => l.Text, Button b => b.Text, Entry en => en.Text, Picker p => p.SelectedItem?.ToString(),
        BaseShellItem s => s.Title, Page p => p.Title, _ => null,
    };

    static string Fonte(Element e) => e switch { Image i => i.Source?.ToString(), ImageButton b => b.Source?.ToString(), MediaElement m => m.Source?.ToString(), _ => null };

    static void Arvore(Element e, int n, System.Text.StringBuilder sb)
    {
        if (e is VisualElement { IsVisible: false }) return;
        sb.Append(' ', n * 2).Append(e.GetType().Name);
        if (e.StyleId != null) sb.Append(" #").Append(e.StyleId);
        if (e.AutomationId != null) sb.Append(" @").Append(e.AutomationId);
        if (Texto(e) is { } t) sb.Append(" \"").Append(t.Replace("\n", "\\n")).Append('"');
        if (e is Switch sw) sb.Append(sw.IsToggled ? " [on]" : " [off]");
        if (e is CollectionView cv) sb.Append(" scroll=").Append(cv.PosicaoRolagem);
        if (Fonte(e) is { } f) sb.Append(" src=").Append(f);
        if (Cor(e) is { } cor) sb.Append(" color=").Append(cor);
        if (e is VisualElement { IsEnabled: false }) sb.Append(" (disabled)");
        sb.AppendLine();
        foreach (var c in e.LogicalChildren) Arvore(c, n + 1, sb);
    }
}
