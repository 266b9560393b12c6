/*
 * Popup that guards the settings screen with a password compared against
 * VariaveisShared.ConfiguracaoModel.SenhaConfig. Callers await PopupDismissedTask, which completes
 * when the page disappears, with true only if the correct password was entered. The task source is
 * created in OnAppearing, so the property must be read after the popup has appeared. If no
 * password is stored, a background task fills in a default one.
 */
using Mopups.Pages;
using Mopups.Services;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;

namespace QrCodeGenerator.MopupsTotem;

public partial class MopupsSenhaConfig : PopupPage
{
    public EventHandler OnBackgroundClickedPublic;
    private TaskCompletionSource<bool>? _taskCompletionSource;
    public bool acessoPermitido;

    public Task<bool> PopupDismissedTask
    {
        // _taskCompletionSource is null until OnAppearing runs, so reading this earlier throws.
        get { return _taskCompletionSource.Task; }
    }

    public MopupsSenhaConfig(double? widht = null, double? height = null)
	{
		InitializeComponent();
		TrocarCorDeFundo();

		// Size is applied only when both width and height are given; otherwise the layout keeps
		// its XAML size.
		if (!widht.Equals(null) && !height.Equals(null))
		{
            layoutPrincipal.WidthRequest = Convert.ToDouble(widht);
            layoutPrincipal.HeightRequest = Convert.ToDouble(height);
        }
		ConfiguraSenhaDefault();
	}	

    protected override void OnAppearing()
    {
        base.OnAppearing();
        TrataCorComponentes();
        // A new source is created on each appearance, so each show gets its own result task.
        _taskCompletionSource = new TaskCompletionSource<bool>();
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        // Completes the awaited task with acessoPermitido; cancelling leaves it false, so callers
        // get false.
        _taskCompletionSource.SetResult(acessoPermitido);
    }

    public void btnAcessar_Clicked(object? sender, EventArgs e)
    {
        if (tbSenha.Text == VariaveisShared.ConfiguracaoModel.SenhaConfig)
        {
            acessoPermitido = true;
            Close();
        }
        else
        {
            lbMensagem.Text = "Senha Incorreta.";
        }
    }

    public void btnCancelar_Clicked(object? sender, EventArgs? e)
    {
        Close();
    }

    private void ConfiguraSenhaDefault()
    {
        // Runs on a separate task and sets "1234" only when the stored password is null or empty.
        Task t = new Task(async () =>
        {
            if (string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.SenhaConfig))
            {
                VariaveisShared.ConfiguracaoModel.SenhaConfig = "1234";
            }
        });
        t.Start();
    }

    private void TrocarCorDeFundo()
    {
        try
        {
            // Uses the configured background color, or the global "Primary" color when none is
            // set, darkened by 0.05 luminosity.
            Color cor = ((AppSettings.Current.BackgroundColor != null) ? AppSettings.Current.BackgroundColor : Ferramentas.EncontrarCorGobal("Primary")).AddLuminosity(-0.05f);
            layoutPrincipal.BackgroundColor = cor;
        }
        catch (Exception e)
        {
            LoggerHelper.GeraLog($"Erro ao trocar a cor do fundo do PopUP - StackTrace: {e.StackTrace}");
        }
    }

    public void Close()
    {
        // Pops only when the popup stack has an entry, so calling Close with nothing shown does
        // nothing.
        if (MopupService.Instance.PopupStack.Count > 0)
        {
            _ = MopupService.Instance.PopAsync(true);
        }
    }

    void TrataCorComponentes()
    {
        lbMensagem.TextColor = AppSettings.Current.LabelTextColor;
        btnAcessar.BorderColor = AppSettings.Current.LabelTextColor;
        btnCancelar.BorderColor = AppSettings.Current.LabelTextColor;
        btnAcessar.TextColor = AppSettings.Current.LabelTextColor;
        btnCancelar.TextColor = AppSettings.Current.LabelTextColor;
    }
}
