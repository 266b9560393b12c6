/*
 * A page that loads its XAML, sizes its frame, image and margins from the display's height and
 * width, then applies the background and label text colors from the current app settings. The back
 * button pops it off the navigation stack.
 */
using Microsoft.Maui.Controls;

namespace QrCodeGenerator.Views.Help
{
    public partial class HelpImpressora : ContentPage
    {
        public HelpImpressora()
        {
            InitializeComponent();
            // Runs after InitializeComponent, since the named elements it sizes are only assigned
            // there.
            AjustaTamanhoFrame();
            Content.BackgroundColor = ConfiguracoesLayout.AppSettings.Current.BackgroundColor;
            LabelTextColorColorChanged(ConfiguracoesLayout.AppSettings.Current.LabelTextColor); //definindo a cor das letras
        }

        private async void RetornarClicked(object sender, EventArgs e) //Evento de clique do botão de voltar
        {
            await Navigation.PopAsync(); // Retorna para página anterior da pilha
        }

        private void AjustaTamanhoFrame()
        {
            float altDisplay = Helpers.DalvitixSizeHelper.CalculaAlturaDisplay();
            float larDisplay = Helpers.DalvitixSizeHelper.CalculaLarguraDisplay();
            // Portrait or square displays give the frame 80% of the width, landscape 90%; a
            // 1000-wide display gives 800 or 900.
            if (altDisplay >= larDisplay)
            {
                frameImpressora.WidthRequest = larDisplay * 0.80;
            }
            else
            {
                frameImpressora.WidthRequest = larDisplay * 0.90;
            }

            // At widths up to 1280 the printer stack turns vertical; wider displays keep the
            // orientation set in XAML.
            if (larDisplay <= 1280)
            {
                stackLayoutImpressoras.Orientation = StackOrientation.Vertical;
            }

            // A 1000-wide display gives 150 of margin on each side.
            stackImpressora.Margin = new(larDisplay * 0.15, 0, larDisplay * 0.15, 0);
            imgImpressao.HeightRequest = altDisplay * 0.45;
            imgImpressao.WidthRequest = larDisplay * 0.4;
        }

        /// <summary>
        /// Gives the title and all twenty info labels the same color; a label added to the XAML
        /// needs its own line here.
        /// </summary>
        private void LabelTextColorColorChanged(Microsoft.Maui.Graphics.Color color) //função para alterar a cor dos labels
        {
            //titulo cor
            lbTitulo.TextColor = color;

            //informações cor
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
            lbInfo12.TextColor = color;
            lbInfo13.TextColor = color;
            lbInfo14.TextColor = color;
            lbInfo15.TextColor = color;
            lbInfo16.TextColor = color;
            lbInfo17.TextColor = color;
            lbInfo18.TextColor = color;
            lbInfo19.TextColor = color;
            lbInfo20.TextColor = color;
        }
    }
}
