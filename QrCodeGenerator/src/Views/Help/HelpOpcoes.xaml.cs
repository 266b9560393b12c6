using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Views.Help;

public partial class HelpOpcoes : ContentPage
{
    public HelpOpcoes()
    {
        InitializeComponent();

        // InitializeComponent must run first, because it assigns frameOpcoes, the images, the
        // labels and Content, which are null before it.
        AjustaTamanhoFrame();
        Content.BackgroundColor = AppSettings.Current.BackgroundColor;
        LabelTextColorColorChanged(AppSettings.Current.LabelTextColor);
    }

    #region Metodos_Opção_Menu_Configuração

    //Evento ao clicar no botão, retorna para página anterior.
    private async void RetornarClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    //Configura os tamanhos das telas
    private void AjustaTamanhoFrame()
    {
        float alturaDisplay = DalvitixSizeHelper.CalculaAlturaDisplay();
        float larguraDisplay = DalvitixSizeHelper.CalculaLarguraDisplay();

        //AJUSTE NO TAMANHO DO FRAME

        if (alturaDisplay >= larguraDisplay)
        {
            // A portrait or square display gives the frame 80% of the width, e.g. width 400 gives
            // 320.
            frameOpcoes.WidthRequest = larguraDisplay * 0.8;
        }
        else
        {
            // A landscape display gives the frame 90% of the width instead, e.g. width 800 gives
            // 720.
            frameOpcoes.WidthRequest = larguraDisplay * 0.9;
        }

        //AJUSTE IMAGEM DO BOTÃO
        imgHabilitaPref.HeightRequest = alturaDisplay * 0.2;
        // Each image is 20% of the display height by 30% of its width, e.g. height 800 and width
        // 400 give 160 by 120.
        imgHabilitaPref.WidthRequest = larguraDisplay * 0.3;

        //AJUSTE IMAGEM DO QRCODE
        imgHabilitaQrCode.HeightRequest = alturaDisplay * 0.2;
        imgHabilitaQrCode.WidthRequest = larguraDisplay * 0.3;

        //AJUSTE IMAGEM DO TEXTO
        imgTextoBtn.HeightRequest = alturaDisplay * 0.2;
        imgTextoBtn.WidthRequest = larguraDisplay * 0.3;

        //AJUSTE IMAGEM DO TIPO DE POP UP
        imgTipoPop.HeightRequest = alturaDisplay * 0.2;
        imgTipoPop.WidthRequest = larguraDisplay * 0.3;
    }

    //Altera cor do texto dos elementos da tela.
    private void LabelTextColorColorChanged(Microsoft.Maui.Graphics.Color color)
    {
        lbTitulo.TextColor = color;
        lbInfo1.TextColor = color;
        lbInfo2.TextColor = color;
        lbInfo3.TextColor = color;
        lbInfo4.TextColor = color;
        lbInfo5.TextColor = color;
        lbInfo6.TextColor = color;
        lbInfo7.TextColor = color;
        lbInfo8.TextColor = color;
        lbInfo9.TextColor = color;
        lbInfo10.TextColor = color;
        lbInfo11.TextColor = color;
    }

    #endregion Metodos_Opção_Menu_Configuração
}
