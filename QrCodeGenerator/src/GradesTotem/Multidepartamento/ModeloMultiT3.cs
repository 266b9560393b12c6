/*
 * Builds the kiosk screen that lists several departments: an advertising frame on top, a
 * "Departamentos" heading, an optional downward arrow, and a horizontal list of department cards.
 * The method MontaGridMultidepartamentosT3 fills the shared grid, asks the base class for
 * advertising content and department data, and wraps the list in back and forward arrows when
 * there are at least two departments. Each card comes from a DataTemplate whose image button and
 * label are bound to the department model. Once the grid is built, the screen's grids and labels
 * are handed to the base class so it can switch views.
 */
using Microsoft.Maui.Controls;
using QrCodeGenerator.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QrCodeGenerator.GradesTotem.Multidepartamento
{
    /// <summary>
    /// Variant of the multi-department screen whose card layout is horizontal. All callers share
    /// one instance through Instancia.
    /// </summary>
    public class ModeloMultiT3 : ModeloMultiBase
    {
        /// <summary>
        /// Created lazily on the first read of Instancia and kept for the life of the process.
        /// </summary>
        private static ModeloMultiT3? _Instancia;

        public static ModeloMultiT3 Instancia
        {
            get
            {
                if (_Instancia == null)
                {
                    _Instancia = new ModeloMultiT3();
                    // The dictionary is created once here and is only cleared later, so every
                    // rebuild of the screen reuses the same instance.
                    _Instancia._conteudosPublicitarios = new Dictionary<int, ConteudoView>();
                }
                return _Instancia;
            }
        }

        /// <summary>
        /// Running this more than once is expected, for example on return to the main menu. It
        /// clears the advertising dictionary and the grid's children, and it adds rows and columns
        /// only if they are missing, so repeated calls do not stack duplicate content.
        /// </summary>
        public async Task MontaGridMultidepartamentosT3(Grid gridMultiDepartamento, Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode, Grid gridEspera, Grid gridFalha, Grid gridFooter, Image imagemQrCode, Label lbMensagemQrCode, Label lbMensagemSenha, HorizontalStackLayout layoutMeio, bool exibeSeta)
        {

            // Inicializa layout e gestos
            InicializaMultiDepartamento(ref gridMultiDepartamento, ref layoutMeio);

            // Define o grid multidepartamento como conteúdo principal
            gridPrincipal.SetRow(gridMultiDepartamento, 4);

            // Limpa a lista de conteúdos publicitários para não duplicar conteúdo em caso de retorno ao menu principal
            _conteudosPublicitarios.Clear();

            // Define valores de largura e altura da tela
            float width = DalvitixSizeHelper.CalculaLarguraDisplay();
            // Every size below is a fraction of these two values. For example, on a 1080×1920
            // display the department frame is 810×480 and each card is 216×384.
            float height = DalvitixSizeHelper.CalculaAlturaDisplay();

            // Verifica se grid principal possui 4 linhas
            if (gridMultiDepartamento.RowDefinitions.Count < 4)
            {
                // Adiciona 4 linhas na grid
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Conteúdo Publicitário
                // Each of the four rows is a star row with an equal share, so each takes a quarter
                // of the grid's height. The arrow row keeps its share even when exibeSeta is false
                // and the list moves up into it.
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Texto multidepartamentos
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Seta
                gridMultiDepartamento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // MultiDepartamentos
            }

            // Verifica se a grid possui uma coluna
            if (gridMultiDepartamento.ColumnDefinitions.Count < 1)
            {
                // Cria nova coluna
                gridMultiDepartamento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // Configura alinhamento da Grid
            gridMultiDepartamento.HorizontalOptions = LayoutOptions.Center;

            // Cria texto informando que tela é de departamentos
            Label labelMultidepartamentos = new() { Text = "Departamentos", FontAttributes = FontAttributes.Bold, FontSize = Ferramentas.CalculaTamanhoFonte("Departamentos", height), TextColor = Colors.White, Margin = new Thickness(0, height * 0.005, 0, height * 0.005), HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };
            // Marks the label as a level-one heading for screen readers.
            SemanticProperties.SetHeadingLevel(labelMultidepartamentos, SemanticHeadingLevel.Level1);

            // Cria conteúdo publicitário
            _framePublicitario = MontaFrameDepartamento(width * 0.5, height * 0.35);
            // This is awaited only after _framePublicitario has been assigned just above.
            await MontaConteudosPublicidade();

            // Cria frame para departamentos
            Frame frameDepartamento = MontaFrameDepartamento(width * 0.75, height * 0.25);

            // Cria lista de departamentos
            CollectionView listaDepartamentos = await MontaListaDepartamentos(width * 0.2, height * 0.2, new LinearItemsLayout(ItemsLayoutOrientation.Horizontal), true);

            // Coloca a lista de departamentos na frame
            frameDepartamento.Content = listaDepartamentos;

            // Cria seta
            ImageButton seta = CriaSeta(0, height, width);
            // Cria efeito quando pressiona botão
            seta.Pressed -= AnimacaoBotaoClicked;
            // The handler is detached before it is attached, so one press of this method group
            // fires the animation once.
            seta.Pressed += AnimacaoBotaoClicked;

            // Cria handler de botão pressionado
            seta.Clicked -= (sender, e) => AvancaLista(listaDepartamentos);
            // A forward tap moves the department list one step ahead through the base class's
            // AvancaLista.
            seta.Clicked += (sender, e) => AvancaLista(listaDepartamentos);

            // Cria seta flecha para trás
            ImageButton setaVolta = CriaSeta(180, height, width);

            // Configura eventos de botões
            setaVolta.Pressed -= AnimacaoBotaoClicked;
            setaVolta.Pressed += AnimacaoBotaoClicked;

            // Cria handler de botão pressionado
            setaVolta.Clicked -= (sender, e) => VoltaLista(listaDepartamentos);
            // A back tap moves the list in the opposite direction through VoltaLista.
            setaVolta.Clicked += (sender, e) => VoltaLista(listaDepartamentos);

            // Cria layout específico para lista ficar entre as setas
            HorizontalStackLayout gridLista = new HorizontalStackLayout();

            // _quantidadeDepartamentos is read only after MontaListaDepartamentos has been
            // awaited. With fewer than two departments, the frame is shown alone and no paging
            // arrows appear.
            if(_quantidadeDepartamentos >= 2)
            {
                // Adiciona botões e departamentos na view
                gridLista.Children.Add(setaVolta);
                gridLista.Children.Add(frameDepartamento);
                gridLista.Children.Add(seta);
            }
            else
            {
                gridLista.Children.Add(frameDepartamento);
            }

            // Earlier children are removed so that a rebuild does not place a second copy of each
            // element in the same rows.
            gridMultiDepartamento.Children.Clear();

            // Advertising goes in the top row, above the heading in row 1.
            gridMultiDepartamento.SetRow(_framePublicitario, 0);
            gridMultiDepartamento.Children.Add(_framePublicitario);

            gridMultiDepartamento.SetRow(labelMultidepartamentos, 1);
            gridMultiDepartamento.Children.Add(labelMultidepartamentos);

            // Row 3 is the default. With exibeSeta the arrow fills row 2 and the list goes below
            // it; without the arrow the list moves up to row 2.
            Int32 linhaLista = 3;

            if (exibeSeta)
            {
                //Cria elementos na tela
                ImageButton setaBaixo = CriaSeta(90, height, width);
                // This arrow is only added to the grid. No click or press handler is attached to
                // it here.
                gridMultiDepartamento.SetRow(setaBaixo, 2);
                gridMultiDepartamento.Children.Add(setaBaixo);

                linhaLista = 3;
            }
            else
            {
                linhaLista = 2;
            }

            gridMultiDepartamento.SetRow(gridLista, linhaLista);
            gridMultiDepartamento.Children.Add(gridLista);

            // Passes the screen's other grids and labels to the base class so it can show the QR
            // code, print, wait and failure views later.
            ConfiguraVariaveisGrid(gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, imagemQrCode, lbMensagemQrCode, lbMensagemSenha, layoutMeio);
        }

        #region Métodos de conteúdo principal

        /// <summary>
        /// Cards are sized from the values passed in; on a 1920-high display the caller passes
        /// 216×384. Item spacing is 2% of the card width (4.32), and each card's margin is 5% of
        /// that width (10.8) on every side.
        /// </summary>
        protected override async Task<CollectionView> MontaListaDepartamentos(double width, double height, LinearItemsLayout layout, bool horizontal)
        {
            double larguraSugeridaFrame = width;
            double alturaSugeridaFrame = height;

            layout.ItemSpacing = width * 0.02;

            CollectionView listaDepartamentos = new()
            {
                ItemsLayout = layout,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // Criação das frames dos departamentos
            var frame = new DataTemplate(() =>
            {
                // The template runs once for each department shown, so every card gets its own
                // frame, tap gesture and content grid.
                Frame frameDepartamento = new Frame
                {
                    BorderColor = Colors.White,
                    BackgroundColor = Colors.White,
                    CornerRadius = 10,
                    Margin = new Thickness(width * 0.05),
                    WidthRequest = larguraSugeridaFrame,
                    HeightRequest = alturaSugeridaFrame,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };

                AdicionaGestoAFrame(frameDepartamento);

                Grid gridDepartamento = MontaListaImageButton(larguraSugeridaFrame, alturaSugeridaFrame);

                frameDepartamento.Content = gridDepartamento;
                return frameDepartamento;
            });

            listaDepartamentos.ItemTemplate = frame;
            // The same suggested size goes to GetDepartamentos, which supplies the items that the
            // template's bindings read.
            listaDepartamentos.ItemsSource = await GetDepartamentos(larguraSugeridaFrame,alturaSugeridaFrame);

            return listaDepartamentos;
        }

        #endregion

        #region Métodos de botões e listados

        /// <summary>
        /// The card splits into two equal rows, with the image on top and the department name
        /// below. For a 216×384 card the button asks for 205.2×211.2 and the label has a 15.36
        /// margin.
        /// </summary>
        private Grid MontaListaImageButton(double width, double height)
        {
            Grid grid = new Grid();

            Label labelIdentificacao = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(height * 0.04),
                LineBreakMode = LineBreakMode.NoWrap,
            };

            // The font size and text come from each department's TamanhoFonte and Nome, so the
            // card sets no fixed font size. NoWrap keeps the name on a single line.
            labelIdentificacao.SetBinding(Label.FontSizeProperty, "TamanhoFonte");
            labelIdentificacao.SetBinding(Label.TextProperty, "Nome");

            // Customiza sombra
            labelIdentificacao.Shadow = new Shadow
            {
                Offset = new Point(5, 5),
                Radius = (float)height * 0.04f,
                Opacity = 0.6f
            };

            ImageButton imageButton = new ImageButton();

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Linha para imagem
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Linha para o texto dos departamentos

            grid.SetRow(imageButton, 0);
            grid.SetRow(labelIdentificacao, 1);

            // The button that is kept comes from MontaBotaoDepartamento, and because no row is set
            // on it, it sits in row 0, the grid's default.
            imageButton = MontaBotaoDepartamento(width * 0.95, height * 0.55);

            grid.Children.Add(imageButton);
            grid.Children.Add(labelIdentificacao);

            return grid;
        }

        /// <summary>
        /// The image, its aspect and the command parameter come from the bound department's
        /// CaminhoImagem, AspectoImagem and Cod. The parameter is therefore the department code
        /// that the click handler gets along with the button.
        /// </summary>
        private ImageButton MontaBotaoDepartamento(double width, double height)
        {
            ImageButton imageButton = new ImageButton();
            imageButton.HorizontalOptions = LayoutOptions.Center;
            imageButton.VerticalOptions = LayoutOptions.Center;

            imageButton.HeightRequest = height;
            imageButton.WidthRequest = width;

            // Configurações vindas da model do departamento
            imageButton.SetBinding(ImageButton.SourceProperty, "CaminhoImagem");
            imageButton.SetBinding(ImageButton.CommandParameterProperty, "Cod");
            imageButton.SetBinding(ImageButton.AspectProperty, "AspectoImagem");

            // Configura efeitos de botões
            imageButton.Pressed -= AnimacaoBotaoClicked;
            imageButton.Pressed += AnimacaoBotaoClicked;

            // Configura botão de ação quando clicado
            imageButton.Clicked -= atendimento_Clicado;
            // Every department button shares one click handler, which tells departments apart by
            // the bound command parameter, not by separate handlers.
            imageButton.Clicked += atendimento_Clicado;

            // Customiza sombra
            imageButton.Shadow = new Shadow
            {
                Offset = new Point(10, 10),
                Radius = (float)height * 0.2f,
                Opacity = 0.5f
            };

            // The shadow radius is 20% of the button height, for example 42.24 for a 211.2-high
            // button.
            return imageButton;
        }

        #endregion
    }
}
