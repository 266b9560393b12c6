// Stand-in for ESC-POS-USB-NET (namespace ESC_POS_USB_NET): Printer builds ESC/POS in a buffer and
// PrintDocument sends it to the spooler queue by name; here the queue -> target map is the setting
// TOTEM_USB_PRINTERS ("QUEUE=port;QUEUE=/path"). Called members only.
using System.Text;
using ESC_POS_USB_NET.Enums;

namespace ESC_POS_USB_NET.Enums
{
    public enum PrinterModeState { On, Off }
    public enum QrCodeSize { Size0, Size1, Size2 }
}

namespace ESC_POS_USB_NET.Printer
{
    public class Printer
    {
        private readonly string _printerName;
        private readonly Encoding _encoding;
        private readonly List<byte> _buffer = new();

        public Printer(string printerName, string codepage = "IBM860")
        {
            _printerName = printerName;
            _encoding = Encoding.GetEncoding(codepage);
        }

        private void Add(params byte[] b) => _buffer.AddRange(b);
        public void Append(string value) { Add(_encoding.GetBytes(value ?? "")); Add(0x0A); }
        public void Append(byte[] value) => Add(value);
        public void AlignCenter() => Add(0x1B, (byte)'a', 1);
        public void ExpandedMode(PrinterModeState state) => Add(0x1D, (byte)'!', (byte)(state == PrinterModeState.On ? 16 : 0));
        public void DoubleWidth2() => Add(0x1D, (byte)'!', 16);
        public void FullPaperCut() => Add(0x1D, (byte)'V', 0);

        public void BoldMode(string value)
        {
            Add(0x1B, (byte)'E', 1);
            Append(value);
            Add(0x1B, (byte)'E', 0);
        }

        public void QrCode(string qrData, QrCodeSize qrCodeSize)
        {
            var dados = _encoding.GetBytes(qrData ?? "");
            int n = dados.Length + 3;
            Add(0x1D, (byte)'(', (byte)'k', 4, 0, 49, 65, 50, 0);
            Add(0x1D, (byte)'(', (byte)'k', 3, 0, 49, 67, (byte)(5 + (int)qrCodeSize));
            Add(0x1D, (byte)'(', (byte)'k', 3, 0, 49, 69, 48);
            Add(0x1D, (byte)'(', (byte)'k', (byte)n, (byte)(n >> 8), 49, 80, 48);
            Add(dados);
            Add(0x1D, (byte)'(', (byte)'k', 3, 0, 49, 81, 48);
        }

        public void PrintDocument()
        {
            if (_buffer.Count == 0) return;
            try
            {
                if (!Printing.Ajustes.Lista(Printing.Ajustes.FilasUsb).TryGetValue(_printerName, out var destino))
                    throw new IOException("fila inexistente");
                using var s = Printing.Ajustes.Abre(destino);
                s.Write(_buffer.ToArray());
                s.Flush();
            }
            catch (Exception)
            {
                throw new ArgumentException("Unable to access printer : " + _printerName);
            }
        }
    }
}
