/*
 * A popup that shows a password-ticket menu inside the XAML grid gridSenha. The constructor sizes
 * that grid from an optional width and height and stores the caller's grids, labels, image and
 * department code. Each time the popup appears, OnAppearing passes those stored references to
 * GridPreferencialDefault.Instancia.MontaSenhaPreferencial, moves the children of the returned
 * grid into gridSenha and adds a close button.
 */
using Mopups.Animations;
using Mopups.Pages;
using Mopups.Services;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.GradesTotem;
using QrCodeGenerator.Helpers;
using System.Diagnostics;

namespace QrCodeGenerator.MopupsTotem;

public partial class MopupsMenuSenha : PopupPage
{
    /// <summary>
    /// These references are kept only so OnAppearing can hand them to the grid builder.
    /// </summary>
    private Grid _gridPrincipal;
    private Grid _gridQrCode;
    private Grid _gridImprimeQrCode;
    private Grid _gridEspera;
    private Grid _gridFalha;
    private Image _imagemQrCode;
    private Label _lbMensagemQrCode;
    private Label _lbMensagemSenha;
    private HorizontalStackLayout _layoutMeio;
    private string _codigoDepartamento;

    public MopupsMenuSenha(Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode, Grid gridEspera, Grid gridFalha, Image imagemQrCode, Label lbMensagemQrCode, Label lbMensagemSenha, string codigoDepartamento, HorizontalStackLayout layoutMeio, double? width = null, double? height = null)
	{
		InitializeComponent();
        // Runs after InitializeComponent because gridSenha exists only once the XAML is loaded.
        TrocarCorDeFundo();

        // Sizing is applied only when both values are given. Landscape 1920x1080 gives 960 wide by
        // 972 tall; portrait 1080x1920 gives 972 wide by 960 tall.
        if (width != null && height != null)
        {
            if (width > height)
            {
                gridSenha.WidthRequest = (double)width / 2;
                gridSenha.HeightRequest = (double)height * 0.9;
            }
            else
            {
                gridSenha.WidthRequest = (double)width * 0.9;
                gridSenha.HeightRequest = (double)height / 2;
            }
        }
        ConfiguraVariaveisGrid(gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, imagemQrCode, lbMensagemQrCode, lbMensagemSenha, codigoDepartamento);
        _layoutMeio = layoutMeio;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Grid grid = GridPreferencialDefault.Instancia.MontaSenhaPreferencial(_gridPrincipal, _gridQrCode, _gridImprimeQrCode, _gridEspera, _gridFalha, _imagemQrCode, _lbMensagemQrCode, _lbMensagemSenha, _layoutMeio, true, _codigoDepartamento, this);
        gridSenha.IsVisible = true;
        // Clearing first keeps repeated appearances from stacking duplicate content and close
        // buttons.
        gridSenha.Children.Clear();
        
        foreach (var linha in grid)
        {
            if (linha is HorizontalStackLayout horizontalStackLayout)
            {
                horizontalStackLayout.VerticalOptions = LayoutOptions.Center;
            }
            // Labels get a 20-unit top margin so they sit below the preceding content.
            if(linha is Label lb)
            {
                lb.Margin = new Thickness(0, 20, 0, 0);
            }
            gridSenha.Children.Add(linha);
        }

        var closeButton = new ImageButton
        {
            Source = "cancelicon.png",
            BackgroundColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(20, 20, 20, 20),
            MaximumHeightRequest = 40,
            MaximumWidthRequest = 40,
        };
        // Pressed starts the shrink animation and Clicked closes the popup, so the feedback plays
        // before the popup is removed.
        closeButton.Pressed += (sender, e) => AnimacaoBotaoClicked(sender, e);
        closeButton.Clicked +=  (sender, e) => Close(sender, e);
        gridSenha.Children.Add(closeButton);
    }

    private async void AnimacaoBotaoClicked(object sender, EventArgs e)
    {
        var button = (ImageButton)sender;
        // Shrinks to 60% over 100 ms, then restores full size over another 100 ms.
        await button.ScaleTo(0.6, 100);
        await button.ScaleTo(1, 100);
    }

    private void TrocarCorDeFundo()
    {
        try
        {
            // Uses the configured background color, or the global "Primary" color if none is set.
            // The color is then darkened by 0.05 luminosity. Any failure is logged and the default
            // background stays.
            var primaryColor = AppSettings.Current.BackgroundColor ?? Ferramentas.EncontrarCorGobal("Primary");
            var newColorBackground = primaryColor.AddLuminosity(-0.05f);
            gridSenha.BackgroundColor = newColorBackground;
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Erro ao trocar a cor do fundo do PopUP - StackTrace: {ex.StackTrace}");
        }
    }

    public void Close()
    {
        // Pops the topmost popup on the stack. The count check avoids popping when the stack is
        // empty.
        if (MopupService.Instance.PopupStack.Count > 0)
        {
            MopupService.Instance.PopAsync(true);
        }
    }
    /// <summary>
    /// This overload matches the event-handler signature so it can be wired to Clicked.
    /// </summary>
    public void Close(object sender, EventArgs e)
    {
        if (MopupService.Instance.PopupStack.Count > 0)
        {
            MopupService.Instance.PopAsync(true);
        }
    }

    /// <summary>
    /// Copies the references as given, with no null checks.
    /// </summary>
    private void ConfiguraVariaveisGrid(Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode, Grid gridEspera, Grid gridFalha, Image imagemQrCode, Label lbMensagemQrCode, Label lbMensagemSenha, string codigoDepartamento)
    {
        _gridPrincipal = gridPrincipal;
        _gridQrCode = gridQrCode;
        _gridImprimeQrCode = gridImprimeQrCode;
        _gridEspera = gridEspera;
        _gridFalha = gridFalha;
        _imagemQrCode = imagemQrCode;
        _lbMensagemQrCode = lbMensagemQrCode;
        _lbMensagemSenha = lbMensagemSenha;
        _codigoDepartamento = codigoDepartamento;
    }
}
