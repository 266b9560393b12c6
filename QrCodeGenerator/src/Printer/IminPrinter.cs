/*
 * Holds settings and status state for a printer class that also implements IQrCodeAsBMP: a QR
 * image size defaulting to 300 by 300, an enum of integer status codes and one flag per code.
 * _printerStatus starts at -1, the value named NotConnectedOrPoweredOn1, and _Connected starts as
 * null.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Printer
{
    public class IminPrinter : TotemPrinter, IQrCodeAsBMP
    {
        #region"Propriedades"
        private int _imageWidht = 300;
        /// <summary>
        /// Caps each dimension at 500 but sets no lower bound, so 800 by 0 gives 500 by 0.
        /// </summary>
        public void SetImageSize(int widht, int height)
        {
            if (widht > 500)
            {
                _imageWidht = 500;
            }
            else
            {
                _imageWidht = widht;
            }
            if (height > 500)
            {
                _imageHeight = 500;
            }
            else
            {
                _imageHeight = height;
            }
        }
        private int _imageHeight = 300;
        protected enum IminPrinterStatus
        {
            NotConnectedOrPoweredOn1 = -1,
            PrinterNormal = 0,
            NotConnectedOrPoweredOn2 = 1,
            PrintHeadOpen = 3,
            NoPaperFeed = 7,
            PaperRunningOut = 8,
            OthersErros = 99,
        }
        protected int _printerStatus = -1;
        protected bool? _Connected = null;
        protected bool _NotConnectedOrPoweredOn1 = false;
        protected bool _PrinterNormal = false;
        protected bool _NotConnectedOrPoweredOn2 = false;
        protected bool _PrintHeadOpen = false;
        protected bool _NoPaperFeed = false;
        protected bool _PaperRunningOut = false;
        protected bool _OthersErros = false;
        protected bool _threadGetMessage = true;
        #endregion
    }
}
