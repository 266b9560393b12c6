using Microsoft.Maui.Graphics;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Views.Help;

public partial class HelpConexao : ContentPage
{

	public HelpConexao()
	{
		InitializeComponent();

		AjustaTamanhoFrame();

		Content.BackgroundColor = AppSettings.Current.BackgroundColor;
        LabelTextColorColorChanged(AppSettings.Current.LabelTextColor);
    }

    async void RetornarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void AjustaTamanhoFrame()
    {
        float AlturaDisplay_ = DalvitixSizeHelper.CalculaAlturaDisplay();
        float LarguraDisplay_ = DalvitixSizeHelper.CalculaLarguraDisplay();

        if (AlturaDisplay_ >= LarguraDisplay_)
        {
            frameConexao.WidthRequest = LarguraDisplay_ * 0.8;
        }
        else
        {
            frameConexao.WidthRequest = LarguraDisplay_ * 0.9;
        }

        imgConfigIp.HeightRequest = AlturaDisplay_ * 0.3;
        imgConfigIp.WidthRequest = LarguraDisplay_ * 0.4;

        imgConfigPorta.HeightRequest = AlturaDisplay_ * 0.3;
        imgConfigPorta.WidthRequest = LarguraDisplay_ * 0.4;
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
