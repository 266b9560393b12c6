/*
 * Sizes a help page's frame and images from the display dimensions, applies the colors held in
 * AppSettings.Current, and pops the page off the navigation stack when the back button is clicked.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Views.Help
{
    public partial class HelpCustomizacao : ContentPage
    {
        public HelpCustomizacao()
        {
            InitializeComponent();
            // Runs after InitializeComponent, since it sets properties on the named XAML elements
            // that call creates.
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
            float alturaTela = DalvitixSizeHelper.CalculaAlturaDisplay();
            float larguraTela = DalvitixSizeHelper.CalculaLarguraDisplay();

            // Portrait or square screens get a frame 80% of the width, landscape ones 90%; a
            // 400-wide portrait screen gives 320.
            if (alturaTela >= larguraTela)
            {
                frameCustomizacao.WidthRequest = (larguraTela * 0.8);
            }
            else
            {
                frameCustomizacao.WidthRequest = (larguraTela * 0.9);
            }
            // Image sizes scale with the screen in either orientation; a screen 1000 high makes
            // this button 200 tall.
            imgBtnEstilo.HeightRequest = (alturaTela * 0.2);
            imgBtnEstilo.WidthRequest = (larguraTela * 0.3);
            imgTelaCustom.HeightRequest = (alturaTela * 0.4);
            imgTelaCustom.WidthRequest = (larguraTela * 0.35);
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
}
