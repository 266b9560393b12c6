/*
 * Exercises each printing route end to end. A DispositivoImpressora listens on a free port or a
 * pseudo-terminal, and environment variables list it as a USB or paired Bluetooth device. The
 * configuration is saved to SQLite, and PrinterSelector builds the printer for the type. The
 * printed ticket is decoded back to text lines, and their order is checked. Further tests cover
 * printers that cannot be reached and the on-screen warnings for Bluetooth failures. Dispose
 * clears the shared printer, the check flag and the device variables so the next test selects
 * afresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using Mopups.Services;
using PrinterDevice;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using QrCodeGenerator.MopupsTotem;
using QrCodeGenerator.Printer;
using Xunit;

namespace QrCodeGenerator.Tests;

// Each printing path: PrinterSelector picks the printer class, the printer prints a ticket, the printer
// stand-in (stubs/PrinterDevice) decodes what it received.
[Collection("AppDataDirectory")]
public class PrinterTests : IDisposable
{
    public PrinterTests() => FileSystem.AppDataDirectory = Directory.CreateTempSubdirectory("totem-impressao-").FullName;

    public void Dispose()
    {
        VariaveisShared.Printer?.Dispose();
        VariaveisShared.Printer = null;
        // Reset together with Printer, so the next test starts with no printer and no finished
        // check.
        VariaveisShared.PrinterVerificada = false;
        foreach (var v in new[] { "TOTEM_USB_PRINTERS", "TOTEM_BT_PAIRED" }) Environment.SetEnvironmentVariable(v, null);
        SQLite.SQLiteAsyncConnection.ResetPool();
    }

    /// <summary>
    /// The ticket URL; its QR line is the last expected element of each print.
    /// </summary>
    const string Url = "http://127.0.0.1:5000/qr?senha=P042";

    static void Ajuste(string nome, string valor) => Environment.SetEnvironmentVariable(nome, valor);

    /// <summary>
    /// Builds a configuration with both headers, date and time, the service-type text and the QR
    /// enabled. It lets the test adjust it, then installs it both in memory and in the database, so
    /// code reading either source sees the same values.
    /// </summary>
    static async Task<ConfiguracaoModel> Configura(Action<ConfiguracaoModel> ajusta)
    {
        var cm = new ConfiguracaoModel
        {
            ImpressaoHabilitada = true, Cabecalho1Habilitado = true, Cabecalho1Texto = "LOJA CENTRO",
            Cabecalho2Habilitado = true, Cabecalho2Texto = "Bem-vindo", DataHoraHabilitado = true,
            ExibeTipoAtendimentoHabilitado = true, TextoAtendimentoPreferencial = "Preferencial", QrCodeHabilitado = true,
            IPRedeESCPOS = "127.0.0.1",
        };
        ajusta(cm);
        VariaveisShared.ConfiguracaoModel = cm;
        VariaveisShared.TipoAtendimento = EnumTipoAtendimento.Preferencial;
        await new DbConfiguracaoDAO().SaveConfiguracaoAsync(cm);
        return cm;
    }

    /// <summary>
    /// Polls for about 5 s for the ending text and returns whatever arrived even if it never came,
    /// so failed assertions can show the output.
    /// </summary>
    static async Task<string> Espera(DispositivoImpressora d, string fim)
    {
        for (int i = 0; i < 100 && !d.Texto.Contains(fim); i++) await Task.Delay(50);
        return d.Texto;
    }

    [Theory]
    [InlineData(EnumTipoImpressora.ESC_POS, "rede")]
    [InlineData(EnumTipoImpressora.ESC_POS, "serial")]
    [InlineData(EnumTipoImpressora.ESC_POS_USB, "usb")]
    [InlineData(EnumTipoImpressora.ESC_POS_Bluetooth, "bt")]
    [InlineData(EnumTipoImpressora.HoneywellRP4B, "bt")]
    [InlineData(EnumTipoImpressora.PDV_Prix_Single, "fila")]
    [InlineData(EnumTipoImpressora.ElginI9, "e1")]
    public async Task ImprimeSenhaNaImpressora(EnumTipoImpressora tipo, string caminho)
    {
        var d = new DispositivoImpressora();
        // The e1 route listens on PortaE1, the port placed in the process environment at module
        // load; every other route takes a free port.
        d.Start(caminho == "e1" ? Ambiente.PortaE1 : 0); // o stand-in nativo (Elgin E1) imprime na porta do ambiente
        // Serial and USB routes get a pseudo-terminal path from the device, while the others use
        // only the TCP port.
        string pty = caminho is "serial" or "usb" ? d.StartPty() : null;
        // The USB list and every Bluetooth entry except Outra point at this device's port.
        Ajuste("TOTEM_USB_PRINTERS", $"TP80BE={d.Porta}");
        Ajuste("TOTEM_BT_PAIRED", $"Outra=1;Caixa HoneyWell RP4B={d.Porta};Balcao={d.Porta}");
        // A 16x8 all-black PNG, which the ESC_POS and ESC_POS_USB routes print as [IMAGE 16x8].
        var logo = Path.Combine(Path.GetTempPath(), "totem-logo.png");
        using (var bmp = new SkiaSharp.SKBitmap(16, 8))
        {
            bmp.Erase(SkiaSharp.SKColors.Black);
            File.WriteAllBytes(logo, bmp.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray());
        }
        await Configura(c =>
        {
            c.TipoImpressora = tipo;
            c.ImprimirLogotipo = true;
            c.CaminhoImagemLogotipo = logo;
            c.PortaRedeESCPOS = d.Porta;
            c.TipoConexaoESCPOS = caminho == "serial" ? EnumTipoConexaoESCPOS.Serial : EnumTipoConexaoESCPOS.Rede;
            c.NomePortaCOMESCPOS = pty;
            c.NomeImpressoraEscPos = pty;
            // Only ESC_POS_Bluetooth is given the Balcao name; the other types get an empty name.
            c.NomeImpressoraBluetooth = tipo == EnumTipoImpressora.ESC_POS_Bluetooth ? "Balcao" : "";
        });

        using var printer = await PrinterSelector.GetPrinter(tipo, habilitaImpressao: true);
        // VerifyPrinterBluetooth must be true for exactly the two Bluetooth types.
        Assert.Equal(tipo is EnumTipoImpressora.ESC_POS_Bluetooth or EnumTipoImpressora.HoneywellRP4B, PrinterSelector.VerifyPrinterBluetooth(tipo));
        Assert.True(await printer.Connect());
        // Discards the bytes sent while connecting, so only the ticket is decoded.
        d.Limpa();
        Assert.True(await printer.PrintSenhaAlnolorBrasil("P042", Url, "11/12/2026 10:30"));

        // Waits for the QR line, then keeps only the non-blank lines.
        var linhas = (await Espera(d, "[QR] " + Url)).Split('\n').Where(l => l.Trim().Length > 0).ToList();
        int Pos(string t) => linhas.FindIndex(l => l.Contains(t));
        var esperado = new List<string> { "LOJA CENTRO", "Bem-vindo", "11/12/2026 10:30", "P042", "Preferencial", "[QR] " + Url };
        if (tipo == EnumTipoImpressora.HoneywellRP4B) esperado.Remove("11/12/2026 10:30"); // a etiqueta não traz a data
        if (tipo is EnumTipoImpressora.ESC_POS or EnumTipoImpressora.ESC_POS_USB) esperado.Insert(0, "[IMAGE 16x8]"); // logotipo
        Assert.All(esperado, t => Assert.True(Pos(t) >= 0, $"'{t}' não impresso em:\n{d.Texto}"));
        // Sorting by the first matching line must keep the expected order. For example, if the
        // ticket number came above the date, OrderBy would swap them and the lists would differ.
        Assert.Equal(esperado, esperado.OrderBy(Pos).ToList());
        if (printer is HoneywellRP4B honeywell) // o status lido da impressora (pronta)
        {
            // Ready reflects the status read back from the printer, so it is polled for up to
            // about 3 s.
            for (int i = 0; i < 60 && !honeywell.Ready; i++) await Task.Delay(50);
            Assert.True(honeywell.Ready);
        }
        if (tipo is EnumTipoImpressora.ESC_POS or EnumTipoImpressora.ESC_POS_USB) // fechar não escreve na impressora
        {
            d.Limpa();
            printer.Dispose();
            await Task.Delay(500);
            // Disposing these printers must send no bytes at all to the device.
            Assert.Empty(d.Bytes);
        }
        d.Stop();
    }

    [Fact]
    public async Task ImpressoraNaoConectadaOuNaoEncontrada()
    {
        var d = new DispositivoImpressora();
        // Started and stopped only to obtain a port number with nothing listening on it.
        d.Start();
        int fechada = d.Porta;
        d.Stop();
        Ajuste("TOTEM_USB_PRINTERS", $"TP80BE={fechada}");
        await Configura(c => c.PortaRedeESCPOS = fechada);

        foreach (var tipo in new[] { EnumTipoImpressora.ESC_POS, EnumTipoImpressora.PDV_Prix_Single })
        {
            var printer = await PrinterSelector.GetPrinter(tipo, habilitaImpressao: true);
            Assert.False(await printer.Connect());
            // After a failed Connect, VerifyConnection must also report false.
            Assert.False(await printer.VerifyConnection()); // the check before each ticket
        }
        // No printer object is returned for this type.
        Assert.Null(await PrinterSelector.GetPrinter(EnumTipoImpressora.FujitsuFTP62HWSL001, habilitaImpressao: true));

        await Configura(c => (c.TipoConexaoESCPOS, c.NomePortaCOMESCPOS) = (EnumTipoConexaoESCPOS.Serial, "/dev/ttyS-ausente")); // porta serial que não existe
        var serial = await PrinterSelector.GetPrinter(EnumTipoImpressora.ESC_POS, habilitaImpressao: true);
        Assert.False(await serial.Connect());
        // The serial port cannot open, so printing must throw rather than report success.
        await Assert.ThrowsAnyAsync<Exception>(() => serial.PrintSenhaAlnolorBrasil("P042", Url, "")); // a porta não abre: a impressão falha em vez de passar por feita
    }

    // J8: MetodosShared.VerificarImpressor warns with a popup when the Bluetooth printer is not connected / not found
    // / there is no Bluetooth.
    [Fact]
    public async Task AvisoNaTelaQuandoImpressoraBluetoothFalha()
    {
        using var fim = new CancellationTokenSource();
        new Thread(() => Dispatcher.Main.Run(fim.Token)) { IsBackground = true }.Start();
        Application.Current ??= new Application();
        // TryAdd leaves any Primary entry another test already added untouched.
        Application.Current.Resources.TryAdd("Primary", Microsoft.Maui.Graphics.Color.FromArgb("#005190")); // App.xaml
        var d = new DispositivoImpressora();
        // Same trick as above: the Bluetooth entry points at a port with nothing listening.
        d.Start();
        d.Stop();
        Ajuste("TOTEM_BT_PAIRED", $"Balcao={d.Porta}");
        var cm = await Configura(c => { c.TipoImpressora = EnumTipoImpressora.ESC_POS_Bluetooth; c.NomeImpressoraBluetooth = "Balcao"; });
        // The same object is changed below, so each change also reaches this static copy without
        // another assignment.
        DbConfiguracaoDAO.Configuracao = cm;

        async Task<string> Aviso()
        {
            await MopupService.Instance.PopAllAsync();
            // Each warning starts from an empty popup stack and a cleared PrinterVerificada flag.
            VariaveisShared.PrinterVerificada = false;
            MetodosShared.VerificarImpressor();
            // Waits up to about 5 s for a popup, then Single requires exactly one message popup.
            for (int i = 0; i < 100 && MopupService.Instance.PopupStack.Count == 0; i++) await Task.Delay(50);
            return MopupService.Instance.PopupStack.OfType<MopupsDalvitixMensagem>().Single().FindByName<Label>("lbMensagem").Text;
        }

        // The named device is paired but its port is closed, which gives the not-connected
        // message.
        Assert.Equal("A impressora Balcao não está conectada!", await Aviso());
        cm.NomeImpressoraBluetooth = "Sem par";
        // A name missing from the paired list gives the configure-a-device message.
        Assert.Equal("Sem par, favor configurar um dispositivo na tela de configuração!", await Aviso());
        Ajuste("TOTEM_BT_PAIRED", null); // sem rádio Bluetooth: PrinterSelector avisa
        cm.TipoImpressora = EnumTipoImpressora.HoneywellRP4B;
        // The type change is also written to the database, not only to the shared object.
        await new DbConfiguracaoDAO().SaveConfiguracaoAsync(cm);
        Assert.Equal("Honeywell RP4B, favor configurar um dispositivo na tela de configuração!", await Aviso());
        await MopupService.Instance.PopAllAsync();
        fim.Cancel();
    }
}
