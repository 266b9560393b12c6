/*
 * Shows a connection help page whose frame and two images are sized from the display dimensions
 * and whose colors come from the current app settings at construction; the back button pops the
 * page.
 */
using Microsoft.Maui.Graphics;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Views.Help;

public partial class HelpConexao : ContentPage
{

	public HelpConexao()
	{
		InitializeComponent();

		// Sizing runs after InitializeComponent because the named elements only exist after it.
		AjustaTamanhoFrame();

		Content.BackgroundColor = AppSettings.Current.BackgroundColor;
        // Colors are applied once here, so setting changes made later do not reach an already open
        // page.
        LabelTextColorColorChanged(AppSettings.Current.LabelTextColor);
    }

    async void RetornarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void AjustaTamanhoFrame()
    {
        float alturaDisplay = DalvitixSizeHelper.CalculaAlturaDisplay();
        float larguraDisplay = DalvitixSizeHelper.CalculaLarguraDisplay();

        // Portrait or square displays use 80% of the width and landscape uses 90%, so a 400-wide
        // portrait display gives 320.
        if (alturaDisplay >= larguraDisplay)
        {
            frameConexao.WidthRequest = larguraDisplay * 0.8;
        }
        else
        {
            frameConexao.WidthRequest = larguraDisplay * 0.9;
        }

        imgConfigIp.HeightRequest = alturaDisplay * 0.3;
        imgConfigIp.WidthRequest = larguraDisplay * 0.4;

        imgConfigPorta.HeightRequest = alturaDisplay * 0.3;
        imgConfigPorta.WidthRequest = larguraDisplay * 0.4;
    }
    private void LabelTextColorColorChanged(Color color)
    {
        lbTitulo.TextColor = color;
        lbInfo1.TextColor = color;
        lbInfo2.TextColor = color;
        lbInfo3.TextColor = color;
        lbInfo4.TextColor = color;
        lbInfo5.TextColor = color;
    }

   
}
