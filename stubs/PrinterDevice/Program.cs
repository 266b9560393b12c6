// Stand-in for the printer hardware (network/USB/Bluetooth/serial ESC/POS printers, the Honeywell DPL
// label printer): "dotnet run --project stubs/PrinterDevice -- 9100 [9101 ...] [pty]".
// Each port listens on 127.0.0.1; "pty" also opens a pseudo-terminal and prints its path (a serial port).
using PrinterDevice;

var dispositivos = new List<DispositivoImpressora>();
foreach (var a in args)
{
    var d = new DispositivoImpressora(linha => Console.WriteLine($"{a}| {linha}"));
    if (a == "pty") Console.WriteLine($"[pty {d.StartPty()}]");
    else { d.Start(int.Parse(a)); Console.WriteLine($"[porta {a}]"); }
    dispositivos.Add(d);
}
Console.Out.Flush();
var fim = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; fim.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => fim.Set();
fim.Wait();
dispositivos.ForEach(d => d.Stop());
