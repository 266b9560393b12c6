// Stand-in for the printer hardware: keeps the bytes it receives (TCP on 127.0.0.1, or a pseudo-terminal)
// and decodes ESC/POS and DPL enough to give the printed text lines, "[QR] <content>", "[IMAGE wxh]", "[CUT]".
// Answers the status queries (ESC/POS DLE EOT, Honeywell SOH A) as a ready printer.
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace PrinterDevice;

public class DispositivoImpressora
{
    private readonly Action<string> _saida;
    private readonly List<string> _linhas = new();
    private readonly List<byte> _bytes = new();
    private TcpListener _ouvinte;
    private Stream _pty, _escravo;

    public DispositivoImpressora(Action<string> saida = null) => _saida = saida;

    public int Porta { get; private set; }
    public string Texto { get { lock (_linhas) return string.Join("\n", _linhas); } }
    public byte[] Bytes { get { lock (_linhas) return _bytes.ToArray(); } }

    public void Start(int porta = 0)
    {
        _ouvinte = new TcpListener(IPAddress.Loopback, porta);
        _ouvinte.Start();
        Porta = ((IPEndPoint)_ouvinte.LocalEndpoint).Port;
        _ = Task.Run(async () =>
        {
            while (_ouvinte != null)
            {
                TcpClient c;
                try { c = await _ouvinte.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(() => { using (c) Recebe(c.GetStream()); });
            }
        });
    }

    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc")] static extern int grantpt(int fd);
    [DllImport("libc")] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);

    // Pseudo-terminal: o lado escravo (o caminho devolvido) faz o papel da porta serial.
    public string StartPty()
    {
        int fd = posix_openpt(2 | 0x100);
        if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0) throw new IOException("pty indisponível");
        _pty = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(fd, true), FileAccess.ReadWrite, 1);
        var caminho = Marshal.PtrToStringAnsi(ptsname(fd));
        _escravo = new FileStream(caminho, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1); // sem ele a leitura do mestre dá EIO
        _ = Task.Run(() => Recebe(_pty));
        return caminho;
    }

    public void Stop()
    {
        var o = _ouvinte; _ouvinte = null; o?.Stop();
        _pty?.Dispose(); _pty = null; _escravo?.Dispose();
    }

    public void Limpa() { lock (_linhas) { _linhas.Clear(); _bytes.Clear(); } }

    private void Recebe(Stream s)
    {
        var buf = new List<byte>();
        var estado = new Estado();
        var bloco = new byte[4096];
        int pos = 0, n;
        try
        {
            while ((n = s.Read(bloco, 0, bloco.Length)) > 0)
            {
                lock (_linhas) _bytes.AddRange(bloco.AsSpan(0, n).ToArray());
                buf.AddRange(bloco.AsSpan(0, n).ToArray());
                var novas = new List<string>();
                pos = Decodifica(buf, pos, novas, estado, r => { try { s.Write(r); } catch { } });
                lock (_linhas) _linhas.AddRange(novas);
                novas.ForEach(l => _saida?.Invoke(l));
            }
        }
        catch (Exception) { }
    }

    private class Estado
    {
        public List<byte> Linha = new();
        public byte[] Qr;
        public bool Etiqueta;
        public List<(int linha, string texto)> Registros = new();
    }

    private static string Txt(List<byte> b)
    {
        var a = b.ToArray();
        try { return new UTF8Encoding(false, true).GetString(a); } catch { return Encoding.Latin1.GetString(a); }
    }

    private static void Quebra(Estado e, List<string> saida) { saida.Add(Txt(e.Linha)); e.Linha.Clear(); }

    // Decodifica a partir de i; para antes de um comando incompleto e devolve onde parou.
    private static int Decodifica(List<byte> b, int i, List<string> saida, Estado e, Action<byte[]> responde)
    {
        int Cr(int de) => b.IndexOf(0x0D, de);
        while (i < b.Count)
        {
            int falta = b.Count - i;
            byte c = b[i];
            if (e.Etiqueta || c == 0x02 || c == 0x01)
            {
                int f = Cr(i);
                if (f < 0) break;
                var reg = b.GetRange(i, f - i);
                i = f + 1;
                if (c == 0x01) { if (reg.Count > 1 && reg[1] == 'A') responde(Encoding.ASCII.GetBytes(new string('N', 18) + "YNNNNNNN\r")); continue; }
                if (c == 0x02) { e.Etiqueta |= reg.Count > 1 && reg[1] == 'L'; continue; }
                if (reg.Count == 1 && reg[0] == 'E')
                {
                    e.Etiqueta = false;
                    saida.AddRange(e.Registros.OrderByDescending(r => r.linha).Select(r => r.texto));
                    e.Registros.Clear();
                }
                else if (reg.Count > 17 && reg[1] == 'W')
                    e.Registros.Add((int.Parse(Txt(reg.GetRange(9, 4))), "[QR] " + Txt(reg.GetRange(17, reg.Count - 17))));
                else if (reg.Count >= 15 && reg[0] >= '1' && reg[0] <= '4')
                    e.Registros.Add((int.Parse(Txt(reg.GetRange(7, 4))), Txt(reg.GetRange(15, reg.Count - 15))));
                continue;
            }
            if (c == 0x0A) { Quebra(e, saida); i++; continue; }
            if (c == 0x0D) { i++; continue; }
            if (c == 0x10)
            {
                if (falta < 3) break;
                if (b[i + 1] == 0x04) responde(new byte[] { 0x12 });
                i += 3; continue;
            }
            if (c == 0x1B)
            {
                if (falta < 3) break;
                byte k = b[i + 1];
                // Only ESC @ is taken as two bytes here. Every other ESC command is skipped as
                // three bytes, so ESC a and ESC ! leave the text unchanged, unlike a printer,
                // which changes alignment or style. ESC/POS commands of other lengths, such as ESC
                // * with its image data, are partly read as printed text, whereas a printer
                // consumes them whole.
                if (k == '@') { i += 2; continue; }
                if (k == 'd') { Quebra(e, saida); for (int x = 1; x < b[i + 2]; x++) saida.Add(""); }
                i += 3; continue;
            }
            if (c == 0x1D)
            {
                if (falta < 3) break;
                byte k = b[i + 1];
                if (k == 'V')
                {
                    int t = b[i + 2] >= 65 ? 4 : 3;
                    if (falta < t) break;
                    if (e.Linha.Count > 0) Quebra(e, saida);
                    saida.Add("[CUT]"); i += t; continue;
                }
                if (k == '(' )
                {
                    if (falta < 5) break;
                    int t = 5 + b[i + 3] + b[i + 4] * 256;
                    if (falta < t) break;
                    if (b[i + 6] == 80) e.Qr = b.GetRange(i + 8, t - 8).ToArray();
                    if (b[i + 6] == 81) saida.Add("[QR] " + Txt(e.Qr?.ToList() ?? new()));
                    i += t; continue;
                }
                if (k == 'v')
                {
                    if (falta < 8) break;
                    int w = b[i + 4] + b[i + 5] * 256, h = b[i + 6] + b[i + 7] * 256, t = 8 + w * h;
                    if (falta < t) break;
                    saida.Add($"[IMAGE {w * 8}x{h}]"); i += t; continue;
                }
                // Any other GS command is skipped as three bytes. GS k, for example, gives no
                // barcode line, and its data bytes after the third are read as text, unlike a
                // printer, which prints the barcode.
                i += 3; continue;
            }
            e.Linha.Add(c); i++;
        }
        return i;
    }
}
