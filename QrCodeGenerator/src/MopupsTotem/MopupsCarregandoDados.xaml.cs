/*
 * Loading popup. Its background is the configured background color, or the global "Primary"
 * resource when none is set, darkened by 0.05 luminosity. Its label uses the configured label
 * color. Close removes the popup only while it is still on the Mopups stack, and it does not await
 * the removal.
 */
using Mopups.Pages;
using Mopups.Services;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.MopupsTotem;

public partial class MopupsCarregandoDados : PopupPage
{
    public MopupsCarregandoDados()
    {
        InitializeComponent();
        layoutPrincipal.BackgroundColor = (AppSettings.Current.BackgroundColor ?? Ferramentas.EncontrarCorGobal("Primary")).AddLuminosity(-0.05f);
        lbMensagem.TextColor = AppSettings.Current.LabelTextColor;
    }

    public void Close()
    {
        if (MopupService.Instance.PopupStack.Contains(this))
        {
            _ = MopupService.Instance.RemovePageAsync(this);
        }
    }
}
