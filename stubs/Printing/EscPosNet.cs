// Stand-in for ESCPOS_NET (package ESCPOS_NET): the EPSON emitter (real ESC/POS bytes), ByteSplicer,
// ImmediateNetworkPrinter (TCP) and SerialPrinter (System.IO.Ports, or a file/device path). Called members only.
using System.IO.Ports;
using System.Net.Sockets;
using SkiaSharp;

namespace ESCPOS_NET.Emitters
{
    [Flags]
    public enum PrintStyle { None = 0, FontB = 1, Proportional = 2, Condensed = 4, Bold = 8, DoubleHeight = 16, DoubleWidth = 32, Italic = 64, Underline = 128 }
    public enum TwoDimensionCodeType { PDF417 = 0, QRCODE_MODEL1 = 49, QRCODE_MODEL2 = 50, QRCODE_MICRO = 51 }
    public enum Size2DCode { TINY = 2, SMALL = 3, NORMAL = 4, LARGE = 5, EXTRA = 6 }
    public enum CorrectionLevel2DCode { PERCENT_7 = 48, PERCENT_15 = 49, PERCENT_25 = 50, PERCENT_30 = 51 }

    public class EPSON
    {
        const byte Esc = 0x1B, Gs = 0x1D;

        public byte[] CenterAlign() => new byte[] { Esc, (byte)'a', 1 };
        public byte[] SetStyles(PrintStyle style) => new byte[] { Esc, (byte)'!', (byte)style };
        public byte[] FullCutAfterFeed(int lineCount) => new byte[] { Gs, (byte)'V', 65, (byte)lineCount };

        // Sem Encoding definido, cada char vira um byte (como a biblioteca faz).
        public byte[] PrintLine(string line) => (line ?? "").Replace("\r", "").Select(c => (byte)c).Append((byte)'\n').ToArray();

        // Raster "GS v 0" (legado): 1 bit por ponto, preto onde a luminância é baixa.
        public byte[] PrintImage(byte[] image, bool isHiDPI, bool isLegacy = false, int maxWidth = -1, int color = 1)
        {
            // This stub always emits GS v 0 raster and ignores isLegacy and color. In ESCPOS_NET,
            // isLegacy false selects the GS ( L graphics commands instead.
            using var bmp = SKBitmap.Decode(image) ?? throw new ArgumentException("Imagem inválida");
            int w = maxWidth > 0 ? Math.Min(bmp.Width, maxWidth) : bmp.Width, h = bmp.Height * w / bmp.Width;
            using var img = w == bmp.Width ? bmp.Copy() : bmp.Resize(new SKImageInfo(w, h), SKSamplingOptions.Default);
            int bw = (w + 7) / 8;
            var saida = new List<byte> { Gs, (byte)'v', (byte)'0', (byte)(isHiDPI ? 0 : 3), (byte)bw, (byte)(bw >> 8), (byte)h, (byte)(h >> 8) };
            for (int y = 0; y < h; y++)
                for (int bx = 0; bx < bw; bx++)
                {
                    byte b = 0;
                    for (int k = 0; k < 8 && bx * 8 + k < w; k++)
                    {
                        var c = img.GetPixel(bx * 8 + k, y);
                        if (c.Alpha > 127 && c.Red * 299 + c.Green * 587 + c.Blue * 114 < 128000) b |= (byte)(0x80 >> k);
                    }
                    saida.Add(b);
                }
            return saida.ToArray();
        }

        // GS ( k: modelo, tamanho do módulo, correção, armazena os dados, imprime.
        public byte[] PrintQRCode(string data, TwoDimensionCodeType type = TwoDimensionCodeType.QRCODE_MODEL2, Size2DCode size = Size2DCode.NORMAL, CorrectionLevel2DCode correction = CorrectionLevel2DCode.PERCENT_7)
        {
            var dados = System.Text.Encoding.UTF8.GetBytes(data ?? "");
            int n = dados.Length + 3;
            return Utilities.ByteSplicer.Combine(
                new byte[] { Gs, (byte)'(', (byte)'k', 4, 0, 49, 65, (byte)type, 0 },
                new byte[] { Gs, (byte)'(', (byte)'k', 3, 0, 49, 67, (byte)size },
                new byte[] { Gs, (byte)'(', (byte)'k', 3, 0, 49, 69, (byte)correction },
                new byte[] { Gs, (byte)'(', (byte)'k', (byte)n, (byte)(n >> 8), 49, 80, 48 }, dados,
                new byte[] { Gs, (byte)'(', (byte)'k', 3, 0, 49, 81, 48 });
        }
    }
}

namespace ESCPOS_NET.Utilities
{
    public static class ByteSplicer
    {
        public static byte[] Combine(params byte[][] byteArrays) => byteArrays.Where(a => a != null).SelectMany(a => a).ToArray();
    }
}

namespace ESCPOS_NET
{
    public class ImmediateNetworkPrinterSettings
    {
        public string ConnectionString { get; set; }
        public string PrinterName { get; set; }
    }

    // Conecta a cada escrita ("ip:porta", 9100 se não houver porta) e fecha em seguida.
    public class ImmediateNetworkPrinter
    {
        private readonly ImmediateNetworkPrinterSettings _settings;
        public ImmediateNetworkPrinter(ImmediateNetworkPrinterSettings settings) => _settings = settings;

        public async Task WriteAsync(params byte[][] arrays)
        {
            var partes = _settings.ConnectionString.Split(':');
            using var cliente = new TcpClient { SendTimeout = 3000 };
            using (var cts = new CancellationTokenSource(5000))
                await cliente.ConnectAsync(partes[0], partes.Length > 1 ? int.Parse(partes[1]) : 9100, cts.Token);
            var s = cliente.GetStream();
            var dados = Utilities.ByteSplicer.Combine(arrays);
            await s.WriteAsync(dados);
            await s.FlushAsync();
            cliente.Client.Shutdown(SocketShutdown.Send);
        }
    }

    // O construtor abre a porta. Um caminho que não é um terminal (arquivo, /dev/usb/lp0) é aberto como arquivo.
    public class SerialPrinter : IDisposable
    {
        private readonly SerialPort _porta;
        private readonly Stream _arquivo;

        public SerialPrinter(string portName, int baudRate)
        {
            if (portName.StartsWith('/') && !portName.StartsWith("/dev/tty") && !portName.StartsWith("/dev/pts/"))
                _arquivo = new FileStream(portName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            else
            {
                _porta = new SerialPort(portName, baudRate);
                _porta.Open();
            }
        }

        public void Write(params byte[][] arrays)
        {
            var dados = Utilities.ByteSplicer.Combine(arrays);
            if (_porta != null) _porta.BaseStream.Write(dados);
            else { _arquivo.Write(dados); _arquivo.Flush(); }
        }

        public void Dispose() { _porta?.Dispose(); _arquivo?.Dispose(); }
    }
}
