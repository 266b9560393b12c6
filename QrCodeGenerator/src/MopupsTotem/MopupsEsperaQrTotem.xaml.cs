/*
 * Waiting popup with an optional message and size, colored the same way as the loading popup. Its
 * background is the configured color or "Primary", darkened by 0.05.
 */
using Mopups.Pages;
using Mopups.Services;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.MopupsTotem;

public partial class MopupsEsperaQrTotem : PopupPage
{
    public MopupsEsperaQrTotem(string? texto, double? width = null, double? height = null)
    {
        InitializeComponent();
        layoutPrincipal.BackgroundColor = (AppSettings.Current.BackgroundColor ?? Ferramentas.EncontrarCorGobal("Primary")).AddLuminosity(-0.05f);
        lbMensagem.TextColor = AppSettings.Current.LabelTextColor;

        // A null or empty text keeps the message defined in the XAML.
        if (!string.IsNullOrEmpty(texto))
            lbMensagem.Text = texto;

        // The size is applied only when both width and height are given. With only one of them,
        // the XAML layout stays as it is.
        if (width != null && height != null)
        {
            layoutPrincipal.WidthRequest = width.Value;
            layoutPrincipal.HeightRequest = height.Value;
            // The image takes 40% of the smaller side; for example, 300 by 200 gives an image
            // height of 80.
            imgEspera.HeightRequest = Math.Min(width.Value, height.Value) * 0.4;
        }
    }

    public void Close()
    {
        // The stack check keeps a second Close, or a Close after the popup was already dismissed,
        // from removing a page that is not there. The removal is fire-and-forget.
        if (MopupService.Instance.PopupStack.Contains(this))
        {
            _ = MopupService.Instance.RemovePageAsync(this);
        }
    }
}
