/*
 * Builds the T4 multi-department screen inside a grid supplied by the page. The layout has a
 * title, an optional arrow, and a two-column list of department cards showing an image button and
 * a name. A single shared instance is used through Instancia. MontaGridMultidepartamentosT4 first
 * prepares the grid through the base class, then lays out rows and controls. It builds the list
 * through MontaListaDepartamentos, which fills a data template from MontaListaImageButton and
 * MontaBotaoDepartamento. Finally it hands the page's grids and labels to ConfiguraVariaveisGrid.
 * Sizes are fractions of the display width and height.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using Colors = Microsoft.Maui.Graphics.Colors;
using Point = Microsoft.Maui.Graphics.Point;

namespace QrCodeGenerator.GradesTotem.Multidepartamento;

public class ModeloMultiT4 : ModeloMultiBase
{
    private static ModeloMultiT4 _Instancia;
    /// <summary>
    /// Created on first access, together with its empty advertising-content dictionary.
    /// </summary>
    public static ModeloMultiT4 Instancia
    {
        get
        {
            if (_Instancia == null)
            {
                _Instancia = new ModeloMultiT4();
                _Instancia._conteudosPublicitarios = new Dictionary<int, ConteudoView>();
            }
            return _Instancia;
        }

    }

    public async Task MontaGridMultidepartamentosT4(Grid gridMultiDepartamento, Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode, Grid gridEspera, Grid gridFalha, Grid gridFooter,
        Image imagemQrCode, Label lbMensagemQrCode, Label lbMensagemSenha, HorizontalStackLayout layoutMeio, bool exibeSeta)
    {
        // Passed by reference so the base class can prepare or replace the grid and middle layout
        // before rows are added.
        InicializaMultiDepartamento(ref gridMultiDepartamento, ref layoutMeio);
        gridPrincipal.SetRow(gridMultiDepartamento, 4);

        var width = DalvitixSizeHelper.CalculaLarguraDisplay();
        var height = DalvitixSizeHelper.CalculaAlturaDisplay();

        // When fewer than four rows exist, four more star rows are added. A grid with two rows
        // therefore ends up with six.
        if (gridMultiDepartamento.RowDefinitions.Count < 4)
        {
            gridMultiDepartamento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridMultiDepartamento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridMultiDepartamento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridMultiDepartamento.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        if (gridMultiDepartamento.ColumnDefinitions.Count < 1)
        {
            gridMultiDepartamento.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        gridMultiDepartamento.HorizontalOptions = LayoutOptions.Center;

        var labelMultidepartamentos = new Label()
        {
            Text = "Departamentos",
            FontAttributes = FontAttributes.Bold,
            FontSize = Ferramentas.CalculaTamanhoFonte("Departamentos", height),
            TextColor = Colors.White,
            Margin = new Thickness(0, height * 0.005, 0, height * 0.005),
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };

        SemanticProperties.SetHeadingLevel(labelMultidepartamentos, SemanticHeadingLevel.Level1);

        // The frame is 80% by 60% of the display. The list inside is sized from 45% of the width
        // and 30% of the height, so a 1000-pixel-wide display gives a list width of 450.
        var frameDepartamento = MontaFrameDepartamento(width * 0.8, height * 0.6);
        var listaDepartamentos = await MontaListaDepartamentos(width * 0.45, height * 0.3, true);
        frameDepartamento.Content = listaDepartamentos;

        var setaAvanca = CriaSeta(270, height, width);
        // Removing the handler before adding it keeps at most one subscription.
        setaAvanca.Pressed -= AnimacaoBotaoClicked;
        setaAvanca.Pressed += AnimacaoBotaoClicked;
        // The lambdas capture this list instance, so the arrows scroll the list built for this
        // call.
        setaAvanca.Clicked += (sender, e) =>
        {
            AvancaLista(listaDepartamentos);
        };

        var setaVolta = CriaSeta(90, height, width);
        setaVolta.Pressed -= AnimacaoBotaoClicked;
        setaVolta.Pressed += AnimacaoBotaoClicked;
        setaVolta.Clicked += (sender, e) =>
        {
            VoltaLista(listaDepartamentos);
        };

        var layoutVertical = new VerticalStackLayout();

        // Scroll arrows surround the frame only with five or more departments and when the
        // separate downward arrow is not shown.
        if (_quantidadeDepartamentos >= 5 && !exibeSeta)
        {
            layoutVertical.Children.Add(setaAvanca);
            layoutVertical.Children.Add(frameDepartamento);
            layoutVertical.Children.Add(setaVolta);
        }
        else
        {
            layoutVertical.Children.Add(frameDepartamento);
        }

        // Clearing first lets the method be called again on the same grid without duplicating
        // controls. Row 0 is left empty and the title goes in row 1.
        gridMultiDepartamento.Children.Clear();
        gridMultiDepartamento.SetRow(labelMultidepartamentos, 1);

        gridMultiDepartamento.Children.Add(labelMultidepartamentos);

        var linhaUltimoConteudo = 2;

        // With exibeSeta, an arrow that has no click handler takes row 2, and the list moves down
        // to row 3.
        if (exibeSeta)
        {
            var setaBaixo = CriaSeta(90, height, width);
            gridMultiDepartamento.SetRow(setaBaixo, 2);
            gridMultiDepartamento.Children.Add(setaBaixo);
            linhaUltimoConteudo = 3;
        }

        gridMultiDepartamento.SetRow(layoutVertical, linhaUltimoConteudo);
        gridMultiDepartamento.Children.Add(layoutVertical);

        ConfiguraVariaveisGrid(gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha,
            imagemQrCode, lbMensagemQrCode, lbMensagemSenha, layoutMeio);
    }

    private async Task<CollectionView> MontaListaDepartamentos(double width, double height, bool horizontal)
    {
        // Two columns with a vertical orientation: items fill a row left to right and then
        // continue downward.
        var gridSpan = 2;

        var spacing = width * 0.05;

        // For a width of 450, horizontal spacing is 22.5 and vertical spacing is 9.
        var items = new GridItemsLayout(gridSpan,ItemsLayoutOrientation.Vertical)
        {
            VerticalItemSpacing = width * 0.02,
            HorizontalItemSpacing = spacing,
        };

        var listaDepartamentos = new CollectionView()
        {
            ItemsLayout = items,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        // The template runs once per department, so each card gets its own frame, gesture and
        // button. The bindings inside resolve against each item in ItemsSource.
        listaDepartamentos.ItemTemplate = new DataTemplate(() =>
        {
            var frame = new Frame
            {
                BorderColor = Colors.White,
                BackgroundColor = Colors.White,
                CornerRadius = 10,
                Margin = new Thickness(width * 0.05),
                WidthRequest = width * 0.75,
                HeightRequest = height,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            AdicionaGestoAFrame(frame);

            var grid = new Grid();

            // Without horizontal the card gets an empty grid, so only the white frame appears.
            if (horizontal)
            {
                grid = MontaListaImageButton(width * 0.6, height * 0.6);
            }

            frame.Content = grid;

            return frame;
        });

        var departamentos = await GetDepartamentos(width, height);
        listaDepartamentos.ItemsSource = departamentos;

        return listaDepartamentos;
    }

    /// <summary>
    /// Stacks the bound image button in a star row above the department name in an auto-sized row.
    /// The name does not wrap, and its font size comes from each item's TamanhoFonte.
    /// </summary>
    private Grid MontaListaImageButton(double width, double height)
    {
        var grid = new Grid
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
        };

        var textLabelDepartamento = new Label()
        {
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Black,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(height * 0.04),
            LineBreakMode = LineBreakMode.NoWrap
        };

        textLabelDepartamento.SetBinding(Label.FontSizeProperty, "TamanhoFonte");
        textLabelDepartamento.SetBinding(Label.TextProperty, "Nome");
        textLabelDepartamento.Shadow = new Shadow()
        {
            Offset = new Point(5, 5),
            Radius = (float)height * 0.04f,
            Opacity = 0.6f
        };

        grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        // The button takes 95% of the given width. From the list width of 450, the card content
        // gets 270, so the button is 256.5 wide.
        var atendimento = MontaBotaoDepartamento(width * 0.95, height);

        grid.Children.Add(atendimento);
        grid.Children.Add(textLabelDepartamento);

        grid.SetRow(atendimento, 0);
        grid.SetRow(textLabelDepartamento, 1);

        return grid;
    }

    /// <summary>
    /// The source, aspect and command parameter are bound from each item. The clicked handler can
    /// read the department's Cod from CommandParameter.
    /// </summary>
    private ImageButton MontaBotaoDepartamento(double width, double height)
    {
        var atendimento = new ImageButton { HeightRequest = height, WidthRequest = width };
        atendimento.SetBinding(ImageButton.SourceProperty, "CaminhoImagem");
        atendimento.SetBinding(ImageButton.CommandParameterProperty, "Cod");
        atendimento.SetBinding(ImageButton.AspectProperty, "AspectoImagem");

        atendimento.Pressed -= AnimacaoBotaoClicked;
        atendimento.Pressed += AnimacaoBotaoClicked;

        // Unsubscribing first keeps one Clicked handler even if the same button is configured more
        // than once.
        atendimento.Clicked -= atendimento_Clicado;
        atendimento.Clicked += atendimento_Clicado;

        atendimento.Shadow = new Shadow()
        {
            Offset = new Point(10, 10),
            Radius = (float)height * 0.2f,
            Opacity = 0.5f
        };

        return atendimento;
    }

    /// <summary>
    /// Uses the base class's department list unchanged; it also supplies the list view's
    /// ItemsSource.
    /// </summary>
    protected override async Task<List<DepartamentoModel>> GetDepartamentos(double width, double height)
        => await base.GetDepartamentos(width, height);
}
