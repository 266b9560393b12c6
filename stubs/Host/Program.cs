// Stand-in for the platform head (the device): sets the display and the app-data folder, starts the app through
// MauiProgram.CreateMauiApp(), opens its window, runs the main thread, and reads commands from standard input:
// screen | tap X [N] | type X TEXT | toggle X | pick X ITEM | back | rotate | wait MS | quit
// (X = x:Name, AutomationId, Text, Title or image Source; N = its N-th match; "tap background" taps outside the popup on top).
using Microsoft.Maui.Dispatching;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: Host WIDTH HEIGHT APPDATA_DIR [FILE_FOR_FILEPICKER]");
    return 2;
}
var fim = new CancellationTokenSource();
new Thread(() =>
{
    Dispositivo.Inicia(double.Parse(args[0]), double.Parse(args[1]), args[2], args.Length > 3 ? args[3] : null);
    string linha;
    while ((linha = Console.ReadLine()) != null && linha.Trim() != "quit")
    {
        Console.Write(Dispositivo.Executa(linha));
        Console.Out.Flush();
    }
    fim.Cancel();
}) { IsBackground = true }.Start();
Dispatcher.Main.Run(fim.Token);
return 0;
