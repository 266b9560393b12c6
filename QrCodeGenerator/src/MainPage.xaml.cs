/*
 * Runs the main kiosk page. It loads the stored configuration, fetches the totem settings and
 * ticket grids from the server, then builds either a single common ticket grid or a
 * multi-department grid. It also starts a background ping loop and the communication controller,
 * sharing one cancellation token between them. After loading, continuations chained to the storage
 * task run in the background and hand all view changes back to the main thread. Timers turn a
 * 5-second press on the footer into a reveal of the settings gear, and they send logs every two
 * minutes. Fonts are rescaled from cloned labels to fit the current display.
 */
using System;
using System.Net.Sockets;
using QrCodeGenerator.API;
using QrCodeGenerator.Controller;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.GradesTotem;
using QrCodeGenerator.GradesTotem.Multidepartamento;
using QrCodeGenerator.Helpers;
using static QrCodeGenerator.Helpers.VariaveisShared;
using QrCodeGenerator.Model;
using QrCodeGenerator.MopupsTotem;
using QrCodeGenerator.VO;
using QrCodeGenerator.Views;
using System.Timers;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Platform;
using Mopups.Services;
using Newtonsoft.Json;
using InTheHand.Net;
using Microsoft.Maui.ApplicationModel;
using QrCodeGenerator.ConfiguracoesLayout;
using System.Net.NetworkInformation;

namespace QrCodeGenerator;

public partial class MainPage : ContentPage
{
    #region Variaveis

    /// <summary>
    /// Static default for how a ticket is delivered; GetConfiguracoesDALVITIX overwrites it with
    /// the server's value, even when that call reports no success.
    /// </summary>
    private static EnumTipoEnvioSenha TipoEnvioSenha = EnumTipoEnvioSenha.PorDalvitixPlayer;
    private System.Timers.Timer timerFooter;
    private System.Timers.Timer timerAjuste;
    private System.Timers.Timer timerLog;
    /// <summary>
    /// Duration in milliseconds shared by both footer timers, used both as the hold time and as the
    /// window in which the gear stays visible.
    /// </summary>
    private const double TEMPO_BOTAO_AJUSTE = 5000;
    /// <summary>
    /// Cancels the content rotation of the multi-department grid; it is replaced each time that
    /// grid is rebuilt and is cancelled when leaving for ConfigPage.
    /// </summary>
    private CancellationTokenSource _tokenMultiDepartamento;
    /// <summary>
    /// One token stops both the ping loop and ComunicacaoController, so cancelling it in
    /// OnDisappearing or before navigation stops both.
    /// </summary>
    private CancellationTokenSource _tokenPing;
    /// <summary>
    /// Holds the loading popup most recently pushed, so another step can close it once grids are
    /// built or navigation finishes.
    /// </summary>
    private MopupsCarregandoDados _mopupsCarregandoDados;

    #endregion Variaveis

    #region Privadas
    /// <summary>
    /// Creates the timers that drive the footer reveal sequence and the periodic log upload; all of
    /// them raise Elapsed on a thread-pool thread, which is why their handlers hop to the main
    /// thread before touching views.
    /// </summary>
    private void  SetupTimers()
    {
        // One-shot timer: started when the gear is clicked and stopped on footer release, so it
        // only fires if the press lasts the full 5000 ms.
        timerFooter = new System.Timers.Timer(TEMPO_BOTAO_AJUSTE);
        timerFooter.Elapsed += OnFooterPressedPassed;
        timerFooter.AutoReset = false;
        timerFooter.Stop();

        // One-shot timer started once the settings gear is revealed; if it expires,
        // OnAJusteNotPressed hides the gear and restores the footer.
        timerAjuste = new System.Timers.Timer(TEMPO_BOTAO_AJUSTE);
        timerAjuste.Elapsed += OnAJusteNotPressed;
        timerAjuste.AutoReset = false;
        timerAjuste.Stop();

        // Timer para 2 minutos (120000 ms)
        timerLog = new System.Timers.Timer(120000); 
        // Removing before adding keeps exactly one subscription of the handler.
        timerLog.Elapsed -= OnRoutineTimerElapsed;
        timerLog.Elapsed += OnRoutineTimerElapsed;
        timerLog.AutoReset = true; // Repete o processo após cada tick
        // Enabling here starts the 2-minute log cycle as soon as the page is constructed,
        // independent of page loading.
        timerLog.Enabled = true;
    }
    
    //Comparar o elemento copia com o original, e modificar o original de acordo com a tela à ser mosstrada
    private Dictionary<string, ElementoCopia> _fontesObjetos = new Dictionary<string, ElementoCopia>();
    #endregion Privadas

    #region Construtor

    /// <summary>
    /// InitializeComponent must come first so the named views exist before InitializeLabels scans
    /// them and before the timers reference them.
    /// </summary>
    public MainPage()
    {
        InitializeComponent();
        InitializeLabels();
        SetupTimers();


        if (!HelperBluetooth.PermissaoBluetoothOK)
        {
            // The Bluetooth permission request runs on a long-running background task so the
            // constructor returns without waiting; its result is discarded.
            _ = Task.Factory.StartNew(() => { return HelperBluetooth.RequestBluetooth(); }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        

    }

    #endregion Construtor

    #region Metodos

    /// <summary>
    /// Runs only when pinging is enabled and a server address is set. One initial ping decides
    /// whether a reachable or an unreachable message is logged, but both paths then enter the same
    /// loop. As an async void method, it returns to OnLoaded at its first await.
    /// </summary>
    private async void ExecutaPing(CancellationToken token)
    {
        try
        {
            if (VariaveisShared.ConfiguracaoModel.HabilitaPing)
            {
                int intervalo = VariaveisShared.ConfiguracaoModel.TempoPing;
                string ipServer = VariaveisShared.ConfiguracaoModel.Endereco;

                if (!string.IsNullOrEmpty(ipServer))
                {

                    PingReply reply = PingHost(ipServer);
                    if (reply == null || reply.Status != IPStatus.Success)
                    {
                        LoggerHelper.GeraLogPing($"IP {ipServer} está inacessível. O ping retornou com o status: {reply?.Status}");
                        // An unreachable server does not stop monitoring; the loop keeps retrying
                        // at the configured interval.
                        await LogPingAsync(token, ipServer, intervalo);
                        return;
                    }
                    LoggerHelper.GeraLogPing($"IP {ipServer} está acessível. Iniciando pings a cada {intervalo} segundos...");
                    await LogPingAsync(token, ipServer, intervalo);

                }
            }
        }
        catch (TaskCanceledException ex)
        {
            LoggerHelper.GeraLogPing($"Ping cancelado: {ex}");
        }
    }

    /// <summary>
    /// Sends a synchronous ICMP echo, blocking the calling thread until a reply or timeout. It
    /// returns null when Send throws PingException, which callers treat the same as a failed
    /// status.
    /// </summary>
    private PingReply PingHost(string endereco)
    {
        using Ping pingSender = new Ping();
        PingReply reply = null;
        try
        {
            reply = pingSender.Send(endereco);
        }
        catch (PingException ex)
        {
            LoggerHelper.GeraLogPing($"Erro ao pingar servidor: {ex}");

        }

        return reply;
    }

    /// <summary>
    /// Logs one ping result per iteration until the token is cancelled. The token is only checked
    /// at the top of the loop, so after Cancel the loop ends once the current delay finishes.
    /// </summary>
    private async Task LogPingAsync(CancellationToken token, string ip, int intervalo)
    {
        while (!token.IsCancellationRequested)
        {
            PingReply reply = PingHost(ip);
            if (reply != null && reply.Status == IPStatus.Success)
            {
                long tempoResposta = reply.RoundtripTime;
                string tempoRespostaStr = string.Empty;
                int tamanhoBuffer = reply.Buffer.Length;
                // A reply without Options is logged with TTL=-1.
                int ttl = reply.Options != null ? reply.Options.Ttl : -1; // TTL padrão é -1 se não estiver disponível

                // Ajuste para arredondar 0 para <1ms
                tempoRespostaStr = (tempoResposta < 1) ? "<1" : tempoResposta.ToString();

                LoggerHelper.GeraLogPing($"Resposta de {ip}: bytes={tamanhoBuffer} tempo={tempoRespostaStr}ms TTL={ttl}");
            }
            else
            {
                LoggerHelper.GeraLogPing($"Falha ao pingar {ip}.");
            }
            // Intervalo configurado entre os pings
            await Task.Delay(intervalo * 1000);
        }
    }

    /// <summary>
    /// Runs on a timer thread every two minutes and starts the log upload as a fire-and-forget
    /// task, so a slow upload does not delay the timer.
    /// </summary>
    private void OnRoutineTimerElapsed(object sender, ElapsedEventArgs e)
    {
        _ = Task.Run(async () =>
        {
            await QrCodeGenerator.Helpers.LoggerHelper.EnviaLogDalvitix7();
        });
    }
    
    /// <summary>
    /// Reads the stored configuration. On first run no row exists, so defaults are saved and read
    /// back. Any exception is logged and replaced by a new ConfiguracaoModel, so the caller gets a
    /// model object instead of an exception.
    /// </summary>
    private async Task<ConfiguracaoModel> IniciaBanco()
    {
        try
        {
            using (var config = new DbConfiguracaoDAO())
            {
                var dbConfig = await config.ObtemConfiguracaoAsync();
                if (dbConfig == null)
                {
                    await config.SalvaValoresDefault();
                    dbConfig = await config.ObtemConfiguracaoAsync();
                }

                return dbConfig;
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Erro ao iniciar o banco: {ex.Message} - StackTrace: {ex.StackTrace}");
            return new ConfiguracaoModel();
        }
    }

    /// <summary>
    /// Applies one background color to every state grid and to the loading image so that switching
    /// between them shows no color change.
    /// </summary>
    private void TrataBackground()
    {
        // Definindo a cor de fundo com base nas configurações definidas 
        Color background = AppSettings.Current.BackgroundColor != null ? AppSettings.Current.BackgroundColor : Ferramentas.EncontrarCorGobal("Primary");

        gridPrincipal.BackgroundColor = background;
        gridEspera.BackgroundColor = background;
        gridQrCode.BackgroundColor = background;
        gridFalha.BackgroundColor = background;
        gridImprimeQrCode.BackgroundColor = background;
        ImageLoading.BackgroundColor = background;
    }

    private void InitializeLabels()
    {
        // Scans this page for elements marked with the "RedimencionarLabel" class and stores them
        // with their clones for later font scaling.
        _fontesObjetos = DALVITIXSizeHelper.SearchForClass(this, "RedimencionarLabel");

    }

    // Método chamado quando a cor de fundo do AppSettings é alterada
    private void HandleBackgroundColorChanged(object sender, Color color)
    {
        // Applies the settings color to the root content only; the state grids keep the color set
        // by TrataBackground.
        Content.BackgroundColor = AppSettings.Current.BackgroundColor;
    }

    /// <summary>
    /// Uses one color for message label text and for button text and borders, so the buttons keep a
    /// matching outline.
    /// </summary>
    void LabelTextColorColorChanged(Color color)
    {

        lbMensagem.TextColor = color;
        lbMensagemQrCode.TextColor = color;

        LabelAjustes.TextColor = color;

        lbImprimeQrCode.TextColor = color;
        lbMensagemSenha.TextColor = color;
        lbMensagemFalha.TextColor = color;
        lbMensagemFalha2.TextColor = color;

        btnSim.TextColor = color;
        btnNao.TextColor = color;
        btnFalha.TextColor = color;


        btnSim.BorderColor = color;
        btnNao.BorderColor = color;
        btnFalha.BorderColor = color;
    }
    private async Task GetStorageData()
    {
        // Carrega as configurações mínimas para o funcionamento do App em um objeto global
        VariaveisShared.ConfiguracaoModel = await IniciaBanco();
    }


    /// <summary>
    /// Fetches the settings first so that URLHelper.AmbienteConfigurado and TipoEnvioSenha are set
    /// before the grids are requested. The settings result is ignored, and only the grid result is
    /// returned.
    /// </summary>
    public async Task<bool> GetConfigDALVITIX()
    {
        await GetConfiguracoesDALVITIX();
        return await GetGradesTotem();
    }

    /// <summary>
    /// Records the current display size as the new reference, then rescales fonts and the footer
    /// width on the UI dispatcher.
    /// </summary>
    private void DALVITIXResizeObjects()
    {
        DALVITIXSizeHelper.LastWidht = DalvitixSizeHelper.CalculaLarguraDisplay();
        DALVITIXSizeHelper.LastHeight = DalvitixSizeHelper.CalculaAlturaDisplay();
        //Compensar objetos na nova tela
        Dispatcher.Dispatch(() =>
        {
            CompensarObjetos((float)DALVITIXSizeHelper.LastWidht, (float)DALVITIXSizeHelper.LastHeight);
            AjustarTelaAoRotacionar();
        });
    }

    /// <summary>
    /// Loads app settings and, on the dispatcher, subscribes to display changes; removing the
    /// handler first prevents duplicates when the page loads again.
    /// </summary>
    void DALVITIX_LoadAPPSettings()
    {
        AppSettings.LoadSettings();

        Dispatcher.Dispatch(() =>
        {
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;

            //settings from AppSettings
            Content.BackgroundColor = AppSettings.Current.BackgroundColor;

        });

    }
    #endregion Metodos

    #region Eventos

    /// <summary>
    /// Re-attaching OnLoaded with -= then += keeps a single subscription even though OnAppearing
    /// can run many times.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        Loaded -= OnLoaded;
        Loaded += OnLoaded;

    }

    /// <summary>
    /// Sizes the footer on the main thread, then loads stored data in the background. Three
    /// continuations follow that load, and each runs only if it completed without fault. They run
    /// independently, so their relative order is not fixed.
    /// </summary>
    private async void OnLoaded(object sender, EventArgs e)
    {
        var width = DalvitixSizeHelper.CalculaLarguraDisplay();
        var height = DalvitixSizeHelper.CalculaAlturaDisplay();
        
        //Feito dessa forma para tratar os eventos às para poder calcular melhor o tamanho da label e o tempo de exibição
        MainThread.BeginInvokeOnMainThread(() =>
        {
            FrameFooter.WidthRequest = width;
            // The footer takes 9% of the display height, and the gear takes 3% of the shorter
            // side; for example, 1920x1080 in landscape gives a footer height of 97.2 and a gear
            // of 32.4 by 32.4.
            FrameFooter.HeightRequest = height * 0.09;

            if (width > height)
            {
                EngrenagemFooter.WidthRequest = height * 0.03;
                EngrenagemFooter.HeightRequest = height * 0.03;
                // The "AJUSTES" font is sized to fit half of the shorter display side, which is
                // 540 on a 1920x1080 display.
                LabelAjustes.FontSize = Ferramentas.CalculaTamanhoFonte("AJUSTES", height * 0.5);
            }
            else
            {
                EngrenagemFooter.WidthRequest = width * 0.03;
                EngrenagemFooter.HeightRequest = width * 0.03;
                LabelAjustes.FontSize = Ferramentas.CalculaTamanhoFonte("AJUSTES", width * 0.5);
            }

            //apos carregar a tela trata a cor de fundo da aplicação
            AppSettings.Current.BackgroundColorChanged -= HandleBackgroundColorChanged;
            AppSettings.Current.BackgroundColorChanged += HandleBackgroundColorChanged;
            LabelTextColorColorChanged(AppSettings.Current.LabelTextColor);
            TrataBackground();

        });

        // GetStorageData must complete before any continuation reads
        // VariaveisShared.ConfiguracaoModel.
        Task tarefaDados = Task.Run(GetStorageData);

        _ = tarefaDados.ContinueWith(async t =>
            {
                // Server settings and grids are loaded before pinging and communication start;
                // GetGradesTotem also pushes the loading popup that is closed further below.
                await GetConfigDALVITIX();

                _tokenPing = new CancellationTokenSource();
                // The ping loop and ComunicacaoController receive the same fresh token, so one
                // Cancel stops both.
                ExecutaPing(_tokenPing.Token);

                ComunicacaoController.Instancia.Inicializa(_tokenPing.Token);

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    FrameFooter.WidthRequest = DalvitixSizeHelper.CalculaLarguraDisplay();
                    LabelTextColorColorChanged(AppSettings.Current.LabelTextColor);
                    TrataBackground();
                    MontaCabecalho();

                    // The multi-department grid is only built when the totem is multi-department
                    // and the grids were fetched and saved in this session; in every other case
                    // the common grid is used.
                    if (await MetodosShared.TotemEhMultiDepartamento() && VariaveisShared.GradesObtidas)
                    {
                        var setaIsVisible = await MetodosShared.TotemExibeSetaDepto();
                        await MontaGradeSenhaMultiDepartamento(setaIsVisible);
                    }
                    else
                    {
                        MontaGradeSenhaComum();
                    }

                    // Closes the popup pushed in GetGradesTotem now that a grid is on screen.
                    _mopupsCarregandoDados?.Close();
  
                    // Runs after the grids are added so that their labels also receive the scaled
                    // font sizes.
                    DALVITIXResizeObjects();
                });
            }, TaskContinuationOptions.OnlyOnRanToCompletion);

        // Loads settings and subscribes to display changes independently of the configuration and
        // grid chain.
        _ = tarefaDados.ContinueWith(t => { DALVITIX_LoadAPPSettings(); }, TaskContinuationOptions.OnlyOnRanToCompletion);

        // Checks the printer in parallel with the other continuations, once stored configuration
        // is available.
        _ = tarefaDados.ContinueWith(t => { MetodosShared.VerificarImpressor(); }, TaskContinuationOptions.OnlyOnRanToCompletion);
    }


    /// <summary>
    /// Cancelling the shared token stops both the ping loop and ComunicacaoController; the handlers
    /// are removed so that the hidden page no longer receives display or color events.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _tokenPing?.Cancel();
        DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
        AppSettings.Current.BackgroundColorChanged -= HandleBackgroundColorChanged;
    }

    private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        AjustarTelaAoRotacionar();
    }

    /// <summary>
    /// Requests the totem configuration using the stored address, port, keyword and store name. It
    /// returns the server's success flag, or false when the call throws; only the stack trace of
    /// the exception is logged.
    /// </summary>
    private async Task<bool> GetConfiguracoesDALVITIX()
    {
        //este sucesso abrange todos os erros. Seja de conexao com a internet ou erro do servidor
        bool sucesso = false;
        try
        {
            ReturnApiTotem configTotem = await ApiCall.ObtemConfiguracaoV2(VariaveisShared.ConfiguracaoModel.Endereco, VariaveisShared.ConfiguracaoModel.Porta, VariaveisShared.ConfiguracaoModel.PalavraChave, VariaveisShared.ConfiguracaoModel.NomeLoja);

            if (!configTotem.Sucesso)
            {
                LoggerHelper.GeraLog(configTotem.Erro);
                sucesso = false;
            }
            // Environment and ticket delivery type are applied from the response even when Sucesso
            // is false.
            URLHelper.AmbienteConfigurado = configTotem.Ambiente;
            TipoEnvioSenha = configTotem.TipoEnvioSenha;

            sucesso = configTotem.Sucesso;


        }

        catch (Exception ex)
        {
            sucesso = false;
            LoggerHelper.GeraLog($"Erro ao obter as configurações do DALVITIX 7 - StackTrace:{ex.StackTrace}");
        }

        return sucesso;
    }
        
    /// <summary>
    /// Fetches the ticket grids and replaces local data. The outer JSON is a ResultApiGrade whose
    /// Retorno holds a second JSON string that is deserialized to TotemSenhaVO. GradesObtidas
    /// records the outcome for OnLoaded.
    /// </summary>
    private async Task<bool> GetGradesTotem()
    {
        bool sucesso = false;
        try
        {
            var mopupCarregandoDados = new MopupsCarregandoDados();

            // The popup is only pushed when it is not already attached to a window.
            if (mopupCarregandoDados.GetParentWindow() == null)
                await MopupService.Instance.PushAsync(mopupCarregandoDados);

            _mopupsCarregandoDados = mopupCarregandoDados;

            var resultString = await ApiCall.ObtemGradesTotem(VariaveisShared.ConfiguracaoModel.Endereco, VariaveisShared.ConfiguracaoModel.Porta, VariaveisShared.ConfiguracaoModel.Guid, VariaveisShared.ConfiguracaoModel.NomeLoja);
            if (resultString == null)
            {
                sucesso = false;
            }

            ResultApiGrade resultadoDesserializado = JsonConvert.DeserializeObject<ResultApiGrade>(resultString);
            // When the server reports failure, previously saved data and media files are left
            // untouched.
            if (!resultadoDesserializado.Sucesso)
            {
                LoggerHelper.GeraLog(resultadoDesserializado.Erro);
                VariaveisShared.GradesObtidas = false;
                return false;
            }

            TotemSenhaVO dados = JsonConvert.DeserializeObject<TotemSenhaVO>(resultadoDesserializado.Retorno as string);

            // Stored multi-department data and media files are deleted before the new data is
            // saved, so no stale entries remain.
            await MetodosShared.ApagaDadosMultiDepartamento();
            MidiaHelper.Instancia.ApagaArquivosFisicos();
            await MetodosShared.SalvaDadosMultiDepartamento(dados);

            VariaveisShared.GradesObtidas = true;
            sucesso = resultadoDesserializado.Sucesso;
        }
        catch (Exception erro)
        {
            sucesso = false;
            await MetodosShared.ApagaDadosMultiDepartamento();
            MidiaHelper.Instancia.ApagaArquivosFisicos();
            LoggerHelper.GeraLog($"Erro ao obter as configurações do DALVITIX 7 - StackTrace:{erro.StackTrace}");
            VariaveisShared.GradesObtidas = false;
        }

        return sucesso;
    }

    /// <summary>
    /// Returns to the main grid and requests a ticket with customer printing turned off; btnSim
    /// differs only in setting the flag to true.
    /// </summary>
    private void btnNao_Clicked(object sender, EventArgs e)
    {
        gridPrincipal.IsVisible = true;
        gridImprimeQrCode.IsVisible = false;
        // The flag must be set before RequisitarSenha so that the request sees this choice.
        VariaveisShared.ImprimirSenhaCliente = false;

        // Iniciar a requisição da senha
        GridPreferencialDefault.Instancia.RequisitarSenha();
 
    }

    private void btnSim_Clicked(object sender, EventArgs e)
    {
        gridPrincipal.IsVisible = true;
        gridImprimeQrCode.IsVisible = false;
        VariaveisShared.ImprimirSenhaCliente = true;

        // Iniciar a requisição da senha
        GridPreferencialDefault.Instancia.RequisitarSenha();
    }

    /// <summary>
    /// Opens ConfigPage directly when access protection is off. Otherwise it asks for a password in
    /// a popup and proceeds only when the popup's dismissal task yields true. Before leaving, it
    /// cancels the content rotation and ping tokens, hides the gear and restores the footer.
    /// </summary>
    async private void TelaSeguinteClicked(object sender, EventArgs e)
    {
        try
        {
            if (!VariaveisShared.ConfiguracaoModel.HabilitaSenhaAcesso)
            {
                var mopupCarregandoDados = new MopupsCarregandoDados();

                if (mopupCarregandoDados.GetParentWindow() == null)
                    await MopupService.Instance.PushAsync(mopupCarregandoDados);

                _mopupsCarregandoDados = mopupCarregandoDados;
                await Navigation.PushAsync(new ConfigPage());

                _tokenMultiDepartamento?.Cancel();
                _tokenPing?.Cancel();

                EngrenagemFooter.IsVisible = false;
                LabelAjustes.IsVisible = false;

                Footer.IsVisible = true;
                FrameFooter.IsVisible = true;

                _mopupsCarregandoDados?.Close();

                return;
            }

            // The password popup uses 90% of the last recorded width and half of the last recorded
            // height; for example, 1000x800 gives 900x400.
            var width = DALVITIXSizeHelper.LastWidht * 0.9;
            var height = DALVITIXSizeHelper.LastHeight / 2;
            var popupSenhaConfig = new MopupsSenhaConfig(width, height);

            bool autorizado = false;

            // If the popup is already attached to a window it is not awaited, so autorizado stays
            // false and the page does not navigate.
            if (popupSenhaConfig.GetParentWindow() == null)
            {
                await MopupService.Instance.PushAsync(popupSenhaConfig);
                autorizado = await popupSenhaConfig.PopupDismissedTask;
            }


            if (autorizado)
            {
                await Navigation.PushAsync(new ConfigPage());
                _tokenMultiDepartamento?.Cancel();
                _tokenPing?.Cancel();

                EngrenagemFooter.IsVisible = false;
                LabelAjustes.IsVisible = false;

                Footer.IsVisible = true;
                FrameFooter.IsVisible = true;
            }


            popupSenhaConfig = null;
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Erro em avançar para proxima tela - StackTrace:{ex.StackTrace}");
        }


    }

    /// <summary>
    /// Starts the hold timer on a click; Footer_Released stops it, so only a press held for 5000 ms
    /// reaches OnFooterPressedPassed.
    /// </summary>
    private void EngrenagemFooter_Clicked(object sender, EventArgs e)
    {
        if (!timerFooter.Enabled)
        {
            timerFooter.Start();
        }

    }

    /// <summary>
    /// Leaves the failure state and shows the main grid again.
    /// </summary>
    private void Buttom_falha_Clicked(object sender, EventArgs e)
    {
        gridFalha.IsVisible = false;

        gridPrincipal.IsVisible = true;
    }

    //Compensar labels na tela
    private void CompensarObjetos(double width, double height)
    {
        CompensaFontes(width, height);

    }

    /// <summary>
    /// Scales each stored label by the ratio of the current display diagonal to the reference
    /// diagonal. The base is the clone's font, so repeated calls do not compound; for example, a
    /// clone at 20 with diagonals of 1000 and 1500 gives 30.
    /// </summary>
    private void CompensaFontes(double width, double height)
    { 
        var diagonalOriginalDaTela = DALVITIXSizeHelper.CalcularDiagonalDaTela();
        var diagonalDaTelaComparada = DALVITIXSizeHelper.CalcularDiagonalDaTela(width, height);
        foreach (var keyValue in _fontesObjetos)
        {
            //Validação referente ao original pois esse deverá ser o objeto alvo e não o ElementoCopia
            if (keyValue.Value.Elemento_Original != null && keyValue.Value.Elemento_Original.GetType() == typeof(Label))
            {
                (keyValue.Value.Elemento_Original as Label).FontSize = diagonalDaTelaComparada * (keyValue.Value.Clone_Elemento as Label).FontSize / diagonalOriginalDaTela;
            }
        }
    }
    /// <summary>
    /// Sets the footer width to the display width in device-independent units; for example, 1080
    /// pixels at density 2.0 gives 540.
    /// </summary>
    private void AjustarTelaAoRotacionar()
    {
        // Pega as informações de largura e altura da tela
        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
        double screenWidth = displayInfo.Width / displayInfo.Density;

        // Verifica se a tela está em modo retrato (portrait) ou paisagem (landscape)
        if (displayInfo.Rotation == DisplayRotation.Rotation90)
        {
            // Se estiver em modo paisagem, ajusta o tamanho da imagem conforme a largura da tela
            FrameFooter.WidthRequest = screenWidth;
        }
        else
        {
            // Caso contrário (em modo retrato), mantém o tamanho da imagem na largura total da tela
            FrameFooter.WidthRequest = screenWidth;
        }
    }
    /// <summary>
    /// Fires after the footer has been held for 5000 ms. It reveals the gear and the "AJUSTES"
    /// label, hides the footer, and starts timerAjuste so that the reveal expires after another
    /// 5000 ms.
    /// </summary>
    private void OnFooterPressedPassed(Object source, ElapsedEventArgs e)
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (!timerAjuste.Enabled)
                {
                    timerAjuste.Start();
                }
                timerFooter.Stop();
                FrameFooter.IsVisible = false;
                Footer.IsVisible = false;
                LabelAjustes.IsVisible = true;
                EngrenagemFooter.IsVisible = true;
            });
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Erro no contador do rodapé - StackTrace:{ex.StackTrace}");
         }
       
        
    }

    /// <summary>
    /// Fires when the gear was revealed but not used within 5000 ms. It stops both timers and puts
    /// the footer back in place of the gear.
    /// </summary>
    private void OnAJusteNotPressed(Object source, ElapsedEventArgs e)
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                timerAjuste.Stop();
                timerFooter.Stop();
                FrameFooter.IsVisible = true;
                Footer.IsVisible = true;
                LabelAjustes.IsVisible = false;
                EngrenagemFooter.IsVisible = false;
            });
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Erro ao clicar no rodapé - StackTrace:{ex.StackTrace}");
        }
    }

    /// <summary>
    /// Releasing before 5000 ms stops the hold timer, so the gear is never revealed.
    /// </summary>
    private void Footer_Released(object sender, EventArgs e)
    {
        timerFooter.Stop();
    }
    

    #endregion Eventos

    #region Métodos de montagem de grids

    /// <summary>
    /// Builds the header through GridCabecalho, then clears layoutTopo and re-adds each built item,
    /// so repeated calls do not duplicate the header.
    /// </summary>
    private void MontaCabecalho()
    {
        // layoutTopo is passed in to build the header and is then cleared on the next lines, so
        // the build must happen before the clear.
        HorizontalStackLayout layoutCabecalho = GridCabecalho.Instancia.MontaCabecalho(layoutTopo);
        layoutTopo.IsVisible = true;
        layoutTopo.Children.Clear();

        layoutTopo.WidthRequest = DalvitixSizeHelper.CalculaLarguraDisplay();

        foreach (var item in layoutCabecalho)
        {
            layoutTopo.Children.Add(item);
        }
    }

    //Senha por ordem de chegada e aleatória -- Grid padrao
    //Senha por ordem de chegada e usuário -- Grid senha normal
    private void MontaGradeSenhaComum()
    {
        // Montando a grade da senha préferencial e retornando o grid
        Grid gridSenhaComum = GridPreferencialDefault.Instancia.MontaSenhaPreferencial(gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, QrCodeImage, lbMensagemQrCode, lbMensagemSenha, layoutMeio);

        // Tornando o grid que contém a senha préferencial visível na página e adicionando o grid
        gridSenha.IsVisible = true;
        // Clearing first lets this run again after reloading without stacking old grids.
        gridSenha.Children.Clear();
        foreach (var item in gridSenhaComum)
        {
            gridSenha.Children.Add(item);
        }
    }
    /// <summary>
    /// Cancels and disposes any previous rotation token so that the old advertising rotation stops,
    /// then builds the grid for the stored model. An unknown or failed model falls back to
    /// ModeloT2.
    /// </summary>
    private async Task MontaGradeSenhaMultiDepartamento(bool exibeSeta)
    {
        if (_tokenMultiDepartamento != null)
        {
            _tokenMultiDepartamento.Cancel();
            _tokenMultiDepartamento.Dispose();
           

        }
        _tokenMultiDepartamento = new CancellationTokenSource();

        ModeloGrade modeloGrade = await MetodosShared.ObtemModelo();
        ModeloMultiBase modeloMulti = null;
        // Sempre obtendo o modelo da grade antes de montar as grades

        switch (modeloGrade)
        {
            case ModeloGrade.ModeloT1:
                // ModeloT1 is the only layout that is not given gridFooter.
                await ModeloMultiT1.Instancia.MontaGridMultidepartamentosT1(gridMultiDepartamento,gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, QrCodeImage, lbMensagemQrCode, lbMensagemSenha, layoutMeio,exibeSeta);
                modeloMulti = ModeloMultiT1.Instancia;
                break;
            case ModeloGrade.ModeloT2:
                await ModeloMultiT2.Instancia.MontaGridMultidepartamentosT2(gridMultiDepartamento, gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, gridFooter, QrCodeImage, lbMensagemQrCode, lbMensagemSenha, layoutMeio, exibeSeta);
                modeloMulti = ModeloMultiT2.Instancia;
                break;
            case ModeloGrade.ModeloT3:
                await ModeloMultiT3.Instancia.MontaGridMultidepartamentosT3(gridMultiDepartamento, gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, gridFooter, QrCodeImage, lbMensagemQrCode, lbMensagemSenha, layoutMeio, exibeSeta);
                modeloMulti = ModeloMultiT3.Instancia;
                break;
            case ModeloGrade.ModeloT4:
                await ModeloMultiT4.Instancia.MontaGridMultidepartamentosT4(gridMultiDepartamento, gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, gridFooter, QrCodeImage, lbMensagemQrCode, lbMensagemSenha, layoutMeio, exibeSeta);
                modeloMulti = ModeloMultiT4.Instancia;
                break;
            // Tratamento padrao para os casos de erro e com setor não encontrado
            default:
                await ModeloMultiT2.Instancia.MontaGridMultidepartamentosT2(gridMultiDepartamento, gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, gridFooter, QrCodeImage, lbMensagemQrCode, lbMensagemSenha, layoutMeio, exibeSeta);
                modeloMulti = ModeloMultiT2.Instancia;
                break;
        }

        // The common ticket grid is hidden so that only the multi-department grid is shown.
        gridSenha.IsVisible = false;
        gridMultiDepartamento.IsVisible = true;
        // Rotation uses the new token, which is cancelled on the next rebuild or when opening
        // ConfigPage.
        modeloMulti?.IniciaRotacaoConteudoPublicitario(_tokenMultiDepartamento.Token);
    }


    #endregion Montagem das grades

    #region Métodos do cabeçalho

    #endregion Métodos do cabeçalho
}
