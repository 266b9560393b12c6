// Stand-in for the machine behind the printer libraries (spooler queues, paired Bluetooth devices):
// read from environment variables, each pointing at 127.0.0.1 or at a file.
using System.Net.Sockets;

namespace Printing;

public static class Ajustes
{
    public const string FilasUsb = "TOTEM_USB_PRINTERS", PareadosBluetooth = "TOTEM_BT_PAIRED";

    // "nome=destino;nome=destino" -> nome (sem distinção de maiúsculas) -> destino
    public static Dictionary<string, string> Lista(string variavel)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var par in (Environment.GetEnvironmentVariable(variavel) ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            int i = par.LastIndexOf('=');
            if (i > 0) d[par[..i].Trim()] = par[(i + 1)..].Trim();
        }
        return d;
    }

    // destino: uma porta (TCP em 127.0.0.1) ou o caminho de um arquivo/dispositivo
    public static Stream Abre(string destino, int timeoutMs = 5000)
    {
        if (int.TryParse(destino, out int porta))
        {
            var cliente = new TcpClient { SendTimeout = timeoutMs, ReceiveTimeout = timeoutMs };
            cliente.Connect("127.0.0.1", porta);
            return cliente.GetStream();
        }
        return new FileStream(destino, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
    }
}
