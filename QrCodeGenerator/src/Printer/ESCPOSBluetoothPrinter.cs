/*
 * Builds a whole ticket as one ESC/POS byte buffer with the ESCPOS_NET EPSON emitter, then sends
 * it in a single write to the Bluetooth stream inherited from TotemPrinterBluetooth. Sections are
 * appended in a fixed order: optional header 1, optional header 2, optional date/time, the ticket
 * number, optional service-type text, then either a QR code or a blank line, and finally a full
 * cut. Texts and on/off flags come from VariaveisShared.ConfiguracaoModel, and styles come from
 * ConfigFonte's ESC/POS methods. The status command methods throw NotImplementedException.
 */
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Printer
{
    public class ESCPOSBluetoothPrinter : TotemPrinterBluetooth
    {
        /// <summary>
        /// Replaced with a new emitter on every print call. It holds nothing between tickets.
        /// </summary>
        private EPSON _epson;

        #region [ Construtor ]

        public ESCPOSBluetoothPrinter()
        {

        }

        #endregion

        #region [ Métodos sobrescritos ]
        /// <summary>
        /// Status querying is not supported on this printer type, so any caller of these two
        /// overrides gets NotImplementedException.
        /// </summary>
        public override byte[] ComandoStatus()
        {
            throw new NotImplementedException();
        }

        public override void InterpretaComandoStatus(byte[] resposta)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns false and writes nothing when VerificarConexao reports no connection. Otherwise
        /// it returns true once the single stream write has completed.
        /// </summary>
        public async override Task<bool> PrintSenhaAlnolorBrasil(string senha, string conteudoQrCode, string dateTimeSenha)
        {
            if (await VerificarConexao() == false)
            {
                return false;
            }

            List<byte> bytes = new List<byte>();
            _epson = new EPSON();

            // The header is skipped when it is disabled or its text is null or empty. Each block
            // re-sends center alignment and its own style, so it does not depend on what the
            // previous block set.
            if (VariaveisShared.ConfiguracaoModel.Cabecalho1Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto))
            {
                bytes.AddRange(

                        ByteSplicer.Combine(
                            _epson.CenterAlign(),
                            _epson.SetStyles(ConfigFonte.ESCPOSFonteCabecalho1()),
                            _epson.PrintLine(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto),
                            _epson.PrintLine("")
                        )
                    
                );
            }

            if (VariaveisShared.ConfiguracaoModel.Cabecalho2Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto))
            {
                bytes.AddRange(

                        ByteSplicer.Combine(
                            _epson.CenterAlign(),
                            _epson.SetStyles(ConfigFonte.ESCPOSFonteCabecalho2()),
                            _epson.PrintLine(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto),
                            _epson.PrintLine("")
                        )
                    
                );
            }

            // The date/time line uses the ticket-number font, not a setting of its own.
            if (VariaveisShared.ConfiguracaoModel.DataHoraHabilitado && !string.IsNullOrEmpty(dateTimeSenha))
            {
                bytes.AddRange(

                        ByteSplicer.Combine(
                            _epson.CenterAlign(),
                            _epson.SetStyles(ConfigFonte.ESCPOSFonteSenha()),
                            _epson.PrintLine(dateTimeSenha.ToString()),
                            _epson.PrintLine("")
                        )
                    
                );
            }

            // The ticket number is the only section with no enable flag. It is printed on every
            // ticket as "Senha:" followed directly by the value.
            bytes.AddRange(

                    ByteSplicer.Combine(
                        _epson.CenterAlign(),
                        _epson.SetStyles(ConfigFonte.ESCPOSFonteSenha()),
                        _epson.PrintLine("Senha:" + senha),
                        _epson.PrintLine("")
                    )
                
            );
             
            // Only the enable flag is checked here. If the attendance type maps to an empty
            // string, a blank centered line is still emitted.
            if (VariaveisShared.ConfiguracaoModel.ExibeTipoAtendimentoHabilitado)
            {
                bytes.AddRange(

                        ByteSplicer.Combine(
                            _epson.CenterAlign(),
                            _epson.SetStyles(ConfigFonte.ESCPOSFonteTipoSenha()),
                            _epson.PrintLine(ObtemDescricaoPorTipoSenha()),
                            _epson.PrintLine("")
                        )
                    
                );
            }

            // QR code uses model 2, normal size and the 7% correction level, followed by one blank
            // line, a one-line feed and a full cut.
            if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
            {
                bytes.AddRange(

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
                // Even without a QR code the ticket still gets a blank line and a full cut, so
                // consecutive tickets come out separated.
                bytes.AddRange(

                        ByteSplicer.Combine(
                            _epson.PrintLine(""),
                            _epson.FullCutAfterFeed(1)
                        )
                    
                );
            }

            // The whole ticket goes out in one write. No bytes reach the printer if a section
            // failed to build earlier in the method.
            await bluetoothStream.WriteAsync(bytes.ToArray(), 0, bytes.Count);
            return true;
        }

        #endregion

        #region [ Métodos ajudantes ]

        /// <summary>
        /// Picks the configured text for VariaveisShared.TipoAtendimento. Any type other than the
        /// three listed yields an empty string.
        /// </summary>
        private string ObtemDescricaoPorTipoSenha()
        {
            switch (VariaveisShared.TipoAtendimento)
            {
                case EnumTipoAtendimento.Normal:
                    return VariaveisShared.ConfiguracaoModel.TextoAtendimentoNormal;
                case EnumTipoAtendimento.Preferencial:
                    return VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencial;
                case EnumTipoAtendimento.Preferencial_Mais:
                    return VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencialMais;
            }

            return string.Empty;
        }
        #endregion
    }
}
