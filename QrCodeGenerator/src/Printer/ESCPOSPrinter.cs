/*
 * Prints queue tickets on an ESC/POS receipt printer reached over the network or a serial port,
 * choosing the transport from configuration loaded from the database. Connect and VerifyConnection
 * load that configuration, open the matching printer object and probe it by sending a bold-style
 * command, recording the outcome in a shared nullable flag. PrintSenhaAlnolorBrasil makes sure a
 * connection exists, reloads the configuration and hands off to a transport-specific method. That
 * method builds the whole ticket as one byte list and sends it in a single write: optional logo,
 * headers, date, the ticket number, service type, optional QR code and a cut. The layout switches
 * and texts come from the shared VariaveisShared.ConfiguracaoModel, while the port, address and
 * baud rate come from the instance's own _configuracao.
 */
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using System.Runtime.InteropServices;
using System;
using System.Text;
using System.Timers;
using Timer = System.Timers.Timer;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Collections.Immutable;
using System.Reflection.PortableExecutable;
using System.Diagnostics;
using CommunityToolkit.Maui.Core.Extensions;

namespace QrCodeGenerator.Printer
{
    /// <summary>
    /// Serves as the ESC/POS implementation of TotemPrinter; it has no status query, and both
    /// status overrides throw.
    /// </summary>
    internal class ESCPOSPrinter : TotemPrinter
    {
        #region "Métodos internos"

        #region "Variáveis de classe"

        /// <summary>
        /// Holds the last connection result: null before any attempt, then true or false. Log lines
        /// are written only when this value changes, and the serial path reuses its open port only
        /// while it is true.
        /// </summary>
        protected bool? _Conectado = null;
        /// <summary>
        /// Set only by the serial path; printing over the serial port writes through this instance.
        /// </summary>
        private SerialPrinter _serialPrinter;
        /// <summary>
        /// Set only by the network path, which builds a fresh instance on every connect and on
        /// every print.
        /// </summary>
        private ImmediateNetworkPrinter _networkPrinter;
        /// <summary>
        /// Reloaded by AtualizaBanco before each connect and each print, and set to null by
        /// Dispose, so it is valid only after a reload.
        /// </summary>
        protected ConfiguracaoModel _configuracao;
        /// <summary>
        /// Builds ESC/POS command bytes. It is recreated on each connect and each print and does no
        /// I/O itself.
        /// </summary>
        private EPSON _epson;

        #endregion

        #region "Métodos Externos"

        [DllImport("user32.dll", SetLastError = false)]
        public static extern int Corte(int avanco);

        #endregion

        #region "Construtor"
        /// <summary>
        /// Construtors this instance.
        /// </summary>
        public ESCPOSPrinter()
        {
            // Registers the code-page encodings, which .NET does not provide by default, so that
            // text commands can be encoded in legacy printer code pages.
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        #endregion

        #region "Monitora Status Impressora"
        /// <summary>
        /// Comandos todo o status.
        /// </summary>
        /// <returns>Sem retorno.</returns>
        public override byte[] ComandoStatus()
        {
            // Always throws, so callers must not poll this printer for status.
            throw new NotImplementedException("A impressora não possui método de status.");
        }
        public override void InterpretaComandoStatus(byte[] resposta)
        {
            throw new NotImplementedException("A impressora não possui método de status.");
        }
        #endregion

        #region "Implementação Printer Manager"

        #region "Método Connect()"
        /// <summary>
        /// Connects this instance.
        /// </summary>
        public override Task<bool> Connect()
        {

            // Captured by the continuation below; it stays false when the configuration is null or
            // its connection type is neither Rede nor Serial.
            bool retorno = false;
            // This block only guards building the task chain; errors raised inside AtualizaBanco
            // or the continuation reach the caller through the returned task, not through this
            // catch.
            try
            {
                // Loads the configuration first, then connects. The async continuation yields a
                // Task<Task<bool>>, which Unwrap flattens into the Task<bool> returned to the
                // caller.
                return Task.Run(() => AtualizaBanco())
                    .ContinueWith(async t =>
                    {
                        // Awaiting the finished antecedent rethrows any failure from loading the
                        // configuration, so no connection is attempted without it.
                        await t;
                        System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                        // The null-conditional means a missing configuration skips both branches
                        // and the task resolves to false.
                        if (_configuracao?.TipoConexaoESCPOS == Enumerates.EnumTipoConexaoESCPOS.Rede)
                        {
                            retorno = await ConnectRede();
                        }
                        else if (_configuracao?.TipoConexaoESCPOS == Enumerates.EnumTipoConexaoESCPOS.Serial)
                        {
                            retorno = ConnectSerial();
                        }
                        return retorno;
                    })
                    .Unwrap();
            }
            catch (Exception e)
            {
                // The wrapped message carries only the stack trace text of the original exception,
                // not its message.
                throw new Exception($"Não foi possivel se conectar ao impressor -  StackTrace: {e.StackTrace}");
            }
        }

        #endregion

        #region "Método Dispose()"
        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // Only the serial printer is disposed; the network printer is just dropped. Clearing
            // _configuracao means the next print or connect must go through AtualizaBanco again,
            // which both paths do.
            LoggerHelper.GeraLog($"Fechando ESC POS");

            _serialPrinter?.Dispose();
            _networkPrinter = null;
            _epson = null;
            _configuracao = null;
        }
        #endregion

        #region "Método Método PrintSenhaAlnolorBrasil()"
        /// <summary>
        /// Prints the senha.
        /// </summary>
        /// <param name="senha"></param>
        /// <param name="conteudoQrCode"></param>
        public override async Task<bool> PrintSenhaAlnolorBrasil(string senha, string conteudoQrCode, string dateTimeSenha)
        {


            // VerifyConnection already calls Connect when its check fails, so a second Connect
            // runs here only if that attempt also returned false.
            if (!await VerifyConnection())
            {
                await Connect();
            }

            // Reloads the configuration right before printing, so the transport and its settings
            // reflect the latest database values.
            await AtualizaBanco();


            // If the configuration names no known transport, nothing is printed and the method
            // still returns true.
            if (_configuracao?.TipoConexaoESCPOS == Enumerates.EnumTipoConexaoESCPOS.Rede)
            {
                await PrintSenhaAlnolorDoBrasilRede(senha, conteudoQrCode, dateTimeSenha);
            }
            else if (_configuracao?.TipoConexaoESCPOS == Enumerates.EnumTipoConexaoESCPOS.Serial)
            {
                await PrintSenhaAlnolorDoBrasilSerial(senha, conteudoQrCode, dateTimeSenha);
            }

            // Returns true whenever no exception escapes, whether or not a transport branch ran or
            // the device received data.
            return true;
        }
        #endregion

        #region "Método VerifyConnection()"
        /// <summary>
        /// Verifies the connection.
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> VerifyConnection()
        {
            bool retorno = false;

            // Acts as a flag: -1 means a printer object is missing, 0 means both exist.
            int existe = -1;
            // The shortcut needs both printer objects to exist. For example, after only a network
            // connect _serialPrinter is still null, existe stays -1 and Connect runs again.
            if (_networkPrinter != null && _serialPrinter != null)
            {
                existe = 0;
            }

            if (existe == 0)
            {
                retorno = true;
            }

            if (!retorno)
            {
                retorno = await Connect();
            }

            // The first result is always logged, because _Conectado starts as null and null never
            // equals true or false.
            if (!(_Conectado == retorno))
            {
                _Conectado = retorno;
                LoggerHelper.GeraLog($"Impressora ESC POS status da conexão: {_Conectado}");
            }

            return retorno;
        }

        #endregion

        #endregion

        #endregion

        #region "Métodos"

        #region "Conexão Rede"
        /// <summary>
        /// Connects the rede.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ConnectRede()
        {
            // The connection string takes the form address:port built from the configuration; a
            // null _configuracao fails here, before the try block.
            bool conectado = false;

            _networkPrinter = new ImmediateNetworkPrinter(new ImmediateNetworkPrinterSettings()
            {
                ConnectionString = $"{_configuracao.IPRedeESCPOS}:{_configuracao.PortaRedeESCPOS}"
            });
            try
            {
                // A successful write of the bold-style command is the only test of reachability; a
                // socket or write failure is caught below and reported as false.
                _epson = new EPSON();
                await _networkPrinter.WriteAsync(_epson.SetStyles(PrintStyle.Bold));
                conectado = true;
            }
            catch (Exception ex)
            {
                conectado = false;
                LoggerHelper.GeraLog($"Impressora ESC POS não conectada - Erro {ex.Message}");
            }

            // Logs the state only when it changes from the previous attempt, so repeated connects
            // do not flood the log.
            if (!(_Conectado == conectado))
            {
                _Conectado = conectado;
                LoggerHelper.GeraLog($"Impressora ESC POS status da conexão: {_Conectado}");
            }

            LoggerHelper.GeraLog($"Impressora ESC POS conectada: {conectado}");
            return conectado;
        }
        #endregion

        #region "Conexão Serial"
        /// <summary>
        /// Connects the serial.
        /// </summary>
        /// <returns></returns>
        private bool ConnectSerial()
        {

            bool conectado = false;

            try
            {
                // The port is reopened only when the last known state is not connected (null or
                // false). The old instance is disposed first so the COM port is released before a
                // new one opens on the same name.
                if ((!(_Conectado ?? false)))
                {
                    _serialPrinter?.Dispose();
                    _serialPrinter = new SerialPrinter(
                        portName: _configuracao.NomePortaCOMESCPOS,
                        baudRate: _configuracao.BaudRateESCPOS
                    );
                }

                _epson = new EPSON();
                // Writing the bold-style command probes the port; any exception, such as a missing
                // or busy port, turns into false.
                _serialPrinter.Write(_epson.SetStyles(PrintStyle.Bold));
                conectado = true;
            }
            catch (Exception ex)
            {
                conectado = false;
                LoggerHelper.GeraLog($"Impressora ESC POS não conectada - Erro {ex.Message}");
            }

            if (!(_Conectado == conectado))
            {
                _Conectado = conectado;
                LoggerHelper.GeraLog($"Impressora ESC POS status da conexão: {_Conectado}");
            }

            LoggerHelper.GeraLog($"Impressora ESC POS conectada: {conectado}");
            return conectado;
        }
        #endregion

        #region "Método auxiliar que imprimi senha via Serial"

        /// <summary>
        /// Prints the senha via serial.
        /// </summary>
        /// <param name="senha">The senha.</param>
        /// <param name="conteudoQrCode">The conteudo qr code.</param>
        private async Task PrintSenhaAlnolorDoBrasilSerial(string senha, string conteudoQrCode, string dateTimeSenha)
        {
            // Collects every command of the ticket so that it reaches the printer in one write.
            List<byte> compile = new List<byte>();

            // Uses the same reuse rule as ConnectSerial: it keeps the open port while _Conectado
            // is true and otherwise reopens it with the current settings.
            if ((!(_Conectado ?? false)))
            {
                _serialPrinter?.Dispose();
                _serialPrinter = new SerialPrinter(
                    portName: _configuracao.NomePortaCOMESCPOS,
                    baudRate: _configuracao.BaudRateESCPOS
                );
            }

            _epson = new EPSON();

            // ------------------------------------------------------------ \\

            // PEGA O BITMAP

            var imagemLogotipo = MidiaHelper.Instancia.ObtemImagemLogoTipo();

            // The logo block is added only when an image is returned; the remaining sections do
            // not depend on it.
            if (imagemLogotipo != null)
            {
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.PrintImage(imagemLogotipo, true, true, -1, 1),
                                _epson.PrintLine("")));
            }

            // Each header prints only when it is enabled and its text is not empty; a blank line
            // follows it to separate the sections.
            if (VariaveisShared.ConfiguracaoModel.Cabecalho1Habilitado &&
                !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto)
            )
            {
                // CABEÇALHO 01
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteCabecalho1()),
                                _epson.PrintLine(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto),
                                _epson.PrintLine("")));
            }

            if (VariaveisShared.ConfiguracaoModel.Cabecalho2Habilitado &&
                   !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto)
            )
            {
                //------------------------------------------------------------------\\
                // CABEÇALHO 02 
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteCabecalho2()),
                                _epson.PrintLine(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto),
                                _epson.PrintLine("")));
            }


            // The date and time print in the same font as the ticket number, and only when enabled
            // and a value was supplied.
            if (VariaveisShared.ConfiguracaoModel.DataHoraHabilitado &&
                !string.IsNullOrEmpty(dateTimeSenha))
            {
                // DATA E HORA
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteSenha()),
                                _epson.PrintLine($"{dateTimeSenha.ToString()}"),
                                _epson.PrintLine("")));
            }


            // SENHA
            compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteSenha()),
                                _epson.PrintLine("Senha:" + senha),
                                _epson.PrintLine("")));


            // The line prints even when ObtemDescricaoPorTipoSenha returns an empty string, which
            // leaves a blank line.
            if (VariaveisShared.ConfiguracaoModel.ExibeTipoAtendimentoHabilitado)
            {
                // TIPO DE ATENDIMENTO
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteTipoSenha()),
                                _epson.PrintLine(ObtemDescricaoPorTipoSenha()),
                                _epson.PrintLine("")));
            }


            // Both branches end with a blank line and a full cut after a one-line feed, so each
            // ticket is cut whether or not the QR code is printed. The QR code uses Model 2 at
            // normal size with the 7% error-correction level.
            if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
            {
                //QRCODE
                //================================================================\\
                compile.AddRange(
                    ByteSplicer.Combine(
                        _epson.CenterAlign(),
                        _epson.PrintQRCode(conteudoQrCode, TwoDimensionCodeType.QRCODE_MODEL2, Size2DCode.NORMAL, CorrectionLevel2DCode.PERCENT_7),
                        _epson.PrintLine(""),
                        _epson.FullCutAfterFeed(1)
                    )
                );
            }
            else
            {
                //================================================================\\
                compile.AddRange(
                    ByteSplicer.Combine(
                        _epson.PrintLine(""),
                        _epson.FullCutAfterFeed(1)
                    )
                );
            }

            //CLEAR POINTERS
            if (imagemLogotipo != null)
            {
                // Zeroes the logo bytes only after every command has been added to the list.
                Array.Clear(imagemLogotipo, 0, imagemLogotipo.Length);
            }

            // The whole ticket goes out in one synchronous write; the method has no await, so it
            // runs to completion before its task returns.
            _serialPrinter.Write(compile.ToArray());

        }
        #endregion

        #region "Método auxiliar que imprimi senha via Rede"
        /// <summary>
        /// Prints the senha via rede.
        /// </summary>
        /// <param name="senha">The senha.</param>
        /// <param name="conteudoQrCode">The conteudo qr code.</param>
        private async Task PrintSenhaAlnolorDoBrasilRede(string senha, string conteudoQrCode, string dateTimeSenha)
        {
            // Same layout as the serial path, with the same sections in the same order and the
            // same enable checks.
            List<byte> compile = new List<byte>();

            // Unlike the serial path, a new network printer is always built from the current
            // configuration, whatever the last connection state was.
            _networkPrinter = new ImmediateNetworkPrinter(new ImmediateNetworkPrinterSettings()
            {
                ConnectionString = $"{_configuracao.IPRedeESCPOS}:{_configuracao.PortaRedeESCPOS}"
            });

            _epson = new EPSON();

            // The logo is fetched again for each ticket and cleared again at the end.
            var imagemLogotipo = MidiaHelper.Instancia.ObtemImagemLogoTipo();

            if (imagemLogotipo != null)
            {
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.PrintImage(imagemLogotipo, true, true, -1, 1),
                                _epson.PrintLine("")));
            }

            // The header switches and texts come from the shared configuration, not from the
            // freshly loaded _configuracao.
            if (VariaveisShared.ConfiguracaoModel.Cabecalho1Habilitado &&
               !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto)
            )
            {
                // CABEÇALHO 01
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteCabecalho1()),
                                _epson.PrintLine(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto),
                                _epson.PrintLine("")));
            }

            if (VariaveisShared.ConfiguracaoModel.Cabecalho2Habilitado &&
                !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto)
            )
            {
                //------------------------------------------------------------------\\
                // CABEÇALHO 02 
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteCabecalho2()),
                                _epson.PrintLine(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto),
                                _epson.PrintLine("")));
            }


            // The value is printed exactly as the caller formatted it.
            if (VariaveisShared.ConfiguracaoModel.DataHoraHabilitado &&
                !string.IsNullOrEmpty(dateTimeSenha))
            {
                // DATA E HORA
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteSenha()),
                                _epson.PrintLine($"{dateTimeSenha}"),
                                _epson.PrintLine("")));
            }

            // SENHA
            compile.AddRange(
                        ByteSplicer.Combine(
                                    _epson.CenterAlign(),
                                    _epson.SetStyles(ConfigFonte.ESCPOSFonteSenha()),
                                    _epson.PrintLine($"Senha:{senha}"),
                                    _epson.PrintLine("")));

            // The service type comes from the shared VariaveisShared.TipoAtendimento, not from any
            // parameter of this method.
            if (VariaveisShared.ConfiguracaoModel.ExibeTipoAtendimentoHabilitado)
            {
                // TIPO DE ATENDIMENTO
                compile.AddRange(
                    ByteSplicer.Combine(
                                _epson.CenterAlign(),
                                _epson.SetStyles(ConfigFonte.ESCPOSFonteTipoSenha()),
                                _epson.PrintLine(ObtemDescricaoPorTipoSenha()),
                                _epson.PrintLine("")));
            }


            // The cut is appended in both branches, so the ticket is cut whether or not the QR
            // code prints.
            if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
            {
                //QRCODE
                //================================================================\\
                compile.AddRange(
                    ByteSplicer.Combine(
                        _epson.CenterAlign(),
                        _epson.PrintQRCode(conteudoQrCode, TwoDimensionCodeType.QRCODE_MODEL2, Size2DCode.NORMAL, CorrectionLevel2DCode.PERCENT_7),
                        _epson.PrintLine(""),
                        _epson.FullCutAfterFeed(1)
                    )
                );
            }
            else
            {
                //================================================================\\
                compile.AddRange(
                    ByteSplicer.Combine(
                        _epson.PrintLine(""),
                        _epson.FullCutAfterFeed(1)
                    )
                );
            }

            //CLEAR POINTERS
            if (imagemLogotipo != null)
            {
                // Runs after the last PrintImage use, so clearing does not change the bytes
                // already placed in the list.
                Array.Clear(imagemLogotipo, 0, imagemLogotipo.Length);
            }

            // Sends the complete ticket in one asynchronous write; a network error propagates to
            // PrintSenhaAlnolorBrasil.
            await _networkPrinter.WriteAsync(compile.ToArray());

        }
        #endregion

        #region "AtualizaBanco"
        /// <summary>
        /// Atualizas the banco.
        /// </summary>
        protected virtual async Task AtualizaBanco()
        {
            // Replaces _configuracao on every call; since the method is protected virtual, a
            // subclass may supply the configuration another way.
            _configuracao = await new DbConfiguracaoDAO().ObtemConfiguracaoAsync();
        }

        #endregion

        #endregion

        #region "Métodos auxiliares"

        /// <summary>
        /// Maps the current shared service type to its configured label text.
        /// </summary>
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
                // Any other service type yields an empty label, which still prints as a blank line
                // on the ticket.
                default:
                    return string.Empty;
            }

        }

        #endregion

    }
}
