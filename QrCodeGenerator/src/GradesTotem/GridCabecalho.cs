/*
 * Builds the totem's top banner, a grid as wide as the display and 15% of its height, inside a
 * centred horizontal stack. The bold queue title sits in the left column and a logo image in the
 * right one. Sizes come from DalvitixSizeHelper when MontaCabecalho runs. The logo starts on the
 * bundled icon. Settings are then reloaded, and the image source is reset on the main thread from
 * the configured path. Callers share one instance through Instancia.
 */
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.GradesTotem
{
    internal class GridCabecalho
    {
        /// <summary>
        /// Static, so it keeps whichever layout was last passed to ConfiguraVariaveis by any
        /// caller.
        /// </summary>
        private static HorizontalStackLayout _layoutTopo = new();
        private static GridCabecalho _Instancia = null;

        /// <summary>
        /// Created on first read and reused after that.
        /// </summary>
        public static GridCabecalho Instancia
        {
            get
            {
                if (_Instancia == null)
                {
                    _Instancia = new GridCabecalho();
                }

                return _Instancia;
            }
        }



        public HorizontalStackLayout MontaCabecalho(HorizontalStackLayout layoutTopo)
        {
            HorizontalStackLayout layoutGeral = new HorizontalStackLayout();

            Grid gridTopo = new Grid();
            gridTopo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridTopo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            double dblHorizontal = DalvitixSizeHelper.CalculaLarguraDisplay();
            double dblVertical = DalvitixSizeHelper.CalculaAlturaDisplay();
            double dblLado = 0;

            // The title font is sized against the shorter display side. For example, 1080 × 1920
            // gives dblLado = 1080, so the same rule holds in portrait and landscape.
            if (dblHorizontal > dblVertical)
            {
                dblLado = dblVertical;
            }
            else
            {
                dblLado = dblHorizontal;
            }

            string texto = "FILA DE ATENDIMENTO";

            Label letreiroTopo = new Label
            {
                Text = texto,
                FontSize = Ferramentas.CalculaTamanhoFonte(texto, dblLado),
                TextColor = AppSettings.Current.LabelTextColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap
            };

            // The logo width is a fifth of the display width, for example 216 on a 1080-wide
            // display.
            Image img = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                WidthRequest = DalvitixSizeHelper.CalculaLarguraDisplay() * 0.2,
                Source = ImageSource.FromFile("navbaricone.png"),
                IsVisible = true
            };

            DALVITIX_LoadAPPSettings(img);

            layoutGeral.HorizontalOptions = LayoutOptions.Center;
            gridTopo.Padding = new Thickness(20, 10, 0, 0);

            gridTopo.HeightRequest = DalvitixSizeHelper.CalculaAlturaDisplay() * 0.15;
            gridTopo.WidthRequest = DalvitixSizeHelper.CalculaLarguraDisplay();

            gridTopo.SetColumn(letreiroTopo, 0);
            gridTopo.SetColumn(img, 1);

            gridTopo.Children.Add(letreiroTopo);
            gridTopo.Children.Add(img);

            layoutGeral.Children.Add(gridTopo);

            // Stores the caller's layout only after the banner is built. The value returned is the
            // new layoutGeral, not layoutTopo.
            ConfiguraVariaveis(layoutTopo);

            return layoutGeral;
        }

        private void TrocaImagemLogo(Image image)
        {
            image.Source = ImageSource.FromFile(AppSettings.Current.ImagePath);
        }

        /// <summary>
        /// LoadSettings runs on the calling thread. The source change goes through MainThread so
        /// the view is touched on the UI thread. A null or empty ImagePath keeps the bundled icon.
        /// </summary>
        private void DALVITIX_LoadAPPSettings(Image image)
        {
            AppSettings.LoadSettings();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (AppSettings.Current.ImagePath == null || AppSettings.Current.ImagePath == string.Empty)
                {
                    image.Source = ImageSource.FromFile("navbaricone.png");
                }
                else
                {
                    image.Source = ImageSource.FromFile(AppSettings.Current.ImagePath);
                }
            });
        }

        public void ConfiguraVariaveis(HorizontalStackLayout layoutTopo)
        {
            _layoutTopo = layoutTopo;
        }
    }
}
