/*
 * Builds a stacked, single-column version of the multi-department screen. Up to four auto-sized
 * rows hold the "Departamentos" heading, an optional arrow, the department list, and the
 * advertising frame at the bottom. Scroll buttons can sit above and below the list. The usable
 * height is the display height minus twice the footer grid's height, and all sizes are fractions
 * of that height and the display width. Like the T1 layout, it works on one shared instance,
 * clears and refills the grid on each call, and hands the panels to ConfiguraVariaveisGrid last.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Layouts;
using Newtonsoft.Json;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Views;
using System.Linq;

namespace QrCodeGenerator.GradesTotem.Multidepartamento
{
    public class ModeloMultiT2 : ModeloMultiBase
    {


        private static ModeloMultiT2 _Instancia;


        public static ModeloMultiT2 Instancia
        {
            get
            {
                if (_Instancia == null)
                {
                    _Instancia = new ModeloMultiT2();
                    // Created with the instance because the build method calls Clear on it.
                    _Instancia._conteudosPublicitarios = new Dictionary<int, ConteudoView>();
                }
                return _Instancia;
            }
        }


        public async Task MontaGridMultidepartamentosT2(Grid gridMultiDepartamento, Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode,
            Grid gridEspera, Grid gridFalha, Grid gridFooter, Microsoft.Maui.Controls.Image imagemQrCode, Label lbMensagemQrCode,
            Label lbMensagemSenha, HorizontalStackLayout layoutMeio, bool exibeSeta)
        {
            InicializaMultiDepartamento(ref gridMultiDepartamento, ref layoutMeio);
            // This layout always puts the multi-department grid in row 4 of the main grid.
            gridPrincipal.SetRow(gridMultiDepartamento, 4);
            _conteudosPublicitarios.Clear();
            //Obtém a largura da tela
            float larguraDisplay = DalvitixSizeHelper.CalculaLarguraDisplay();
            // Twice the footer height is removed, e.g. a 1920 display with a 100 footer leaves
            // 1720.
            double alturaDisplay = DalvitixSizeHelper.CalculaAlturaDisplay() - (gridFooter.Height * 2);



            // Inicializa-se grid de múltiplos departamentos
            if (gridMultiDepartamento.RowDefinitions.Count < 4)
            {
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            }
            if (gridMultiDepartamento.ColumnDefinitions.Count < 1)
            {
                gridMultiDepartamento.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            }

            gridMultiDepartamento.HorizontalOptions = LayoutOptions.Center;

            Label labelMultidepartamentos = new Label
            {
                Text = "Departamentos",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            SemanticProperties.SetHeadingLevel(labelMultidepartamentos, SemanticHeadingLevel.Level1);


            // The advertising frame spans 90% of the width and 39% of the reduced height, e.g. 972
            // by 670.8 for a 1080 width and 1720 height.
            _framePublicitario = MontaFrameDepartamento(larguraDisplay * 0.9, alturaDisplay * 0.39);
            await MontaConteudosPublicidade();
            //Obtém a altura e largura para user no proximo frame
            double alturaFrame = alturaDisplay * 0.32;
            double larguraFrame = larguraDisplay * 0.9;
            //Inicializa o frame com a lista de departamentos
            Frame frameDepartamento = MontaFrameDepartamento(larguraFrame, alturaFrame);
            // The vertical list is 90% of the frame width and 40% of its height; the frame is 32%
            // high, e.g. 550.4 when the height is 1720, giving the list 220.16.
            CollectionView listaDepartamentos = await MontaListaDepartamentos(larguraFrame * 0.9, alturaFrame * 0.4,
                new LinearItemsLayout(ItemsLayoutOrientation.Vertical), false);
            frameDepartamento.Content = listaDepartamentos;

            // Inicializa a vertical stack layout que contém a lista e os botões para rolar
            VerticalStackLayout layoutSelecao = new VerticalStackLayout();

            // Add botão na direita
            ImageButton btRight = CriaSeta(270, alturaDisplay, larguraDisplay);
            btRight.Pressed -= AnimacaoBotaoClicked;
            btRight.Pressed += AnimacaoBotaoClicked;
            btRight.Clicked -= (s, e) => AvancaLista(listaDepartamentos);
            btRight.Clicked += (s, e) => AvancaLista(listaDepartamentos);

            ImageButton btLeft = CriaSeta(90, alturaDisplay, larguraDisplay);
            btLeft.Pressed -= AnimacaoBotaoClicked;
            btLeft.Pressed += AnimacaoBotaoClicked;
            btLeft.Clicked -= (s, e) => VoltaLista(listaDepartamentos);
            btLeft.Clicked += (s, e) => VoltaLista(listaDepartamentos);

            // Scroll buttons need at least three departments and are left out whenever exibeSeta
            // is true.
            if (_quantidadeDepartamentos >= 3 && !exibeSeta)
            {
                layoutSelecao.Children.Add(btRight);
                layoutSelecao.Children.Add(frameDepartamento);
                layoutSelecao.Children.Add(btLeft);
            }
            else
            {
                layoutSelecao.Children.Add(frameDepartamento);
            }

            // Cleared so repeated builds on the shared grid do not stack controls; no column is
            // set, so every child uses column 0.
            gridMultiDepartamento.Children.Clear();
            gridMultiDepartamento.SetRow(labelMultidepartamentos, 0);
            gridMultiDepartamento.Children.Add(labelMultidepartamentos);
            int linhaValor = 1;
            int linhaPublicidade = 2;

            // With exibeSeta, the arrow takes row 1, and the list and advertising move from rows 1
            // and 2 to rows 2 and 3.
            if (exibeSeta)
            {
                var seta = CriaSeta(90, alturaDisplay, larguraDisplay);
                gridMultiDepartamento.SetRow(seta, 1);
                gridMultiDepartamento.Children.Add(seta);
                labelMultidepartamentos.Margin = new Thickness(0, 0, 0, 10);
                seta.Margin = new Thickness(0, 0, 0, 5);

                linhaValor = 2;
                linhaPublicidade = 3;

            }

            gridMultiDepartamento.SetRow(layoutSelecao, linhaValor);
            gridMultiDepartamento.Children.Add(layoutSelecao);
            gridMultiDepartamento.SetRow(_framePublicitario, linhaPublicidade);
            gridMultiDepartamento.Children.Add(_framePublicitario);

            // Runs only after the grid is filled.
            ConfiguraVariaveisGrid(gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, imagemQrCode, lbMensagemQrCode,
                lbMensagemSenha, layoutMeio);
        }

    }
}
