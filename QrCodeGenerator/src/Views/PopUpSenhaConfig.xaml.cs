/*
 * Shows a password prompt that controls access to the configuration screens. The constructor
 * themes the layout from AppSettings, optionally resizes it, and makes sure a default password
 * exists. Acessar compares the typed text with the stored password: on a match it sets the access
 * flag and closes, otherwise it shows an error. Callers read getAcessoPermitido after the popup
 * closes, and Cancelar leaves the flag false.
 */
using CommunityToolkit.Maui.ApplicationModel;
using CommunityToolkit.Maui.Views;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Views;

public partial class PopUpSenhaConfig : Popup
{
    /// <summary>
    /// Stays false unless a matching password was entered.
    /// </summary>
    private bool acessoPermitido;

    public PopUpSenhaConfig(double? widht = null, double? height = null)
    {
        InitializeComponent();
        TrocarCorDeFundo();
        TrataCorComponentes();

        // The size override applies only when both dimensions are given; otherwise the XAML size
        // is kept.
        if (!widht.Equals(null) && !height.Equals(null))
        {
            layoutPrincipal.WidthRequest = widht.Value;
            layoutPrincipal.HeightRequest = height.Value;
        }
        ConfiguraSenhaDefault();
    }

    private void ConfiguraSenhaDefault()
    {
        // Sets the default only when no password is configured, so an existing one is never
        // overwritten.
        Task guardaSenha = new Task(async () =>
        {
            if (string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.SenhaConfig))
            {
                VariaveisShared.ConfiguracaoModel.SenhaConfig = "1234";

            }
        });
        guardaSenha.Start();
    }
    public void btnAcessar_Clicked(object sender, EventArgs e)
    {
        // Exact, case-sensitive comparison with the shared configuration model.
        if (tbSenha.Text == VariaveisShared.ConfiguracaoModel.SenhaConfig)
        {
            acessoPermitido = true;
            Close();
        }
        else
            lbMensagem.Text = "Senha Incorreta.";

    }
    public void btnCancelar_Clicked(object sender, EventArgs e)
    {
        Close();
    }

    public bool getAcessoPermitido()
    {
        return acessoPermitido;
    }

    private void TrocarCorDeFundo()
    {

        try
        {
            // Falls back to the global Primary resource when no background colour is set.
            Color corPrincipal = AppSettings.Current.BackgroundColor != null ?
            AppSettings.Current.BackgroundColor :
            Ferramentas.EncontrarCorGobal("Primary");


            // Lowers luminosity by 0.05, for example from 0.50 to 0.45.
            Color obscurecida = corPrincipal.AddLuminosity(-0.05f);
            this.layoutPrincipal.BackgroundColor = obscurecida;


        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, leaving the layout's XAML background.
            LoggerHelper.GeraLog($"Erro ao trocar a cor do fundo do PopUP - StackTrace: {e.StackTrace}");
        }
    }

    private void TrataCorComponentes()
    {
        lbMensagem.TextColor = AppSettings.Current.LabelTextColor;
        btnAcessar.BorderColor = AppSettings.Current.LabelTextColor;
        btnCancelar.BorderColor = AppSettings.Current.LabelTextColor;
        btnAcessar.TextColor = AppSettings.Current.LabelTextColor;
        btnCancelar.TextColor = AppSettings.Current.LabelTextColor;

    }
}
