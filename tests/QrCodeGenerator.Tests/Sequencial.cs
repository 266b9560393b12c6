// The tests drive one app (static state, one app-data folder): they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QrCodeGenerator.Tests;

static class Descoberta
{
    // No test broadcasts: the server search goes to loopback unless a test points it at its server.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void ApontaParaEstaMaquina() =>
        System.Environment.SetEnvironmentVariable("TOTEM_DESCOBERTA_UDP", System.Environment.GetEnvironmentVariable("TOTEM_DESCOBERTA_UDP") ?? "127.0.0.1:9");
}
