/*
 * Shows a yes/no prompt and reports the choice as a bool through PopupDismissedTask. The
 * constructor tints the background and can size the layout. OnAppearing applies label colours and
 * creates a fresh completion source, and OnDisappearing completes it with the last answer chosen.
 * Each button stores its answer and then closes the popup.
 */
using System;
using System.Threading.Tasks;
using Mopups.Services;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;
using Color = Microsoft.Maui.Graphics.Color;

namespace QrCodeGenerator.MopupsTotem;

public partial class MopupsImprimirQrCode
{
    /// <summary>
    /// Stays null until OnAppearing, so PopupDismissedTask can only be read after the popup has
    /// appeared.
    /// </summary>
    private TaskCompletionSource<bool> _taskCompletionSource;
    public EventHandler _OnBackgroundClickedPublic;
    public bool _imprimirSenhaCliente;

    public MopupsImprimirQrCode(double? widht = null, double? height = null)
    {
        InitializeComponent();
        TrocarCorDeFundo();

        // The size is applied only when both values are given; if only one is passed, neither is
        // used.
        if (!widht.Equals(null) && !height.Equals(null))
        {
            layoutPrincipal.WidthRequest = widht.Value;
            layoutPrincipal.HeightRequest = height.Value;
        }
    }

    public Task<bool> PopupDismissedTask => _taskCompletionSource.Task;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        TrataCorComponentes();
        // A new source is created on each appearance, so each showing completes its own task once.
        _taskCompletionSource = new TaskCompletionSource<bool>();
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        _taskCompletionSource.SetResult(_imprimirSenhaCliente);
    }

    protected override bool OnBackgroundClicked()
    {
        _OnBackgroundClickedPublic?.Invoke(this, null);
        return base.OnBackgroundClicked();
    }

    private void TrocarCorDeFundo()
    {
        try
        {
            var cor = AppSettings.Current.BackgroundColor != null
                ? AppSettings.Current.BackgroundColor
                : QrCodeGenerator.Helpers.Ferramentas.EncontrarCorGobal("Primary");

            // Darkens the colour by 0.05 luminosity, so a luminosity of 0.50 becomes 0.45.
            layoutPrincipal.BackgroundColor = cor.AddLuminosity(-0.05f);
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog(
                $"Erro ao trocar a cor do fundo do PopUP - StackTrace: {ex.StackTrace}");
        }
    }

    private void btnNao_Clicked(object sender, EventArgs e)
    {
        _imprimirSenhaCliente = false;
        Close();
    }

    private void btnSim_Clicked(object sender, EventArgs e)
    {
        _imprimirSenhaCliente = true;
        Close();
    }

    public void Close()
    {
        // Pops only when a popup is on the stack, and the pop is not awaited.
        if (MopupService.Instance.PopupStack.Count > 0)
        {
            MopupService.Instance.PopAsync(true);
        }
    }

    private void TrataCorComponentes()
    {
        btnNao.TextColor = AppSettings.Current.LabelTextColor;
        btnNao.BorderColor = AppSettings.Current.LabelTextColor;

        btnSim.TextColor = AppSettings.Current.LabelTextColor;
        btnSim.BorderColor = AppSettings.Current.LabelTextColor;

        lbMensagem.TextColor = AppSettings.Current.LabelTextColor;
    }
}
