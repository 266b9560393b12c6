/*
 * Shows a help menu page: the constructor sizes the menu frame to the display width and applies
 * the background and label colors from AppSettings.Current. Each help button pushes its topic page
 * onto the navigation stack, and the return button pops this page.
 */
using QrCodeGenerator.ConfiguracoesLayout;
using System;

namespace QrCodeGenerator.Views.Help;

public partial class HelpTelaWindows : ContentPage
{
    public HelpTelaWindows()
	{
		InitializeComponent();

		// Must follow InitializeComponent, which creates frameMenuHelp and the labels used below.
		AjustaTamanhoFrame();

		Content.BackgroundColor = AppSettings.Current.BackgroundColor;

		LabelTextColorColorChanged(AppSettings.Current.LabelTextColor);
	}

	private void AjustaTamanhoFrame()
	{
		var alturaDisplay = Helpers.DalvitixSizeHelper.CalculaAlturaDisplay();

		var larguraDisplay = Helpers.DalvitixSizeHelper.CalculaLarguraDisplay();

		// A portrait or square display gets 80% of its width, and a landscape one gets 70%; for
		// example, a width of 400 and a height of 800 gives 320.
		if (alturaDisplay >= larguraDisplay)
		{
			frameMenuHelp.WidthRequest = larguraDisplay * 0.8;

		}
		else
		{
			frameMenuHelp.WidthRequest = larguraDisplay * 0.7;
		}
    }

    private async void btnHelpConexao_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new HelpConexao());
    }

    private async void btnHelpAcesso_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new HelpAcesso());

    }

    private async void btnHelpImpressora_Clicked(object sender, EventArgs e)
    {

        await Navigation.PushAsync(new HelpImpressora());
    }

    private async void btnHelpCustomizacao_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new HelpCustomizacao());

    }

    private async void btnHelpOpcoes_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new HelpOpcoes());

    }

    private async void RetornarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    void LabelTextColorColorChanged(Microsoft.Maui.Graphics.Color color)
    {
        lbTitulo.TextColor = color;
        // Only the title and back labels are recolored.
        lbVoltar.TextColor = color;
    }
}
