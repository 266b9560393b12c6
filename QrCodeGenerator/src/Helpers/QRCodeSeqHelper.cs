/*
 * Runs the QR code sequence: it shows a waiting view, builds a URL from an API result, renders it
 * into a PNG stream, optionally sends the _senha text to a printer, then shows the code or the
 * _senha text with a per-second countdown before returning to the home view. IniciaSequenciaQrCode
 * drives it, GeraQrCodeAsync hands the work to a long-running task running GenerateQrCode, and UI
 * changes are marshalled to the main thread. The views are either the grids passed in or Mopups
 * popups, chosen by the shared configuration's OpcaoPopup. _stream, swTempo and the two closing
 * flags are shared between the calling thread, the task and main-thread callbacks.
 */
using System.Net.Http.Json;
using SkiaSharp;
using QrCodeGenerator.MopupsTotem;
using QrCodeGenerator.Printer;
using System.Diagnostics;
using Mopups.Services;
using QrCodeGenerator.ConfiguracoesLayout;
using System.IO;
using QrCodeGenerator.Enumerates;
using System.Threading;
using Microsoft.Maui.Platform;
using QRCoder;
using QrCodeGenerator.Model;

namespace QrCodeGenerator.Helpers;

public class QRCodeSeqHelper : IDisposable
{
    #region PRIVATE VARS    
    private EnumModoQrCode enumModoQrCode;
    private Stopwatch swTempo;
    private MopupsEsperaQrTotem _mopupEspera;
    private MopupsQRCodeTotem _mopupQrCode;
    /// <summary>
    /// Set by the QR popup's background click and read by the countdown loop in OnQrCodePronto to
    /// stop early; reset to false when a popup is shown and when the countdown ends.
    /// </summary>
    private bool __mopupQrCodeFechadoPeloUsuario;
    private Grid _gridPrincipal;
    private Grid _gridEspera;
    private Grid _gridQrCode;
    private Image _qrCode;
    private Label _lbMensagem;
    private Label _lbMensagemSenha;
    private bool _imprimirSenhaCliente;
    private string _senha;
    private double? _widht = null;
    private double? _height = null;
    private string _urlQRCODEasStringBase64;
    /// <summary>
    /// Set to true once the QR view is shown in single-screen mode; ends the waiting loop in
    /// IniciaSequenciaQrCode.
    /// </summary>
    private bool monitoraFechamento;
    private TotemPrinter _printer;
    /// <summary>
    /// PNG bytes of the current QR code, written by GenerateQrCode; the single-screen display and
    /// the base64 step rewind Position before reading it.
    /// </summary>
    private Stream _stream;
    #endregion

    #region ENVENTOS
    /// <summary>
    /// Static, so every subscriber receives completions from every instance; raised once per
    /// generation run, either right after printing or when the countdown ends.
    /// </summary>
    public static EventHandler OnQrCodeFinalizado;
    #endregion

    private EnumTipoTemporizacaoQRCode _tipoTemporizacaoQrCode;
    private int _tempoQrCode;
    private string _dateTimeSenha;

    #region CONSTRUTOR
    public QRCodeSeqHelper(Grid gridPrincipal, Grid gridEspera, Grid gridQrCode, Image imgQRCode, Label lbMensagemQrCode,
                            Label lbMensagemSenha, TotemPrinter printer, bool imprimirSenhaCliente, string senha, double? widht = null, double? heigth = null, EnumTipoTemporizacaoQRCode tipoTemporizacao = EnumTipoTemporizacaoQRCode.Default, int tempoQrCode = 8000, DateTime? dateTimeSenha = null)
    {
        _gridEspera = gridEspera;
        _gridPrincipal = gridPrincipal;
        _gridQrCode = gridQrCode;
        _qrCode = imgQRCode;
        _lbMensagem = lbMensagemQrCode;
        _imprimirSenhaCliente = imprimirSenhaCliente;
        _printer = printer;
        _widht = widht;
        _height = heigth;
        _lbMensagemSenha = lbMensagemSenha;
        _senha = senha;
        _tipoTemporizacaoQrCode = tipoTemporizacao;
        // Default mode always uses 8000 ms; other modes read tempoQrCode as seconds, so 15 becomes
        // 15000 ms. The result bounds both the waiting loop and the on-screen countdown.
        _tempoQrCode = _tipoTemporizacaoQrCode == EnumTipoTemporizacaoQRCode.Default ? 8000 : (tempoQrCode * 1000);

        if (dateTimeSenha.HasValue)
        {
            // Formatted with ToString() in the current culture; stays null when no date is given
            // and is passed as-is to the printer.
            _dateTimeSenha = dateTimeSenha.Value.ToString();
        }
    }
    #endregion
    
    #region Metodos PUBLICOS

    /// <summary>
    /// Shows the waiting view, starts generation in the background, then blocks the calling thread,
    /// polling every 100 ms, until _tempoQrCode elapses or the single-screen QR view sets
    /// monitoraFechamento.
    /// </summary>
    public async void IniciaSequenciaQrCode(ReturnApi result)
    {
        swTempo = new Stopwatch();

        _stream?.Dispose();

        if (enumModoQrCode == EnumModoQrCode.Tela_Unica)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
           {
               if (VariaveisShared.ConfiguracaoModel.OpcaoPopup == EnumModoQrCode.Tela_Unica)
               {
                   _gridPrincipal.IsVisible = false;
                   _gridEspera.IsVisible = true;
                   DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
                   var height = displayInfo.Height;
                   var width = displayInfo.Width;

                   // The waiting grid is sized from the shorter display side: on a 1920x1080
                   // landscape display it gets 1080*0.55 = 594 high and 1080*0.50 = 540 wide.
                   if (width > height)
                   {
                       _gridEspera.HeightRequest = height * 0.55;
                       _gridEspera.WidthRequest = height * 0.50;
                   }
                   else
                   {
                       _gridEspera.HeightRequest = width * 0.55;
                       _gridEspera.WidthRequest = width * 0.50;
                   }
               }
               else
               {
                   // Popup mode instead sizes the waiting popup to 90% of the display helper's
                   // width and height.
                   var larguraEspera = DalvitixSizeHelper.CalculaLarguraDisplay() * 0.9;
                   var alturaEspera = DalvitixSizeHelper.CalculaAlturaDisplay() * 0.9;
                   _mopupEspera = new(null, larguraEspera, alturaEspera);

                   if (_mopupEspera.GetParentWindow() == null)
                   {
                       await MopupService.Instance.PushAsync(_mopupEspera, true);
                   }
               }
           });
        }

        // Returns at once because it only queues a task; the stopwatch then times the wait from
        // this point.
        GeraQrCodeAsync(result);
        swTempo.Start();

        while (swTempo.ElapsedMilliseconds < _tempoQrCode && monitoraFechamento == false)
        {
            Thread.Sleep(100);
        }

    }

    /// <summary>
    /// Chooses the URL builder from result.urlGerada and runs GenerateQrCode on a long-running
    /// task, so encoding, printing and the countdown loop do not occupy a pooled worker thread; no
    /// task is returned to await.
    /// </summary>
    public void GeraQrCodeAsync(ReturnApi result)
    {
        string url;
        if (result.urlGerada == EnumUrlGerada.urlDALVITIX)
        {
            url = URLHelper.GeraURLMIT(result.assinatura, result.guid);
        }
        else
        {
            url = URLHelper.GeraURLCloud(result.assinatura, result.guid);
        }

        Task.Factory.StartNew(() =>
        {            
            GenerateQrCode(url, result.senha);
        }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);       
    }

    /// <summary>
    /// Encodes url with QRCoder at error-correction level L, the lowest, renders it as PNG at 70
    /// pixels per module, passes it through SkiaSharp and copies the encoded bytes into _stream. It
    /// then either prints and decides whether to show the code, or goes straight to OnQrCodePronto
    /// when printing does not apply.
    /// </summary>
    private void GenerateQrCode(string url,string senha)
    {
        Stopwatch stopWatch = new Stopwatch();
        if (Debugger.IsAttached)
        {
            Console.WriteLine(DateTime.Now.ToString());
            Console.WriteLine("Generating qrcode.....");
            stopWatch.Start();
        }

        using QRCodeGenerator qrGenerator = new QRCodeGenerator();
        using QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.L);
        using PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
        using SKBitmap bitmap = SKBitmap.Decode(qrCode.GetGraphic(70));
        using SKImage image = SKImage.FromPixels(bitmap.PeekPixels());
        using SKData data = image.Encode();

        if (Debugger.IsAttached)
        {
            Console.WriteLine(DateTime.Now.ToString());
            Console.WriteLine(@$"GenerateQrCode Elapsed time: {stopWatch.ElapsedMilliseconds}");
            stopWatch.Stop();
        }

        using Stream streamQrCode = _stream = new MemoryStream();
        data.AsStream().CopyTo(_stream);
        _stream.Position = 0;

        // Printing needs a nonzero printer type, printing enabled, a printer instance and the
        // customer-print flag; if any is missing the code is shown directly.
        if (VariaveisShared.ConfiguracaoModel.TipoImpressora != 0
            && VariaveisShared.ConfiguracaoModel.ImpressaoHabilitada
            && _printer != null
            && _imprimirSenhaCliente)
        {
            // Printers implementing IQrCodeAsBMP get the image as base64 text, others get the URL
            // itself. When QrCodeHabilitado is false the base64 field keeps its previous value,
            // which is null on a first run.
            if (_printer is IQrCodeAsBMP)
            {
                if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
                {
                    GetQrCodeBitmapStringBase64(_stream);
                }

                // The print job is started without waiting for it, so printing runs alongside the
                // display steps below.
                Task.Factory.StartNew(() =>
                {
                    return _printer.PrintSenhaAlnolorBrasil(senha, _urlQRCODEasStringBase64, _dateTimeSenha);
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    return _printer.PrintSenhaAlnolorBrasil(senha, url, _dateTimeSenha);
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }

            // After printing, the code is still shown on screen when
            // ImprimirQrCodeClienteHabilitado is false or ExibeSeta is true; otherwise the
            // sequence ends here with no countdown.
            if (VariaveisShared.ConfiguracaoModel.ImprimirQrCodeClienteHabilitado == false
                || _imprimirSenhaCliente == false
                || VariaveisShared.ConfiguracaoModel.ExibeSeta == true)
            {
                OnQrCodePronto(_stream);
                return;
            }

            // Ending here raises OnQrCodeFinalizado, then closes the waiting popup or restores the
            // home grids, depending on OpcaoPopup.
            OnQrCodeFinalizado?.Invoke(this, null);

            if (VariaveisShared.ConfiguracaoModel.OpcaoPopup == EnumModoQrCode.PopUp_Mopups)
            {
                _mopupEspera?.Close(); /* Fecha Mopup de espera*/
            }
            else
            {
                ShowGridHome();
            }
        }
        else
        {
            OnQrCodePronto(_stream);
        }

    }

    #endregion

    #region Metodos PRIVADOS
    /// <summary>
    /// Shows the code, restarts the stopwatch and refreshes the countdown text about once per
    /// second until _tempoQrCode elapses or the popup background is clicked, then resets the click
    /// flag, raises OnQrCodeFinalizado and returns to the home view.
    /// </summary>
    private void OnQrCodePronto(Stream stream)
    {
        ShowGridQRCode(stream);
        swTempo.Restart();
        // Passed by ref to Ferramentas.Wait together with 1000; the main-thread callback clears it
        // after updating the text.
        bool controle = true;
        while (swTempo.ElapsedMilliseconds < _tempoQrCode && __mopupQrCodeFechadoPeloUsuario == false)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                string txtMsg;
                if (VariaveisShared.ConfiguracaoModel.ExibicaoQrCodeHabilitada)
                {
                    // Remaining seconds are rounded up: with _tempoQrCode 8000 and 2300 ms
                    // elapsed, 5700/1000 = 5.7 is shown as 6 s.
                    txtMsg = "Fechamento automático em " + Math.Ceiling((_tempoQrCode - swTempo.ElapsedMilliseconds) / 1000d) + " s" + Environment.NewLine + "Escaneie o QR Code: ";
                }
                else
                {
                    txtMsg = "Voltando para a tela principal em: " + Environment.NewLine + Math.Ceiling((_tempoQrCode - swTempo.ElapsedMilliseconds) / 1000d) + " s";
                }

                if (VariaveisShared.ConfiguracaoModel.OpcaoPopup == EnumModoQrCode.Tela_Unica)
                {
                    _lbMensagem.Text = txtMsg;
                }
                else if (_mopupQrCode != null)
                {
                    _mopupQrCode.SetText(txtMsg);
                }
                controle = false;
            });

            Ferramentas.Wait(1000, ref controle);

        }

        // Cleared so the next popup does not start already marked as closed.
        __mopupQrCodeFechadoPeloUsuario = false;
        OnQrCodeFinalizado?.Invoke(this, null);
        ShowGridHome();
    }

    /// <summary>
    /// Single-screen mode swaps the waiting grid for the QR grid, rebuilds its layout and shows the
    /// image or the _senha text with the arrow; popup mode closes the waiting popup and pushes a
    /// new QR popup built with the constructor's width and height.
    /// </summary>
    private void ShowGridQRCode(Stream stream)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (VariaveisShared.ConfiguracaoModel.OpcaoPopup == EnumModoQrCode.Tela_Unica)
            {
                // The factory returns this same stream instance, so it must start at position 0.
                stream.Position = 0;
                _qrCode.Source = ImageSource.FromStream(() => stream);

                _gridEspera.IsVisible = false;
                _gridQrCode.IsVisible = true;

                DefineColunaLinha();

                _gridQrCode.Children.Clear();

                if (VariaveisShared.ConfiguracaoModel.ExibicaoQrCodeHabilitada)
                {
                    _lbMensagemSenha.IsVisible = false;
                    _qrCode.IsVisible = true;

                    MetodosShared.CalculaTamanhoLarguraAlturaQRCode(out double height, out double width);

                    _qrCode.WidthRequest = width;
                    _qrCode.HeightRequest = height;
                    _qrCode.Margin = new Thickness(0, 0, 0, 0);

                    double setaSize = ObtemTamanhoDaSeta();

                    ExibeSetaTelaCheia(setaSize);
                }
                else
                {
                    MetodosShared.CalculaTamanhoLarguraAlturaQRCode(out double height, out double width);
                    // Text size is 30% of the computed QR height, so a 500-high area gives 150.
                    var fontSize = ((float)height * 0.3f);
                    _lbMensagemSenha.Text = $@"Senha: {_senha}";
                    _lbMensagemSenha.FontSize = fontSize;
                    _lbMensagemSenha.HorizontalTextAlignment = TextAlignment.Center;
                    _lbMensagemSenha.VerticalTextAlignment = TextAlignment.Center;
                    _lbMensagemSenha.HorizontalOptions = LayoutOptions.FillAndExpand;
                    _lbMensagemSenha.VerticalOptions = LayoutOptions.FillAndExpand;
                    _lbMensagemSenha.TextColor = AppSettings.Current.LabelTextColor;
                    _lbMensagemSenha.IsVisible = true;
                    _qrCode.IsVisible = false;

                    double setaSize = ObtemTamanhoDaSeta();

                    ExibeSetaTelaCheia(setaSize);
                }

                // Ends the polling loop in IniciaSequenciaQrCode.
                monitoraFechamento = true;
            }
            else
            {
                _mopupEspera?.Close(); //Fecha o mopup    

                _mopupQrCode = new(_widht, _height);

                __mopupQrCodeFechadoPeloUsuario = false;
                _mopupQrCode.CloseWhenBackgroundIsClicked = true;

                _mopupQrCode.BackgroundClicked -= _mopupQrCode_BackgroundClicked;
                _mopupQrCode.BackgroundClicked += _mopupQrCode_BackgroundClicked;


                if (VariaveisShared.ConfiguracaoModel.ExibicaoQrCodeHabilitada)
                {
                    _mopupQrCode.SetQRcodeImage(stream);
                }
                else
                {
                    _mopupQrCode.SetTextoSenha(_senha);
                }

                if (_mopupQrCode.GetParentWindow() == null)
                {
                    MopupService.Instance.PushAsync(_mopupQrCode, true);
                }

            }
        });
    }

    /// <summary>
    /// Builds a 3x4 grid: two star columns around an auto column center the content horizontally,
    /// row 0 holds the message, row 1 the QR code or _senha label, and two more star rows follow.
    /// </summary>
    private void DefineColunaLinha()
    {
        _gridQrCode.ColumnDefinitions.Clear();
        _gridQrCode.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            };

        _gridQrCode.RowDefinitions.Clear();
        _gridQrCode.RowDefinitions = new RowDefinitionCollection()
            {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
            };

        if (VariaveisShared.ConfiguracaoModel.ExibeSeta)
        {
            if (VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta == EnumExibicaoSeta.Acima || VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta == EnumExibicaoSeta.Abaixo)
            {
                // With the arrow above or below, rows are spaced by 17% of the display height.
                _gridQrCode.RowSpacing = DalvitixSizeHelper.CalculaAlturaDisplay() * 0.17f;
            }
        }



    }
    /// <summary>
    /// Clears the grid, recreates the message label in row 0, places the image or the _senha label
    /// in column 1, row 1, and adds the arrow through MetodosShared.CriaImgSeta when ExibeSeta is
    /// on.
    /// </summary>
    private void ExibeSetaTelaCheia(double setaSize)
    {
        _gridQrCode.Children.Clear();
        CriaLabelMsg();

        if (VariaveisShared.ConfiguracaoModel.ExibicaoQrCodeHabilitada)
        {
            _gridQrCode.Children.Add(_qrCode);
            _gridQrCode.SetColumn(_qrCode, 1);
            _gridQrCode.SetRow(_qrCode, 1);
            _gridQrCode.SetRowSpan(_qrCode, 1);
        }
        else
        {
            _gridQrCode.Children.Add(_lbMensagemSenha);
            _gridQrCode.SetColumn(_lbMensagemSenha, 1);
            _gridQrCode.SetRow(_lbMensagemSenha, 1);
        }

        if (VariaveisShared.ConfiguracaoModel.ExibeSeta == true)
        {
            MetodosShared.CriaImgSeta(setaSize, ref _gridQrCode);
        }
    }
    private void CriaLabelMsg()
    {
        float height = DalvitixSizeHelper.CalculaAlturaDisplay();
        MetodosShared.CalculaTamanhoLarguraAlturaQRCode(out double _height, out double _width);
        float fontSize = ((float)_height * 0.3f);
        // Replaces the label passed to the constructor, so the countdown text in OnQrCodePronto
        // goes to this new label.
        _lbMensagem = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontSize = fontSize, TextColor = AppSettings.Current.LabelTextColor, FontFamily = "Open Sans" };
        _lbMensagem.HorizontalOptions = LayoutOptions.FillAndExpand;
        _lbMensagem.VerticalOptions = LayoutOptions.Center;
        _lbMensagem.Margin = new Thickness(0, height * 0.03, 0, height * 0.03);
        _gridQrCode.Children.Add(_lbMensagem);
        Grid.SetColumn(_lbMensagem, 0);
        Grid.SetColumnSpan(_lbMensagem, 3);
        Grid.SetRow(_lbMensagem, 0);
    }

    /// <summary>
    /// Ends the countdown loop in OnQrCodePronto on its next check.
    /// </summary>
    private void _mopupQrCode_BackgroundClicked(object sender, EventArgs e)
    {
        __mopupQrCodeFechadoPeloUsuario = true;
    }
    private void MopupQrCodeOnBackgroundClickedPublic(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Single-screen mode hides the waiting and QR grids and shows the main grid; popup mode only
    /// closes the QR popup.
    /// </summary>
    private void ShowGridHome()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (VariaveisShared.ConfiguracaoModel.OpcaoPopup == EnumModoQrCode.Tela_Unica)
            {
                _gridEspera.IsVisible = false;
                _gridQrCode.IsVisible = false;
                _gridPrincipal.IsVisible = true;
            }
            else
            {
                _mopupQrCode?.Close();  //Fecha o popup de QRCODE
            }
        });
    }

    /// <summary>
    /// Copies the whole stream from position 0 into base64 text for the printer, then rewinds the
    /// source so the on-screen display still reads the image from the start.
    /// </summary>
    private void GetQrCodeBitmapStringBase64(Stream stream)
    {
        stream.Position = 0;
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            ms.Position = 0;
            stream.Position = 0;
            byte[] imgBytes = ms.ToArray();
            _urlQRCODEasStringBase64 = Convert.ToBase64String(imgBytes);
        }
    }
    private double ObtemTamanhoDaSeta()
    {
        double larguraEtiqueta, alturaEtiqueta;
        MetodosShared.CalculaTamanhoLarguraAlturaQRCode(out larguraEtiqueta, out alturaEtiqueta, true);

        // The smaller of the two sizes is used, so the order of the out arguments does not matter.
        double setaSize = Math.Min(alturaEtiqueta, larguraEtiqueta);

        // Portrait with the arrow at the side divides by 5, landscape with it above or below
        // divides by 4.5, and every other case divides by 2; a 600 minimum in portrait with
        // Direita gives 120.
        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
        {
            if (VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta == EnumExibicaoSeta.Direita ||
                VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta == EnumExibicaoSeta.Esquerda)
            {
                setaSize = setaSize / 5f;
            }
            else
            {
                setaSize = setaSize / 2f;
            }
        }
        else if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            if (VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta == EnumExibicaoSeta.Acima ||
                VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta == EnumExibicaoSeta.Abaixo)
            {
                setaSize = setaSize / 4.5f;
            }
            else
            {
                setaSize = setaSize / 2f;
            }
        }
        else
        {
            setaSize = setaSize / 2f;
        }

        return setaSize;
    }
    #endregion

    public void Dispose()
    {
    }
}
