/*
 * Builds the multi-department screen on a grid of three equal rows and two equal columns. A bold
 * "Departamentos" heading sits in the right column, an advertising frame on the left, and the
 * department list on the right, with scroll arrows when needed. Sizes are fractions of the display
 * width and height. One shared instance holds the advertising dictionary and the base-class
 * fields, so each call clears and refills the grid, then passes the other panels to
 * ConfiguraVariaveisGrid.
 */
using CommunityToolkit.Maui.Layouts;
using Newtonsoft.Json;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Views;
using System.Linq;

namespace QrCodeGenerator.GradesTotem.Multidepartamento
{
    public class ModeloMultiT1 : ModeloMultiBase
    {

        private static ModeloMultiT1 _Instancia;

        public static ModeloMultiT1 Instancia
        {
            get
            {
                // The dictionary is created with the instance because the build method calls Clear
                // on it before filling it.
                if (_Instancia == null)
                {
                    _Instancia = new ModeloMultiT1();
                    _Instancia._conteudosPublicitarios = new Dictionary<int, ConteudoView>();
                }
                return _Instancia;
            }
        }


        public async Task MontaGridMultidepartamentosT1(Grid gridMultiDepartamento, Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode,
            Grid gridEspera, Grid gridFalha, Microsoft.Maui.Controls.Image imagemQrCode, Label lbMensagemQrCode,
            Label lbMensagemSenha, HorizontalStackLayout layoutMeio,bool exibeSeta)
        {
            // Passed by ref, so the base method may replace either object before this method uses
            // it.
            InicializaMultiDepartamento(ref gridMultiDepartamento, ref layoutMeio);
            _conteudosPublicitarios.Clear();
            //Obtém a largura da tela
            float larguraDisplay = DalvitixSizeHelper.CalculaLarguraDisplay();
            float alturaDisplay = DalvitixSizeHelper.CalculaAlturaDisplay();


            // Inicializa-se grid de múltiplos departamentos
            if (gridMultiDepartamento.RowDefinitions.Count < 3)
            {
                // Rows and columns are added only when fewer exist, so rebuilding on the same grid
                // does not keep adding definitions.
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
            if (gridMultiDepartamento.ColumnDefinitions.Count < 2)
            {
                gridMultiDepartamento.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gridMultiDepartamento.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }
            gridMultiDepartamento.HorizontalOptions = LayoutOptions.Center;

            Label labelMultidepartamentos = new Label
            {
                Text = "Departamentos",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            SemanticProperties.SetHeadingLevel(labelMultidepartamentos, SemanticHeadingLevel.Level1);

            // Both frames use 37.5% of the width and 39% of the height, e.g. 720 by 421.2 on a
            // 1920 by 1080 display.
            _framePublicitario = MontaFrameDepartamento(larguraDisplay * 0.375, alturaDisplay * 0.39);
            // Runs after _framePublicitario is assigned, so the field already holds the new frame.
            await MontaConteudosPublicidade();
            //Inicialização do Frame com a lista de Departamentos
            Frame frameDepartamento = MontaFrameDepartamento(larguraDisplay * 0.375, alturaDisplay * 0.39);
            // The horizontal list is 18% by 30% of the display (345.6 by 324 on 1920 by 1080),
            // smaller than its frame.
            CollectionView listaDepartamentos = await MontaListaDepartamentos(larguraDisplay * 0.18, alturaDisplay * 0.30,
                new LinearItemsLayout(ItemsLayoutOrientation.Horizontal), true);
            frameDepartamento.Content = listaDepartamentos;

            // Inicializa layout que contém a lista e os botões para rolar
            HorizontalStackLayout layoutSelecao = new HorizontalStackLayout();

            // Add botão na direita
            ImageButton btRight = CriaSeta(0, alturaDisplay, larguraDisplay);
            // Removing AnimacaoBotaoClicked first keeps that handler from being attached twice.
            btRight.Pressed -= AnimacaoBotaoClicked;
            btRight.Pressed += AnimacaoBotaoClicked;
            btRight.Clicked -= (s, e) => AvancaLista(listaDepartamentos);
            btRight.Clicked += (s, e) => AvancaLista(listaDepartamentos);

            ImageButton btLeft = CriaSeta(180, alturaDisplay, larguraDisplay);
            btLeft.Pressed -= AnimacaoBotaoClicked;
            btLeft.Pressed += AnimacaoBotaoClicked;
            btLeft.Clicked -= (s, e) => VoltaLista(listaDepartamentos);
            btLeft.Clicked += (s, e) => VoltaLista(listaDepartamentos);

            // Arrows flank the list only when there are two or more departments; otherwise the
            // frame is added alone.
            if (_quantidadeDepartamentos >= 2)
            {
                layoutSelecao.Children.Add(btLeft);
                layoutSelecao.Children.Add(frameDepartamento);
                layoutSelecao.Children.Add(btRight);
            }
            else
            {
                layoutSelecao.Children.Add(frameDepartamento);
            }

            // Old children are cleared so repeated builds do not stack controls.
            gridMultiDepartamento.Children.Clear();
            gridMultiDepartamento.SetRow(labelMultidepartamentos, 0);
            gridMultiDepartamento.SetColumn(labelMultidepartamentos, 1);
            gridMultiDepartamento.Children.Add(labelMultidepartamentos);
            int linhaValor = 1;
            // With exibeSeta, an extra arrow (CriaSeta with 90) fills row 1, pushing advertising
            // and list down to row 2 and cutting the heading's bottom margin from 50 to 10.
            if (exibeSeta)
            {
                var seta = CriaSeta(90, alturaDisplay, larguraDisplay);
                seta.Margin = new Thickness(0, 0, 0, 40);
                gridMultiDepartamento.SetRow(seta, 1);
                gridMultiDepartamento.SetColumn(seta, 1);
                gridMultiDepartamento.Children.Add(seta);
                labelMultidepartamentos.Margin = new Thickness(0, 0, 0, 10);
                linhaValor = 2;
            }
            else
            {
                labelMultidepartamentos.Margin = new Thickness(0, 0, 0, 50);
            }
            // Advertising and selection share one row, in columns 0 and 1.
            gridMultiDepartamento.SetRow(_framePublicitario, linhaValor);
            gridMultiDepartamento.SetColumn(_framePublicitario, 0);
            gridMultiDepartamento.Children.Add(_framePublicitario);
            gridMultiDepartamento.SetRow(layoutSelecao, linhaValor);
            gridMultiDepartamento.SetColumn(layoutSelecao, 1);
            gridMultiDepartamento.Children.Add(layoutSelecao);

            // Runs only after the grid is filled.
            ConfiguraVariaveisGrid(gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, imagemQrCode, lbMensagemQrCode,
                lbMensagemSenha, layoutMeio);
        }
    }
}
