// Stand-in for the DALVITIX 7 server (command line): DalvitixServer [portaHttp] [portaTcp] [portaUdp] [dados]
// dados = a JSON file, or the name of one in dados/ (loja-unica, multi-t1 .. multi-t4). Stdin: logclear, status, quit.
using DalvitixServer;

string Arg(int i, string padrao) => args.Length > i ? args[i] : padrao;
string dados = Arg(3, "loja-unica");
if (!File.Exists(dados)) dados = Path.Combine(AppContext.BaseDirectory, "dados", dados + ".json");

var servidor = new ServidorDalvitix(dados);
servidor.Start(int.Parse(Arg(0, "8080")), int.Parse(Arg(1, "9000")), int.Parse(Arg(2, "8890")));
string linha;
while ((linha = Console.ReadLine()) != null && linha.Trim() != "quit")
{
    switch (linha.Trim())
    {
        case "logclear": servidor.EnviaLogClear(); break;
        case "status":
            Console.WriteLine($"totens conectados {servidor.TotensConectados}, keep-alives {servidor.KeepAlives.Count}, logs {servidor.LogsRecebidos.Count}, senhas {servidor.SenhasEmitidas.Count}");
            break;
        case "": break;
        default: Console.WriteLine("comandos: logclear, status, quit"); break;
    }
}
if (linha == null) Thread.Sleep(Timeout.Infinite); // no stdin (started in the background): runs until it is ended
servidor.Stop();
