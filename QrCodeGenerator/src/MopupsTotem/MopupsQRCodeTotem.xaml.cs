/*
 * Shows a popup with a message label above either a QR code image or a password text, optionally
 * with an arrow image, sized from the display and from the shared configuration model. The
 * constructor colors the background and labels, then sizes the main grid. SetQRcodeImage and
 * SetTextoSenha both rebuild the grid's three-by-three layout and hand off to ExibeSetaMopUp.
 * ExibeSetaMopUp clears the grid and re-adds a newly created message label in the top row. It then
 * places the QR image or password label in the middle row and adds the arrow when enabled.
 */
namespace QrCodeGenerator.MopupsTotem;

public partial class MopupsQRCodeTotem
{
    /// <summary>
    /// Raised from OnBackgroundClicked before the base handling runs.
    /// </summary>
    public EventHandler OnBackgroundClickedPublic;

    /// <summary>
    /// Final grid request size, set only by AjustaGrid.
    /// </summary>
    private double _width;
    private double _height;

    /// <summary>
    /// A missing dimension defaults to 90% of the display, and AjustaGrid takes another 90% of the
    /// width, so a 1000-wide display gives 900 and then a grid width of 810.
    /// </summary>
    public MopupsQRCodeTotem(double? width = null, double? height = null)
	{
		InitializeComponent();

        TrocarCorDeFundo();

        lbMensagem.TextColor = ConfiguracoesLayout.AppSettings.Current.LabelTextColor;
        lbMensagemSenha.TextColor = ConfiguracoesLayout.AppSettings.Current.LabelTextColor;

        if (width is null)
            width = Helpers.DalvitixSizeHelper.CalculaLarguraDisplay() * 0.90;

        if (height is null)
            height = Helpers.DalvitixSizeHelper.CalculaAlturaDisplay() * 0.90;

        AjustaGrid(width, height);
    }

    /// <summary>
    /// The height factor depends on whether the area is taller than wide and on the configured QR
    /// size. Small is 0.30 when taller and 0.40 otherwise, medium is 0.50 and large is 0.70, each
    /// plus the arrow allowance. For example, height 1000, taller, medium, arrow on gives 1000 ×
    /// 0.75 = 750.
    /// </summary>
    void AjustaGrid(double? width, double? height)
    {
        if (!width.Equals(null) && !height.Equals(null))
        {
            _width = width.Value * 0.90;

            if (height > width)
            {
                if (Helpers.VariaveisShared.ConfiguracaoModel.TamanhoQrCode is Enumerates.EnumTamanhosQrCode.QrCodePequeno)
                    _height = height.Value * (0.30 + AdicionaMultiplicadorSeta());

                if (Helpers.VariaveisShared.ConfiguracaoModel.TamanhoQrCode is Enumerates.EnumTamanhosQrCode.QrCodeMedio)
                    _height = height.Value * (0.50 + AdicionaMultiplicadorSeta());

                if (Helpers.VariaveisShared.ConfiguracaoModel.TamanhoQrCode is Enumerates.EnumTamanhosQrCode.QrCodeGrande)
                    _height = height.Value * (0.70 + AdicionaMultiplicadorSeta());
            }
            else
            {
                if (Helpers.VariaveisShared.ConfiguracaoModel.TamanhoQrCode is Enumerates.EnumTamanhosQrCode.QrCodePequeno)
                    _height = height.Value * (0.40 + AdicionaMultiplicadorSeta());

                if (Helpers.VariaveisShared.ConfiguracaoModel.TamanhoQrCode is Enumerates.EnumTamanhosQrCode.QrCodeMedio)
                    _height = height.Value * (0.50 + AdicionaMultiplicadorSeta());

                if (Helpers.VariaveisShared.ConfiguracaoModel.TamanhoQrCode is Enumerates.EnumTamanhosQrCode.QrCodeGrande)
                    _height = height.Value * (0.70 + AdicionaMultiplicadorSeta());
            }

            GridPrincipal.WidthRequest = _width;
            GridPrincipal.HeightRequest = _height;
        }
    }

    /// <summary>
    /// Extra height fraction reserved for the arrow image.
    /// </summary>
    float AdicionaMultiplicadorSeta()
    {
        if (Helpers.VariaveisShared.ConfiguracaoModel.ExibeSeta)
            return 0.25f;

        return 0;
    }

    /// <summary>
    /// Method responsible for display QrCode photo.
    /// </summary>
    public void SetQRcodeImage(Stream stream)
    {
        // Rows and columns are redefined on every call, so earlier layout changes do not carry
        // over.
        DefineColunaLinha();
        GridPrincipal.Children.Clear();
        lbMensagemSenha.IsVisible = false;

        // The factory returns the caller's stream instance itself, so that stream must remain open
        // and readable while the image loads.
        QrCodeImage.Source = ImageSource.FromStream(() => stream);
        QrCodeImage.IsVisible = true;

        // Same helper as ObtemTamanhoDaSeta but with the flag false; the result sizes the image
        // itself.
        Helpers.MetodosShared.CalculaTamanhoLarguraAlturaQRCode(out var height, out var width, false);

        QrCodeImage.WidthRequest = width;
        QrCodeImage.HeightRequest = height;

        var setaSize = ObtemTamanhoDaSeta(); //calcula tamanho da seta

        // Empty text, because the password label is only shown when QR display is disabled.
        ExibeSetaMopUp(setaSize, string.Empty);
    }

    /// <summary>
    /// Method responsible for defining the grid columns and rows.
    /// </summary>
    void DefineColunaLinha()
    {
        GridPrincipal.ColumnDefinitions.Clear();
        // The outer Auto columns and rows size to their content, and the Star center takes the
        // remaining space for the QR code or password.
        GridPrincipal.ColumnDefinitions = new ColumnDefinitionCollection()
        {
            new ColumnDefinition(){ Width = new GridLength(1.0, GridUnitType.Auto) },
            new ColumnDefinition(){ Width = new GridLength(1.0, GridUnitType.Star) },
            new ColumnDefinition(){ Width = new GridLength(1.0, GridUnitType.Auto) },
        };

        GridPrincipal.RowDefinitions.Clear();
        GridPrincipal.RowDefinitions = new RowDefinitionCollection()
        {
            new RowDefinition(){ Height = new GridLength(1.0, GridUnitType.Auto) },
            new RowDefinition(){ Height = new GridLength(1.0, GridUnitType.Star) },
            new RowDefinition(){ Height = new GridLength(1.0, GridUnitType.Auto) },
        };
    }

    public void SetText(string text)
    {
        lbMensagem.Text = text;
    }

    /// <summary>
    /// The text appears only when QR display is disabled; otherwise the QR image already held by
    /// QrCodeImage is placed again.
    /// </summary>
    public void SetTextoSenha(string text)
    {
        GridPrincipal.Children.Clear();
        DefineColunaLinha();

        // calcula tamanho das setas
        var setaSize = ObtemTamanhoDaSeta();

        ExibeSetaMopUp(setaSize, text);
    }

    /// <summary>
    /// Exit Popup when click outside mobile area.
    /// </summary>
    protected override bool OnBackgroundClicked()
    {
        // Subscribers receive null event arguments.
        OnBackgroundClickedPublic?
            .Invoke(this, null);

        // The base result decides whether the popup closes.
        return base.OnBackgroundClicked();
    }

    void ExibeSetaMopUp(double setaSize, string text)
    {
        // Clearing first keeps repeated calls from stacking duplicate children.
        GridPrincipal.Children.Clear();

        // label da mensagem acima do Qrcode/senha
        CriaLabelMsg();

        // verifica se é para exibir o qrcode
        if (Helpers.VariaveisShared.ConfiguracaoModel.ExibicaoQrCodeHabilitada)
        {
            // atribui margin de acordo com a opção da seta
            QrCodeImage.Margin = CalculaMarginQrCode();

            GridPrincipal.Children.Add(QrCodeImage);
            GridPrincipal.SetColumn(QrCodeImage, 1);
            GridPrincipal.SetRow(QrCodeImage, 1);
        }
        else
        {
            lbMensagemSenha.Text = text;
            lbMensagemSenha.IsVisible = true;
            GridPrincipal.Children.Add(lbMensagemSenha);
            // Placed in column 0 without a span, so it sits in the first Auto column rather than
            // the center.
            GridPrincipal.SetColumn(lbMensagemSenha, 0);
            GridPrincipal.SetRow(lbMensagemSenha, 1);
        }

        // The grid is passed by reference so the helper can add the arrow into it.
        if (Helpers.VariaveisShared.ConfiguracaoModel.ExibeSeta)
            Helpers.MetodosShared.CriaImgSeta(setaSize, ref GridPrincipal);
    }

    /// <summary>
    /// Method responsible for obtaining the correct image for the arrow according to the app font color.
    /// </summary>
    string ObtemCaminhoImagemSeta()
    {
        // Any channel below full, including alpha, selects the dark image; only opaque white text
        // selects the light one.
        if (ConfiguracoesLayout.AppSettings.Current.LabelTextColor.Red != 1.0 ||
            ConfiguracoesLayout.AppSettings.Current.LabelTextColor.Green != 1.0 ||
            ConfiguracoesLayout.AppSettings.Current.LabelTextColor.Blue != 1.0 ||
            ConfiguracoesLayout.AppSettings.Current.LabelTextColor.Alpha != 1.0)
        {
            return "seta_dark.png";
        }
        else
        {
            return "seta_light.png";
        }
    }
    
    /// <summary>
    /// Method responsible for obtaining the size of the arrow.
    /// </summary>
    double ObtemTamanhoDaSeta()
    {
        // The arrow is sized from the smaller QR dimension. In portrait with a side arrow it is
        // divided by 10, otherwise by 2, so a minimum of 400 gives 40 or 200.
        Helpers.MetodosShared.CalculaTamanhoLarguraAlturaQRCode(out var height, out var width, true);

        var setaSize = Math.Min(width, height);

        if (Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Orientation == Microsoft.Maui.Devices.DisplayOrientation.Portrait)
        {
            // validar qual opcão da seta foi selecionada
            if (Helpers.VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta is Enumerates.EnumExibicaoSeta.Direita or Enumerates.EnumExibicaoSeta.Esquerda)
                setaSize /= 10;
            else
                setaSize /= 2;
        }
        else
        {
            setaSize /= 2;
        }

        return setaSize;
    }

    void CriaLabelMsg()
    {
        // A new label replaces the field, copying only the previous text. Later SetText calls
        // therefore update the label that is in the grid.
        lbMensagem = new Label()
        {
            Text = lbMensagem.Text,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 28,
            TextColor = ConfiguracoesLayout.AppSettings.Current.LabelTextColor,
            FontFamily = "Open Sans",
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Center
        };

        GridPrincipal.Children.Add(lbMensagem);
        GridPrincipal.SetColumn(lbMensagem, 0);
        GridPrincipal.SetColumnSpan(lbMensagem, 3);
        GridPrincipal.SetRow(lbMensagem, 0);
    }

    void TrocarCorDeFundo()
    {
        try
        {
            // Falls back to the global "Primary" color and darkens it slightly. Any failure is
            // logged with the stack trace and the background is left as it was.
            var corFundo = (ConfiguracoesLayout.AppSettings.Current.BackgroundColor ?? Helpers.Ferramentas.EncontrarCorGobal("Primary")).AddLuminosity(-0.05f);

            layoutPrincipal.BackgroundColor = corFundo;
        }
        catch (Exception ex)
        {
            Helpers.LoggerHelper.GeraLog($"Erro ao trocar a cor do fundo do PopUP - StackTrace: {ex.StackTrace}");
        }
    }

    Thickness CalculaMarginQrCode()
    {
        // A gap of 10% of display width, placed on the side where the arrow appears; for example,
        // a 1000 width and a right arrow give a right margin of 100.
        var separacao = Helpers.DalvitixSizeHelper.CalculaLarguraDisplay() * 0.10; // separa o qrcode da seta utilizando margin

        if (Helpers.VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta is Enumerates.EnumExibicaoSeta.Direita)
            return new(0, 0, separacao, 0);

        if (Helpers.VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta is Enumerates.EnumExibicaoSeta.Esquerda)
            return new(separacao, 0, 0, 0);

        return new(0, 0, 0, 0);
    }

    /// <summary>
    /// Exit Popup through code.
    /// </summary>
    public void Close()
    {
        // Pops only when a popup is on the stack; PopAsync is not awaited, so Close returns before
        // the pop completes.
        if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
            Mopups.Services.MopupService.Instance.PopAsync();
    }
}
