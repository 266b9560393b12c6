/*
 * Prints queue tickets on a kiosk printer through an ESC/POS USB library: optional header lines,
 * date and time, the ticket number, the service type and a QR code, followed by a full paper cut.
 * Connect probes the device by printing a minimal job. A non-null _printer stands for a live
 * connection, and _Conectado mirrors it so that only state changes get logged. VerifyConnection
 * calls Connect whenever _printer is null, and printing runs VerifyConnection before building the
 * ticket. Status commands are not supported and throw.
 */
using ESC_POS_USB_NET.Enums;
using ESC_POS_USB_NET.Printer;
using QrCodeGenerator.Helpers;
using System.Runtime.InteropServices;
using System.Text;

namespace QrCodeGenerator.Printer;

internal class HistoneHK528 : TotemPrinter
{
    /// <summary>
    /// Null until the first check, so the first result always counts as a change and is logged.
    /// </summary>
    protected bool? _Conectado;
    private ESC_POS_USB_NET.Printer.Printer _printer;

    /// <summary>
    /// Native stdcall cut entry point in ElginTotemLib.Dll that takes an advance amount.
    /// </summary>
    [DllImport("ElginTotemLib.Dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int Corte(int avanco);

    public HistoneHK528()
    {
        // Registers the extra code-page encodings that .NET Core does not load by default, so the
        // IBM860 name passed to the printer can resolve.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }

    public override byte[] ComandoStatus()
    {
        // Both status members throw, so callers must not poll this model for status.
        throw new NotImplementedException("A impressora não possui método de status.");
    }

    public override void InterpretaComandoStatus(byte[] resposta)
    {
        throw new NotImplementedException("A impressora não possui método de status.");
    }

    public override Task<bool> Connect()
    {
        try
        {
            bool verifyConection = false;
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            _printer = new ESC_POS_USB_NET.Printer.Printer("TP80BE", "IBM860");
            try
            {
                // The probe prints a bold blank line. Any exception counts as disconnected and
                // nulls _printer, which makes VerifyConnection retry Connect later.
                _printer.BoldMode(" ");
                _printer.PrintDocument();
                verifyConection = true;
            }
            catch (Exception)
            {
                verifyConection = false;
                _printer = null;
            }

            // Logs only when the state flips, for example from null to true, or from true to
            // false.
            if (_Conectado != verifyConection)
            {
                _Conectado = verifyConection;
                LoggerHelper.GeraLog($"Impressora HistoneHK528 status da conexão: {_Conectado}");
            }

            LoggerHelper.GeraLog($"Impressora HistoneHK528 conectada: {verifyConection}");
            return Task.FromResult(verifyConection);
        }
        catch (Exception ex)
        {
            // Wraps any other failure, keeping only the inner stack trace in the message.
            throw new Exception($"Não foi possivel se conectar ao impressor -  StackTrace: {ex.StackTrace}");
        }
    }

    public override void Dispose()
    {
        LoggerHelper.GeraLog("Fechando HistoneHK528");

        // Only drops the reference, and only when the last known state was connected.
        if (_Conectado == true)
        {
            _printer = null;
        }
    }


    public override async Task<bool> PrintSenhaAlnolorBrasil(string senha, string conteudoQrCode, string dateTimeSenha)
    {
        if (!await VerifyConnection())
        {
            await Connect();
        }

        // Each ticket is built on a newly created printer object, replacing whatever Connect left
        // in _printer.
        _printer = new ESC_POS_USB_NET.Printer.Printer("TP80BE", "IBM860");
        _printer.AlignCenter();
        _printer.ExpandedMode(PrinterModeState.On);

        if (VariaveisShared.ConfiguracaoModel.Cabecalho1Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto))
        {
            _printer.BoldMode(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto);
            _printer.Append(" ");
        }

        if (VariaveisShared.ConfiguracaoModel.Cabecalho2Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto))
        {
            _printer.BoldMode(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto);
            _printer.Append(" ");
        }

        if (VariaveisShared.ConfiguracaoModel.DataHoraHabilitado && !string.IsNullOrEmpty(dateTimeSenha))
        {
            _printer.BoldMode(dateTimeSenha);
            _printer.Append(" ");
        }

        // Everything from here on, including the number and the service type, prints in double
        // width.
        _printer.DoubleWidth2();
        _printer.BoldMode("Senha:" + senha);
        _printer.Append(" ");

        if (VariaveisShared.ConfiguracaoModel.ExibeTipoAtendimentoHabilitado)
        {
            string descTipoAtendimento = ObtemDescricaoPorTipoSenha();
            _printer.BoldMode(descTipoAtendimento);
            _printer.Append(" ");
        }


        // Both branches add a blank line and a full cut. The QR branch first inserts the code at
        // Size1.
        if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
        {
            _printer.QrCode(conteudoQrCode, QrCodeSize.Size1);
            _printer.Append(" ");
            _printer.FullPaperCut();
        }
        else
        {
            _printer.Append(" ");
            _printer.FullPaperCut();
        }


        // Nothing is sent until PrintDocument, and the method returns true without checking the
        // outcome.
        _printer.PrintDocument();
        return true;
    }

    private string ObtemDescricaoPorTipoSenha()
    {
        switch (VariaveisShared.TipoAtendimento)
        {
            case Enumerates.EnumTipoAtendimento.Normal:
                return VariaveisShared.ConfiguracaoModel.TextoAtendimentoNormal;
            case Enumerates.EnumTipoAtendimento.Preferencial:
                return VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencial;
            case Enumerates.EnumTipoAtendimento.Preferencial_Mais:
                return VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencialMais;
            default:
                // An unrecognised type yields an empty string, which still prints as a bold blank
                // line.
                return string.Empty;
        }
    }


    public override async Task<bool> VerifyConnection()
    {
        bool verifyConection = false;
        var statusConnection = -1;
        // Connection is judged only by whether _printer exists. For example, after a failed probe
        // _printer is null, statusConnection stays -1, and Connect runs again.
        if (_printer != null)
        {
            statusConnection = 0;
        }

        if (statusConnection == 0)
        {
            verifyConection = true;
        }

        if (!verifyConection)
        {
            verifyConection = await Connect();
        }

        if (_Conectado != verifyConection)
        {
            _Conectado = verifyConection;
            LoggerHelper.GeraLog($"Impressora HistoneHK528 status da conexão: {_Conectado}");
        }

        return verifyConection;
    }
}
