using QrCodeGenerator.Enumerates;

namespace QrCodeGenerator.Printer
{
    // ESC/POS pela impressora USB: o mesmo cupom da ESCPOSPrinter, escrito no dispositivo USB
    // da impressora (NomeImpressoraEscPos, p.ex. /dev/usb/lp0).
    internal class ESCPOSUSBPrinter : ESCPOSPrinter
    {
        /// <summary>
        /// Runs after the base refresh, so these two values override it; the USB device name is
        /// passed on as the serial port name.
        /// </summary>
        protected override async Task AtualizaBanco()
        {
            await base.AtualizaBanco();

            if (_configuracao != null)
            {
                _configuracao.TipoConexaoESCPOS = EnumTipoConexaoESCPOS.Serial;
                _configuracao.NomePortaCOMESCPOS = _configuracao.NomeImpressoraEscPos;
            }
        }
    }
}
