/*
 * Shows a QR code image read from a caller-supplied stream in a popup, then closes it after a
 * countdown. The image's Loaded event triggers MostrarQRCode, which sets the image source on the
 * UI thread and starts a task chain: Worker makes the image visible, and its continuation
 * OnWorkerCompleted counts down on a background thread, updating a label each second. When time
 * runs out, it clears the image, closes the popup and raises OnClose. The cancellation fields are
 * static, so all instances share them.
 */
using CommunityToolkit.Maui.Views;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using System.Diagnostics;

namespace QrCodeGenerator.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PopUpQrCode : Popup
{
    private Stopwatch swTempo;
    private string _msgQrCode = "A tela de QR code fechará ";
    private MemoryStream memoryStream;
    private Stream streamInicial;
    static CancellationTokenSource cancellationTokenSource;
    static CancellationToken token;
    static CancellationTokenSource TempoMinimoCancelTokenSource;
    public EventHandler OnImagemQrCodePronta;
    public EventHandler OnClose;
    private bool _qrCodePronto = false;
    private EnumTipoTemporizacaoQRCode _tipoTemporizacaoQrCode;
    private int _tempoQrCode;

    public PopUpQrCode(Stream stream, double? widht = null, double? height = null)
	{
		InitializeComponent();
        swTempo = new Stopwatch();
        streamInicial = stream;
        if (!widht.Equals(null) && !height.Equals(null))
        {
            GridPrincipal.WidthRequest = (double)widht;
            GridPrincipal.HeightRequest = (double)height;
        }

        // Removing before adding keeps the handler attached exactly once.
        QrCodeImage.Loaded -= this.ImagemQRcodePronta;
        QrCodeImage.Loaded += this.ImagemQRcodePronta;

        if (VariaveisShared.ConfiguracaoModel != null)
        {
            _tipoTemporizacaoQrCode = VariaveisShared.ConfiguracaoModel.TipoTemporizacaoQrCode;
            // The Tempo mode uses a fixed 8000 ms; any other mode uses the configured seconds,
            // e.g. 15 gives 15000 ms. With no configuration, _tempoQrCode stays 0, so the
            // countdown loop never runs and the popup closes at once.
            _tempoQrCode = (_tipoTemporizacaoQrCode == EnumTipoTemporizacaoQRCode.Tempo) ? (8 * 1000) : (VariaveisShared.ConfiguracaoModel.TempoQrCode * 1000);
        }

    }
    public void ImagemQRcodePronta(object sender, EventArgs e)
    {
        _qrCodePronto = true;
        MainThread.BeginInvokeOnMainThread(new Action(MostrarQRCode));
    }

    private void MostrarQRCode()
    {
        Dispatcher.Dispatch(() =>
        {
            QrCodeImage.IsVisible = true;
            // The factory returns the stream passed to the constructor, which stays open until
            // Dispose.
            QrCodeImage.Source = ImageSource.FromStream(() => { return streamInicial; });
            Task task = new Task(() => { MonitoraTempoFecharPopup(); }, token);
            task.Start();
        });
    }

    private void QrCodeImage_PropertyChanging(object sender, PropertyChangingEventArgs e)
    {
        if (e.PropertyName == Image.IsLoadingProperty.PropertyName)
        {
            cancellationTokenSource = new CancellationTokenSource();
            token = cancellationTokenSource.Token;

            Task task = new Task(() => { MonitoraTempoFecharPopup(); }, token);
            task.Start();
        }
    }

    private void QrCodeImage_Loaded(object sender, EventArgs e)
    {
        if (!QrCodeImage.IsLoading && QrCodeImage.IsLoaded)
        {
            cancellationTokenSource = new CancellationTokenSource();
            token = cancellationTokenSource.Token;
            Task task = new Task(() => { MonitoraTempoFecharPopup(); }, token);
            task.Start();
        }
    }

    public void Worker()
    {
        Dispatcher.Dispatch(() =>
        {
            QrCodeImage.IsVisible = true;
        });
    }
    /// <summary>
    /// Runs as a continuation on a pool thread, so Thread.Sleep blocks that thread rather than the
    /// UI.
    /// </summary>
    void OnWorkerCompleted(Task obj)
    {
        swTempo.Start();
        while (swTempo.ElapsedMilliseconds < _tempoQrCode)
        {
            Dispatcher.Dispatch(() =>
            {
                // With 8000 ms total and 2300 ms elapsed, the remainder is 5.7 s, and Math.Ceiling
                // shows "6 s".
                lbMensagem.Text = _msgQrCode + " em: " + Environment.NewLine + (Math.Ceiling((_tempoQrCode - swTempo.ElapsedMilliseconds) / 1000.0)).ToString() + " s";
            });
            Thread.Sleep(1000);
        }

        // Closing touches UI elements, so it is dispatched to the UI thread.
        Dispatcher.Dispatch(() =>
        {
            swTempo.Stop();
            cancellationTokenSource?.Cancel();

            QrCodeImage.Source = null;
            memoryStream?.Dispose();

            base.Close();

            if (OnClose != null)
            {
                OnClose(this, new EventArgs());
            }
        });
    }

    private void MonitoraTempoFecharPopup()
    {
        // Worker only makes the image visible; the countdown and closing happen in the
        // continuation.
        Task.Factory.StartNew(Worker).ContinueWith(OnWorkerCompleted); ;
    }

    /// <summary>
    /// Releases the token sources and both streams; closing the popup disposes only memoryStream.
    /// </summary>
    public void Dispose()
    {
        swTempo.Stop();
        swTempo = null;
        cancellationTokenSource?.Cancel();
        cancellationTokenSource?.Dispose();
        TempoMinimoCancelTokenSource?.Cancel();
        TempoMinimoCancelTokenSource?.Dispose();
        QrCodeImage.Source = null;
        streamInicial?.Dispose();
        streamInicial = null;
        memoryStream?.Dispose();
        memoryStream = null;
    }
}
