/*
 * A help page that sizes its frame and image from the display dimensions, applies the colors in
 * AppSettings.Current when constructed, and pops itself off the navigation stack in
 * RetornarClicked.
 */
using Microsoft.Maui.Controls;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Views.Help;

public partial class HelpAcesso : ContentPage
{
	public HelpAcesso()
	{
		InitializeComponent();
		// Must follow InitializeComponent, which creates frameAcesso and imgAcessso.
		AjustaTamanhoFrame();
        this.Content.BackgroundColor = AppSettings.Current.BackgroundColor;
        LabelTextColorColorChanged(AppSettings.Current.LabelTextColor);
	}

    private async void RetornarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void AjustaTamanhoFrame()
    {
        float alturaDisplay = DalvitixSizeHelper.CalculaAlturaDisplay();
        float larguraDisplay = DalvitixSizeHelper.CalculaLarguraDisplay();

        // Portrait or square displays get 80% of the width and landscape 90%, so a width of 400
        // gives 320 or 360.
        if(alturaDisplay >= larguraDisplay)
        {
            frameAcesso.WidthRequest = larguraDisplay * 0.8;
        }
        else
        {
            frameAcesso.WidthRequest = larguraDisplay * 0.9;
        }
        
        // Height and width scale separately, so an 800-high, 400-wide display gives a 160 by 120
        // image.
        imgAcessso.HeightRequest = alturaDisplay * 0.2;
        imgAcessso.WidthRequest = larguraDisplay * 0.3;
    }

    private void LabelTextColorColorChanged(Color color){
        this.lbTitulo.TextColor = color;
        this.lbInfo1.TextColor = color;
        this.lbInfo2.TextColor = color;
        this.lbInfo3.TextColor = color;
        this.lbInfo4.TextColor = color;
    }
}
