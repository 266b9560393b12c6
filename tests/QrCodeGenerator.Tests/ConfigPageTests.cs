using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalvitixServer;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Mopups.Services;
using PrinterDevice;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using QrCodeGenerator.MopupsTotem;
using QrCodeGenerator.Views;
using QrCodeGenerator.Views.Help;
using SQLite;
using Xunit;

namespace QrCodeGenerator.Tests;

// The settings screen as the installer uses it: the app on the stand-in's main thread, MainPage at the
// root, the DALVITIX 7 stand-in in-process on 127.0.0.1 (HTTP, TCP, UDP discovery).
[Collection("AppDataDirectory")]
public class ConfigPageTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test has its own server; the no-op Saida
    /// discards its output lines.
    /// </summary>
    private readonly ServidorDalvitix _srv = new(Path.Combine(AppContext.BaseDirectory, "dados", "loja-unica.json")) { Saida = _ => { } };
    private readonly CancellationTokenSource _fim = new();
    private NavigationPage _nav;

    public ConfigPageTests()
    {
        FileSystem.AppDataDirectory = Directory.CreateTempSubdirectory("totem-ajustes-").FullName;
        // The ports are read back afterwards through PortaHttp, PortaTcp and PortaUdp rather than
        // fixed here.
        _srv.Start(0, 0, 0);
        // A process-wide variable that points the app's UDP discovery at this test's server; each
        // constructor overwrites it.
        Environment.SetEnvironmentVariable("TOTEM_DESCOBERTA_UDP", $"127.0.0.1:{_srv.PortaUdp}");
        // This thread becomes the main thread for MainThread calls until _fim is cancelled; as a
        // background thread it does not keep the test process alive.
        new Thread(() => Dispatcher.Main.Run(_fim.Token)) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        // the app's own start work (grid fetch, clean-up of the app-data folder) ends before the next test's folder
        Thread.Sleep(500);
        // SpinUntil gives up after 15 s and its result is ignored, so clean-up goes on even if a
        // loading popup is still open.
        SpinWait.SpinUntil(() => !MopupService.Instance.PopupStack.OfType<MopupsCarregandoDados>().Any(), 15000);
        MopupService.Instance.PopAllAsync().Wait();
        // Alerts and other overlays live outside the Mopups stack, so they are cleared separately,
        // on the main thread.
        MainThread.InvokeOnMainThreadAsync(() => Window.Overlays.Clear()).Wait();
        // This comes after the main-thread calls above, which wait on the dispatcher loop that
        // this cancellation stops.
        _fim.Cancel();
        _srv.Stop();
        // Drops pooled connections so the next test, in a new AppDataDirectory, opens its own
        // database file.
        SQLiteAsyncConnection.ResetPool();
    }

    #region Apoio

    /// <summary>
    /// Runs f on the dispatcher thread and returns its result; controls are created there, so reads
    /// and Send* calls go through this.
    /// </summary>
    private static Task<T> Ui<T>(Func<T> f) => MainThread.InvokeOnMainThreadAsync(f);

    private static Task Ui(Action a) => MainThread.InvokeOnMainThreadAsync(a);

    /// <summary>
    /// Checks the condition on the main thread up to ms/50 times, waiting 50 ms after each miss,
    /// then asserts the last result. For example, 15000 gives 300 checks, while ms under 50 gives
    /// none, so the assertion fails.
    /// </summary>
    private static async Task Ate(Func<bool> condicao, int ms = 15000)
    {
        bool ok = false;
        for (int i = 0; i < ms / 50 && !(ok = await Ui(condicao)); i++) await Task.Delay(50);
        Assert.True(ok);
    }

    /// <summary>
    /// Pre-order, depth-first over LogicalChildren, with the element itself first; hidden elements
    /// and their subtrees are included.
    /// </summary>
    private static IEnumerable<Element> Todos(Element e) => e.LogicalChildren.SelectMany(Todos).Prepend(e);

    /// <summary>
    /// The current page of the navigation stack that Inicia stores; it is null before Inicia has
    /// run.
    /// </summary>
    private Page Atual => _nav.CurrentPage;

    private static T Campo<T>(Element pagina, string nome) => pagina.FindByName<T>(nome);

    private ConfigPage Ajustes => (ConfigPage)Atual;

    // The app as the Host starts it, on a settings store prepared like a previous run left it.
    private async Task<MainPage> Inicia(Action<ConfiguracaoModel> ajusta)
    {
        using (var dao = new DbConfiguracaoDAO())
        {
            await dao.SalvaValoresDefault();
            var cm = await dao.ObtemConfiguracaoAsync();
            ajusta(cm);
            await dao.SaveConfiguracaoAsync(cm);
            DbConfiguracaoDAO.Configuracao = cm;
        }

        var principal = await Ui(() =>
        {
            var app = new App();
            ((IApplication)app).CreateWindow(null);
            _nav = (NavigationPage)app.MainPage;
            return (MainPage)_nav.RootPage;
        });
        await Ate(() => Campo<Grid>(principal, "gridSenha").IsVisible && !MopupService.Instance.PopupStack.OfType<MopupsCarregandoDados>().Any());
        return principal;
    }

    // Settings opened straight (access password off), pointed at the stand-in.
    private async Task<MainPage> Abre(Action<ConfiguracaoModel> ajusta = null)
    {
        var principal = await Inicia(c =>
        {
            c.HabilitaSenhaAcesso = false;
            c.Endereco = "127.0.0.1";
            c.Porta = _srv.PortaHttp.ToString();
            c.NomeLoja = _srv.Loja.NomeLoja;
            c.PalavraChave = _srv.Loja.PalavraChave;
            ajusta?.Invoke(c);
        });
        // With the access password off, the gear goes straight to ConfigPage; the wait also lets
        // the screen's opening load finish.
        await Ui(() => Campo<ImageButton>(principal, "EngrenagemFooter").SendClicked());
        await Ate(() => Atual is ConfigPage && !MopupService.Instance.PopupStack.OfType<MopupsCarregandoDados>().Any());
        return principal;
    }

    /// <summary>
    /// Works only for Button controls; ImageButton controls are clicked directly, as in the help
    /// test.
    /// </summary>
    private async Task Clica(string nome) => await Ui(() => Campo<Button>(Atual, nome).SendClicked());

    // Saves and waits until MainPage is back, rebuilt from the new settings.
    private async Task Salva(MainPage principal, Func<bool> reconstruida)
    {
        await Clica("btnSalvar");
        // The page check and the caller's condition must hold together; () => true waits only for
        // the return to MainPage.
        await Ate(() => Atual == principal && reconstruida(), 30000);
    }

    /// <summary>
    /// Waits for a MopupsDalvitixMensagem whose label contains the fragment. It then presses OK on
    /// the topmost popup of that type and returns that popup's full text for exact assertions.
    /// </summary>
    private async Task<string> PopupDalvitix(string mensagem)
    {
        await Ate(() => MopupService.Instance.PopupStack.OfType<MopupsDalvitixMensagem>().Any(p => Campo<Label>(p, "lbMensagem").Text.Contains(mensagem)));
        return await Ui(() =>
        {
            var popup = MopupService.Instance.PopupStack.OfType<MopupsDalvitixMensagem>().Last();
            Campo<Button>(popup, "btnOk").SendClicked();
            return Campo<Label>(popup, "lbMensagem").Text;
        });
    }

    /// <summary>
    /// The OK tap happens inside the polled condition, so the same poll that finds the alert also
    /// dismisses it; Tap returns true so that it counts as a match.
    /// </summary>
    private static async Task OkNoAlerta() =>
        await Ate(() => Window.Overlays.LastOrDefault() is ContentPage alerta && alerta.Title == "Alert"
                        && Todos(alerta).OfType<Button>().First(b => b.Text == "OK") is Button ok && Tap(ok));

    private static bool Tap(Button b) { b.SendClicked(); return true; }

    /// <summary>
    /// IsVisible is compared on the label itself, not its ancestors. With visivel false, a label
    /// that is present but hidden matches, while a removed label does not.
    /// </summary>
    private static bool TemLabel(Element e, string texto, bool visivel = true) =>
        Todos(e).OfType<Label>().Any(l => l.Text == texto && l.IsVisible == visivel);

    #endregion

    [Fact]
    public async Task Rodape_pressionado_pede_a_senha_recusa_a_errada_e_abre_com_a_certa()
    {
        var principal = await Inicia(c => c.Endereco = "127.0.0.1");

        // Only Pressed is sent, with no release or click; the settings label must then appear
        // within 8 s.
        await Ui(() => Campo<ImageButton>(principal, "Footer").SendPressed());
        await Ate(() => Campo<Label>(principal, "LabelAjustes").IsVisible, 8000);
        await Ui(() => Campo<ImageButton>(principal, "EngrenagemFooter").SendClicked());
        await Ate(() => MopupService.Instance.PopupStack.LastOrDefault() is MopupsSenhaConfig);
        var senha = (MopupsSenhaConfig)MopupService.Instance.PopupStack.Last();

        await Ui(() => { Campo<Entry>(senha, "tbSenha").Text = "4321"; Campo<Button>(senha, "btnAcessar").SendClicked(); });
        // Read without polling, so the message must already be set when the click call returns.
        Assert.Equal("Senha Incorreta.", await Ui(() => Campo<Label>(senha, "lbMensagem").Text));
        Assert.Same(principal, Atual);

        await Ui(() => { Campo<Entry>(senha, "tbSenha").Text = "1234"; Campo<Button>(senha, "btnAcessar").SendClicked(); });
        await Ate(() => Atual is ConfigPage && MopupService.Instance.PopupStack.Count == 0);
        Assert.Equal("127.0.0.1", await Ui(() => Campo<Entry>(Atual, "tbEndereco").Text));
    }

    [Fact]
    public async Task Senha_de_acesso_desabilitada_abre_direto()
    {
        var principal = await Inicia(c => { c.Endereco = "127.0.0.1"; c.HabilitaSenhaAcesso = false; });
        await Ui(() => Campo<ImageButton>(principal, "EngrenagemFooter").SendClicked());

        await Ate(() => Atual is ConfigPage);
        Assert.DoesNotContain(MopupService.Instance.PopupStack, p => p is MopupsSenhaConfig);
    }

    [Fact]
    public async Task Procura_o_DALVITIX_na_rede_e_lista_as_lojas()
    {
        await Abre(c => { c.Endereco = ""; c.NomeLoja = ""; }); // sem endereço a tela procura ao abrir

        Assert.Equal("DALVITIX(s) encontrado(s)!", await PopupDalvitix("encontrado"));
        // The discovered server fills the address field after the popup is closed.
        await Ate(() => Campo<Entry>(Atual, "tbEndereco").Text == "127.0.0.1");

        await Clica("btnAtualizarLojas");
        Assert.Equal("Existem 1 Lojas(s) cadastradas neste servidor.", await PopupDalvitix("Existem"));
        await Ate(() => (string)Campo<Picker>(Atual, "pkLoja").SelectedItem == "Loja Centro");
    }

    [Fact]
    public async Task Lista_de_lojas_de_servidor_mudo_e_popup_de_salvar_nao_travam_a_tela()
    {
        var principal = await Abre();
        var mudo = new TcpListener(IPAddress.Loopback, 0); // aceita a conexão e não responde
        mudo.Start();
        // Points the store list at a listener that accepts the connection but never answers.
        await Ui(() => Campo<Entry>(Atual, "tbPorta").Text = ((IPEndPoint)mudo.LocalEndpoint).Port.ToString());
        var sw = System.Diagnostics.Stopwatch.StartNew();
        await Clica("btnAtualizarLojas");
        // Clicking must return within 2 s, so the store request cannot hold the main thread while
        // the silent server is waited on.
        Assert.True(sw.ElapsedMilliseconds < 2000);
        mudo.Stop();
        await PopupDalvitix("Nenhuma loja encontrada");

        await Ui(() => Campo<Entry>(Atual, "tbPorta").Text = _srv.PortaHttp.ToString());
        await Clica("btnSalvar");
        await Ate(() => Window.Overlays.OfType<PopUpDalvitix>().Any());
        // After 300 ms the popup must still be open, and the main-thread check must finish within
        // 1 s.
        await Task.Delay(300);
        sw.Restart();
        Assert.True(await Ui(() => Window.Overlays.OfType<PopUpDalvitix>().Any())); // fecha sozinho após 2 s
        Assert.True(sw.ElapsedMilliseconds < 1000);
        await Ate(() => Atual == principal, 30000);
    }

    [Fact]
    public async Task Salva_registra_o_totem_recebe_o_TCP_e_volta_com_os_novos_textos()
    {
        var principal = await Abre(c => { c.Endereco = ""; c.Porta = ""; c.NomeLoja = ""; c.PalavraChave = ""; });
        await PopupDalvitix("encontrado"); // a procura automática ao abrir (sem endereço)
        await Ui(() =>
        {
            Campo<Entry>(Atual, "tbEndereco").Text = "127.0.0.1";
            Campo<Entry>(Atual, "tbPorta").Text = _srv.PortaHttp.ToString();
        });
        await Clica("btnAtualizarLojas");
        await PopupDalvitix("Existem");
        await Ui(() =>
        {
            Campo<Entry>(Atual, "tbPalavraChave").Text = "dalvitix";
            Campo<Entry>(Atual, "tbCodigoAssociado").Text = "0";
            Campo<Entry>(Atual, "tbTextoAtendimentoNormal").Text = "Caixa Comum";
        });

        // The rebuilt MainPage shows the new normal-service text once the save is done.
        await Salva(principal, () => TemLabel(principal, "Caixa Comum"));

        var cm = VariaveisShared.ConfiguracaoModel;
        // Looks up the totem that the server registered under the app's Guid.
        var totem = _srv.Totem(cm.Guid);
        Assert.Equal(("Loja Centro", "dalvitix"), (cm.NomeLoja, cm.PalavraChave));
        Assert.Equal("Loja Centro", totem.NomeLoja);
        Assert.Contains("Caixa Comum", totem.DescricaoSenha);
        // The TCP port and key come from the server's registration reply; the next line checks
        // that they were also stored.
        Assert.Equal((_srv.PortaTcp, "T0L3"), (cm.PortaTCP, cm.ChaveCriptogradia));
        Assert.Equal(_srv.PortaTcp, (await new DbConfiguracaoDAO().ObtemConfiguracaoAsync()).PortaTCP);
        // The app then opens its TCP connection to the server.
        await Ate(() => _srv.TotensConectados > 0);
    }

    [Fact]
    public async Task Registro_recusado_mantem_a_porta_TCP_e_a_chave()
    {
        // A store name the server does not have causes the registration to be refused; the TCP
        // port and key set beforehand must survive the save.
        var principal = await Abre(c => { c.NomeLoja = "Loja Errada"; c.PortaTCP = _srv.PortaTcp; c.ChaveCriptogradia = "T0L3"; });

        await Salva(principal, () => true);

        var salva = await new DbConfiguracaoDAO().ObtemConfiguracaoAsync();
        Assert.Equal((_srv.PortaTcp, "T0L3"), (salva.PortaTCP, salva.ChaveCriptogradia));
    }

    [Fact]
    public async Task Conexao_ESCPOS_trocada_imprime_a_proxima_senha_na_nova()
    {
        var (rede, serial) = (new DispositivoImpressora(), new DispositivoImpressora());
        rede.Start();
        var pty = serial.StartPty();
        VariaveisShared.PrinterVerificada = false; // a impressora de um teste anterior
        var principal = await Abre(c => (c.ImpressaoHabilitada, c.TipoImpressora, c.TipoConexaoESCPOS, c.IPRedeESCPOS, c.PortaRedeESCPOS)
                                         = (true, EnumTipoImpressora.ESC_POS, EnumTipoConexaoESCPOS.Rede, "127.0.0.1", rede.Porta));
        var antiga = VariaveisShared.Printer;
        await Ui(() => { Campo<Picker>(Atual, "pkTipoConexaoESCPOS").SelectedItem = "Serial"; Campo<Entry>(Atual, "tbNomePortaCOMESCPOS").Text = pty; });

        // Waits until the save has replaced the shared printer object with a different instance.
        await Salva(principal, () => VariaveisShared.Printer is { } nova && nova != antiga);
        await Ui(() => Todos(principal).OfType<ImageButton>().First(b => b.Source?.ToString() == "normal.png").SendClicked());

        // The issued ticket number must appear in the text received on the pseudo-terminal, so it
        // was printed on the new serial connection.
        await Ate(() => _srv.SenhasEmitidas.Count == 1 && serial.Texto.Contains(_srv.SenhasEmitidas[0].Senha));
        rede.Stop();
        serial.Stop();
    }

    [Fact]
    public async Task Tipo_de_impressora_da_lista_do_sistema_e_opcoes_de_impressao()
    {
        var principal = await Abre();
        var tipos = await Ui(() => Campo<Picker>(Atual, "pkTipoImpressora").Items.ToList());
        Assert.Contains("Imin Printer", tipos);
        Assert.DoesNotContain("PDV Prix Single", tipos); // only Windows

        await Ui(() =>
        {
            Campo<Switch>(Atual, "swImpressaoHabilitada").IsToggled = true;
            Campo<Picker>(Atual, "pkTipoImpressora").SelectedItem = "ESC POS Serial/Rede";
            Campo<Picker>(Atual, "pkTipoConexaoESCPOS").SelectedItem = "Rede";
            Campo<Entry>(Atual, "tbIPRedeESCPOS").Text = "127.0.0.1";
            Campo<Switch>(Atual, "swCabecalho1Habilitado").IsToggled = true;
            Campo<Entry>(Atual, "tbCabecalho1Texto").Text = "LOJA CENTRO";
            Campo<Picker>(Atual, "pkTamanhoFonteSenha").SelectedItem = "Grande";
        });
        await Salva(principal, () => true);

        var cm = VariaveisShared.ConfiguracaoModel;
        Assert.Equal((true, EnumTipoImpressora.ESC_POS, EnumTipoConexaoESCPOS.Rede), (cm.ImpressaoHabilitada, cm.TipoImpressora, cm.TipoConexaoESCPOS));
        Assert.Equal((true, "LOJA CENTRO", EnumTamanhoFontes.Grande), (cm.Cabecalho1Habilitado, cm.Cabecalho1Texto, cm.TamanhoFonteSenha));
        await Ate(() => VariaveisShared.OldTipoImpressao == EnumTipoImpressora.ESC_POS); // VerificarImpressor
    }

    [Fact]
    public async Task Botoes_preferenciais_desligados_somem_da_tela()
    {
        var principal = await Abre();
        Assert.True(await Ui(() => TemLabel(principal, "Preferencial+")));
        await Ui(() =>
        {
            Campo<Switch>(Atual, "swBtnPreferencialHabilitado").IsToggled = false;
            Campo<Switch>(Atual, "swBtnPreferencialMaisHabilitado").IsToggled = false;
        });

        // Both labels must still be in the tree but hidden; TemLabel with false does not match a
        // label that has been removed.
        await Salva(principal, () => TemLabel(principal, "Preferencial+", false) && TemLabel(principal, "Preferencial", false));
        Assert.True(await Ui(() => TemLabel(principal, "Normal")));
    }

    [Fact]
    public async Task Tamanho_temporizacao_e_modo_do_QrCode()
    {
        var principal = await Abre();
        Assert.Equal(new[] { "Tela Unica", "PopUps_MopUps" }, await Ui(() => Campo<Picker>(Atual, "pkOpcaoPopup").Items.ToList()));
        await Ui(() =>
        {
            Campo<Picker>(Atual, "pkTamanhoQrCode").SelectedItem = "QrCodeGrande";
            Campo<Picker>(Atual, "pkTipoTemporizacaoQrCode").SelectedItem = "Tempo";
            // The text "12" must be saved as the number 12 in TempoQrCode.
            Campo<Entry>(Atual, "tbTempoQrCode").Text = "12";
            Campo<Picker>(Atual, "pkOpcaoPopup").SelectedItem = "PopUps_MopUps";
        });

        await Salva(principal, () => true);

        var salva = await new DbConfiguracaoDAO().ObtemConfiguracaoAsync();
        Assert.Equal((EnumTamanhosQrCode.QrCodeGrande, EnumTipoTemporizacaoQRCode.Tempo, 12, EnumModoQrCode.PopUp_Mopups),
                     (salva.TamanhoQrCode, salva.TipoTemporizacaoQrCode, salva.TempoQrCode, salva.OpcaoPopup));
    }

    [Fact]
    public async Task Plano_de_fundo_escolhido_pinta_a_tela_principal()
    {
        var principal = await Abre();
        await Clica("btnPlanoDeFundo");
        await Ate(() => Atual is UploadImagePage);
        // Set after the page has opened and before the select click, so the picker returns this
        // image.
        FilePicker.HostPath = Path.Combine(AppContext.BaseDirectory, "midias", "padaria.png");

        await Ui(() => Campo<Button>(Atual, "SelecionaButton").SendClicked());
        await OkNoAlerta();
        // Built from Red's components so that both sides are compared through ToHex.
        var vermelho = Color.FromRgba(Colors.Red.Red, Colors.Red.Green, Colors.Red.Blue, Colors.Red.Alpha);
        // Taps every tap recognizer of the first frame whose colour matches, inside the condition;
        // All returns true even when there are none, so then nothing is tapped.
        await Ate(() => Todos(Atual).OfType<Frame>().FirstOrDefault(f => f.BackgroundColor.ToHex() == vermelho.ToHex()) is Frame f
                        && f.GestureRecognizers.OfType<TapGestureRecognizer>().All(t => { t.SendTapped(f); return true; }));
        Assert.True(await Ui(() => Todos(Atual).OfType<Frame>().GroupBy(f => (Grid.GetRow(f), Grid.GetColumn(f))).All(c => c.Count() == 1))); // cores padrão abaixo das da imagem
        await OkNoAlerta();
        await Ate(() => Atual.BackgroundColor?.ToHex() == vermelho.ToHex());
        await Clica("buttonPaleta");
        await OkNoAlerta();
        await Ate(() => Atual is ConfigPage);

        await Clica("btnVoltar");
        // Going back must leave MainPage's main grid painted with the chosen colour.
        await Ate(() => Atual == principal && Campo<Grid>(principal, "gridPrincipal").BackgroundColor?.ToHex() == vermelho.ToHex());
    }

    [Fact]
    public async Task Cada_pagina_de_ajuda_abre_e_volta()
    {
        await Abre();
        await Clica("btnHelp");
        await Ate(() => Atual is HelpTelaWindows);
        var menu = Atual;

        foreach (var (botao, tipo) in new[] { ("btn_HelpConexao", typeof(HelpConexao)), ("btn_HelpAcesso", typeof(HelpAcesso)),
                 ("btn_HelpImpressora", typeof(HelpImpressora)), ("btn_HelpCustomizacao", typeof(HelpCustomizacao)), ("btn_HelpOpcoes", typeof(HelpOpcoes)) })
        {
            await Clica(botao);
            await Ate(() => Atual.GetType() == tipo);
            // Each help page's own voltarConfig returns to the help menu; the menu's voltarConfig
            // then returns to ConfigPage.
            await Ui(() => Campo<ImageButton>(Atual, "voltarConfig").SendClicked());
            await Ate(() => Atual == menu);
        }

        await Ui(() => Campo<ImageButton>(menu, "voltarConfig").SendClicked());
        await Ate(() => Atual is ConfigPage);
    }

    [Fact]
    public async Task Mostra_o_log_e_o_log_de_ping()
    {
        await Abre();
        // Reads the private static folder path by reflection so that the folder can be recreated
        // in this test's setup.
        var pasta = (string)typeof(LoggerHelper).GetField("caminhoDiretorio", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Directory.CreateDirectory(pasta); // the log folder was fixed by the first test that logged
        LoggerHelper.GeraLog("marca-do-log");
        LoggerHelper.GeraLogPing("marca-do-ping");

        foreach (var (botao, marca) in new[] { ("btnLog", "marca-do-log"), ("btnLogPing", "marca-do-ping") })
            await Ate(() => Tap(Campo<Button>(Atual, botao)) && Campo<Label>(Atual, "lbLog").Text?.Contains(marca) == true);
    }
}
