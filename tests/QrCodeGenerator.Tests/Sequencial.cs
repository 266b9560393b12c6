// The tests drive one app (static state, one app-data folder): they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QrCodeGenerator.Tests;

static class Ambiente
{
    /// <summary>
    /// On Unix, .NET keeps its own copy of the environment, so a native reader only sees values set
    /// through libc.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("libc")] static extern int setenv(string nome, string valor, int sobrescreve);

    // The port the Elgin E1 native stand-in prints to (it reads the process environment through libc).
    internal static int PortaE1;

    // Set once, before any thread of the app runs (libc's setenv is not safe beside threads that read the
    // environment). No test broadcasts: the server search goes to loopback unless a test points it at its server.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Prepara()
    {
        var livre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        livre.Start();
        PortaE1 = ((System.Net.IPEndPoint)livre.LocalEndpoint).Port;
        livre.Stop();
        setenv("TOTEM_E1_TARGET", PortaE1.ToString(), 1);
        // A value already in the environment is kept; otherwise the discovery goes to loopback
        // port 9.
        System.Environment.SetEnvironmentVariable("TOTEM_DESCOBERTA_UDP", System.Environment.GetEnvironmentVariable("TOTEM_DESCOBERTA_UDP") ?? "127.0.0.1:9");
    }
}
