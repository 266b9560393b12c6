/*
 * Runs the whole totem through Dispositivo against an in-process server on free loopback ports.
 * The TotemEmExecucao fixture is shared by every test in the App collection. It starts the server
 * and a dispatcher loop, and starts the totem once on an empty folder so defaults are written. It
 * then edits the stored configuration to point at the server and starts the totem again. Tests
 * read the rendered screen text, tap targets by name, and inspect the server's issued tickets,
 * output and received logs. Tests that change the shared configuration restore it in finally so
 * later tests keep the server settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalvitixServer;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using Xunit;

namespace QrCodeGenerator.Tests;

// The totem started by the device stand-in (stubs/Host) in a temporary app-data folder, against the server
// stand-in on free loopback ports: first a first run (defaults written), then a restart pointed at the server.
public class TotemEmExecucao : IDisposable
{
    public readonly ServidorDalvitix Servidor = new(Path.Combine(AppContext.BaseDirectory, "dados", "loja-unica.json"));
    public readonly string Pasta = Directory.CreateTempSubdirectory("totem-").FullName;
    public readonly ConfiguracaoModel PrimeiraExecucao;
    public string SaidaServidor = "";
    readonly CancellationTokenSource _fim = new();

    public TotemEmExecucao()
    {
        // The server may write lines from its own threads, so appends to SaidaServidor are locked.
        Servidor.Saida = l => { lock (this) SaidaServidor += l + "\n"; };
        Servidor.Start(0, 0, 0);
        new Thread(() => Dispatcher.Main.Run(_fim.Token)) { IsBackground = true }.Start();
        Window.Overlays.Clear(); // popups other test classes left open
        Dispositivo.Inicia(1280, 800, Pasta);
        // The normal button on screen marks that the first start has finished.
        Espera(() => Tela().Contains("normal.png"));
        // Keeps the first-run object; the restart replaces VariaveisShared.ConfiguracaoModel,
        // which the second wait detects by reference.
        PrimeiraExecucao = VariaveisShared.ConfiguracaoModel;

        var config = new DbConfiguracaoDAO().ObtemConfiguracaoAsync().Result;
        config.Endereco = "127.0.0.1";
        config.Porta = Servidor.PortaHttp.ToString();
        config.PortaTCP = Servidor.PortaTcp;
        config.ChaveCriptogradia = "T0L3";
        config.NomeLoja = "Loja Centro";
        config.PalavraChave = "dalvitix";
        config.HabilitaPing = true;
        config.TempoPing = 1;
        config.TipoTemporizacaoQrCode = EnumTipoTemporizacaoQRCode.Tempo;
        // Small ping and QR timer values keep the ping and auto-close tests short.
        config.TempoQrCode = 2;
        // Saved to SQLite before the second start, which reads the configuration from there.
        new DbConfiguracaoDAO().SaveConfiguracaoAsync(config).Wait();
        Dispositivo.Inicia(1280, 800, Pasta);
        // Waits for both a new configuration object and the buttons, so no test sees the first-run
        // state.
        Espera(() => VariaveisShared.ConfiguracaoModel != PrimeiraExecucao && Tela().Contains("normal.png"));
    }

    public static string Tela() => Dispositivo.Executa("screen");

    public static void Espera(Func<bool> condicao, int ms = 20000)
    {
        var sw = Stopwatch.StartNew();
        while (!condicao())
        {
            // After the limit, 20 s by default, fails with the current screen text.
            Assert.True(sw.ElapsedMilliseconds < ms, "timed out; screen:\n" + Tela());
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Joins either the ping log or the general log into one string, blocking on the async read.
    /// </summary>
    public static string Log(bool ping = false) => string.Join("\n", (ping ? LoggerHelper.ObtemListaLogPing() : LoggerHelper.ObtemListaLog()).Result.Select(l => ping ? l.LogPing : l.Log));

    public void Dispose()
    {
        _fim.Cancel();
        Servidor.Stop();
    }
}

[CollectionDefinition("App")]
public class ColecaoApp : ICollectionFixture<TotemEmExecucao> { }

[Collection("App")]
public class TotemTests(TotemEmExecucao totem)
{
    static ConfiguracaoModel Config => VariaveisShared.ConfiguracaoModel;
    static string Tela() => TotemEmExecucao.Tela();
    static void Espera(Func<bool> condicao, int ms = 20000) => TotemEmExecucao.Espera(condicao, ms);
    /// <summary>
    /// The tap command replies with an empty string on success; any text fails the assertion.
    /// </summary>
    static void Toca(string alvo) => Assert.Equal("", Dispositivo.Executa("tap " + alvo));
    /// <summary>
    /// Buttons count as ready when the third button is shown and nothing on screen is marked
    /// disabled.
    /// </summary>
    static void EsperaBotoes() => Espera(() => Tela().Contains("preferencialmais.png") && !Tela().Contains("(disabled)"));

    [Fact]
    public void Inicio_le_o_SQLite_com_padroes_na_primeira_vez_busca_configuracao_e_grade_e_mostra_os_botoes()
    {
        Assert.Equal(("1234", "Normal", "Preferencial+", ""), (totem.PrimeiraExecucao.SenhaConfig,
            totem.PrimeiraExecucao.TextoAtendimentoNormal, totem.PrimeiraExecucao.TextoAtendimentoPreferencialMais, totem.PrimeiraExecucao.Endereco));
        Assert.Equal("Loja Centro", Config.NomeLoja);
        // The server output names each call it received, which proves the configuration and grid
        // requests were made.
        Assert.Contains("ObtemConfiguracaoMITV2", totem.SaidaServidor);
        Assert.Contains("ObtemDadosGradeTotemV1", totem.SaidaServidor);
        Assert.True(VariaveisShared.GradesObtidas);
        var tela = Tela();
        foreach (var s in new[] { "FILA DE ATENDIMENTO", "normal.png", "preferencial.png", "preferencialmais.png" })
            Assert.Contains(s, tela);
    }

    [Theory]
    [InlineData("normal.png", EnumTipoAtendimento.Normal, "N")]
    [InlineData("preferencial.png", EnumTipoAtendimento.Preferencial, "P")]
    [InlineData("preferencialmais.png", EnumTipoAtendimento.Preferencial_Mais, "PM")]
    public void Uma_senha_por_tipo_mostrada_como_QR_com_contagem_e_depois_os_botoes(string botao, EnumTipoAtendimento tipo, string prefixo)
    {
        EsperaBotoes();
        int antes = totem.Servidor.SenhasEmitidas.Count;
        Toca(botao);
        // The QR screen together with its auto-close countdown.
        Espera(() => Tela() is var t && t.Contains("#QrCodeImage") && t.Contains("Fechamento automático em"));
        var senha = totem.Servidor.SenhasEmitidas.Skip(antes).Single();
        // The prefix is the ticket with trailing digits removed, for example PM012 gives PM; the
        // type number must match the button's type.
        Assert.Equal(((int)tipo, prefixo), (senha.TipoAtendimento, senha.Senha.TrimEnd("0123456789".ToCharArray())));
        Espera(() => TotemEmExecucao.Log().Contains("Senha: " + senha.Senha));
        EsperaBotoes();
    }

    [Fact]
    public void Com_a_impressao_desligada_a_senha_sai_mesmo_com_a_impressora_desconectada()
    {
        EsperaBotoes();
        (Config.TipoImpressora, VariaveisShared.PrinterVerificada) = (EnumTipoImpressora.ESC_POS, false);
        try
        {
            MetodosShared.VerificarImpressor(); // a impressora de rede sem ninguém na porta
            Espera(() => VariaveisShared.Printer != null);
            Toca("normal.png");
            // Either result screen is accepted; what matters is that no not-connected warning
            // appears.
            Espera(() => Tela() is var t && (t.Contains("#QrCodeImage") || t.Contains("MopupsDalvitixMensagem")));
            Assert.DoesNotContain("não está conectada", Tela());
        }
        finally { (Config.TipoImpressora, VariaveisShared.PrinterVerificada) = (EnumTipoImpressora.None, false); MetodosShared.VerificarImpressor(); }
        EsperaBotoes();
    }

    [Fact]
    public void O_cliente_escolhe_imprimir_ou_nao_em_tela_cheia_e_em_popup()
    {
        EsperaBotoes();
        (Config.ImpressaoHabilitada, Config.ImprimirQrCodeClienteHabilitado) = (true, true);
        try
        {
            Toca("normal.png");
            // With client printing enabled, the totem first asks whether to print.
            Espera(() => Tela().Contains("#btnNao"));
            Assert.Contains("Deseja Imprimir a senha?", Tela());
            int antes = totem.Servidor.SenhasEmitidas.Count;
            Toca("btnNao");
            Espera(() => Tela().Contains("#QrCodeImage"));
            Assert.False(VariaveisShared.ImprimirSenhaCliente);
            // Declining to print still issues exactly one ticket.
            Assert.Equal(antes + 1, totem.Servidor.SenhasEmitidas.Count);
            EsperaBotoes();

            // The same choice in popup mode: answering yes sets ImprimirSenhaCliente, and the QR
            // popup then closes by itself.
            Config.OpcaoPopup = EnumModoQrCode.PopUp_Mopups;
            Toca("normal.png");
            Espera(() => Tela().Contains("MopupsImprimirQrCode"));
            Toca("btnSim");
            Espera(() => Tela().Contains("MopupsQRCodeTotem"));
            Assert.True(VariaveisShared.ImprimirSenhaCliente);
            Espera(() => !Tela().Contains("MopupsQRCodeTotem"));
        }
        finally { (Config.ImpressaoHabilitada, Config.ImprimirQrCodeClienteHabilitado, Config.OpcaoPopup) = (false, false, EnumModoQrCode.Tela_Unica); }
        EsperaBotoes();
    }

    [Fact]
    public void Falha_mostrada_quando_o_servidor_responde_sucesso_false_ou_esta_fora()
    {
        EsperaBotoes();
        var porta = Config.Porta;
        try
        {
            // A wrong keyword makes the server answer with failure, shown in the full-screen
            // failure grid.
            Config.PalavraChave = "errada";
            Toca("normal.png");
            Espera(() => Tela().Contains("#gridFalha"));
            Assert.Contains("Servidor de DALVITIX 7 inalcançável.", Tela());
            Toca("btnFalha");
            Assert.DoesNotContain("#gridFalha", Tela());

            Config.PalavraChave = "dalvitix";
            // Port 1 makes the request fail; in popup mode the failure shows as a message popup.
            Config.Porta = "1";
            Config.OpcaoPopup = EnumModoQrCode.PopUp_Mopups;
            Toca("normal.png");
            Espera(() => Tela().Contains("MopupsDalvitixMensagem"));
            Assert.Contains("Não foi possivel obter a senha!", Tela());
            Toca("btnOk");
            Espera(() => !Tela().Contains("MopupsDalvitixMensagem"));
        }
        finally { (Config.PalavraChave, Config.Porta, Config.OpcaoPopup) = ("dalvitix", porta, EnumModoQrCode.Tela_Unica); }
    }

    [Fact]
    public async Task Os_logs_sao_enviados_ao_servidor()
    {
        LoggerHelper.GeraLog("linha para o servidor");
        await LoggerHelper.EnviaLogDalvitix7();
        Assert.Contains(totem.Servidor.LogsRecebidos, l => l.EndsWith("linha para o servidor"));

        (totem.Servidor.Loja.NomeLoja, Config.NomeLoja) = ("Silva & Filhos", "Silva & Filhos");
        try
        {
            // The #, & and % characters check that the log text arrives intact.
            LoggerHelper.GeraLog("senha #2 & 100%");
            await LoggerHelper.EnviaLogDalvitix7();
            Assert.Contains(totem.Servidor.LogsRecebidos, l => l.EndsWith("senha #2 & 100%"));
        }
        finally { (totem.Servidor.Loja.NomeLoja, Config.NomeLoja) = ("Loja Centro", "Loja Centro"); }
    }

    [Fact]
    public void O_ping_ao_servidor_fica_no_log_de_ping() =>
        Espera(() => TotemEmExecucao.Log(true).Contains("Resposta de 127.0.0.1: bytes="));

    [Fact]
    public void O_servidor_recebe_keep_alives_e_seu_LogClear_apaga_os_logs_do_totem()
    {
        // Keep-alives show the TCP link is up before LogClear is sent.
        Espera(() => totem.Servidor.KeepAlives.Count > 0);
        LoggerHelper.GeraLog("marcador");
        Espera(() => TotemEmExecucao.Log().Contains("marcador") && TotemEmExecucao.Log(true) != "");
        // Takes the first ping line present now; it must disappear after the clear, even though
        // new ping lines keep arriving.
        var linhaPing = TotemEmExecucao.Log(true).Split('\n')[0];
        Assert.Equal(1, totem.Servidor.EnviaLogClear());
        Espera(() => !TotemEmExecucao.Log().Contains("marcador") && !TotemEmExecucao.Log(true).Contains(linhaPing));
    }
}
