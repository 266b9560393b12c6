// Stand-in for the DALVITIX 7 server: the IntegracaoTotem HTTP endpoints and the store list, the UDP discovery answer
// and the PTOL TCP channel (the app's own Toledo.Componentes.PTOL), on 127.0.0.1 only, serving one store from a JSON file.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QrCodeGenerator.Enumerates;
using Toledo.Componentes;

namespace DalvitixServer;

public class Departamento { public int Codigo; public string Nome = ""; public string Midia; }
public class Conteudo { public int Tipo; public string Nome; public string Midia; public int Tempo = 5; }

public class DadosLoja
{
    public string NomeLoja = "", PalavraChave = "", Ambiente = "Producao", TipoEnvioSenha = "PorDalvitixPlayer";
    public string ChaveCriptografia = "", Versao = "7.0.00";
    public bool ProtocoloICMP, MultiDepartamento, ExibeSeta;
    public int PortaTCPWCF, Modelo;
    public string[] Prefixos = [];
    public List<Departamento> Departamentos = [];
    public List<Conteudo> Publicidade = [];
}

public class TotemRegistrado
{
    public string Guid = "", NomeLoja = "", SistemaOperacional, Versao, Ip, Configuracao, DescricaoSenha;
    public DateTime UltimaAlteracao;
}

public record SenhaEmitida(int CodigoAssociado, int TipoAtendimento, string Senha, string Guid, DateTime DataHora);
public record MensagemTcp(string Remetente, string Opcode, byte[] Dados, DateTime Hora);

public class ServidorDalvitix
{
    public static readonly string OP_KEEP_ALIVE = Op(EnumOpCodeComunicacaoTotem.KeepAlive), OP_LOG_CLEAR = Op(EnumOpCodeComunicacaoTotem.LogClear);
    public const string IP = "127.0.0.1", NOME_DESCOBERTA = "MITMANAGER";

    private static string Op(EnumOpCodeComunicacaoTotem op) => ((int)op).ToString("00");

    public DadosLoja Loja { get; }
    public int PortaHttp { get; private set; }
    public int PortaTcp { get; private set; }
    public int PortaUdp { get; private set; }
    public Action<string> Saida { get; set; } = Console.WriteLine;

    private readonly string _pastaMidias;
    private readonly object _trava = new();
    private readonly List<string> _logs = [];
    private readonly List<MensagemTcp> _mensagensTcp = [];
    private readonly List<SenhaEmitida> _senhas = [];
    private readonly Dictionary<string, int> _contadores = [];
    private readonly Dictionary<string, TotemRegistrado> _totens = [];
    private readonly List<(TcpClient Cliente, PTOL Protocolo)> _conexoes = [];
    private TcpListener _http, _tcp;
    private UdpClient _udp;
    private CancellationTokenSource _cts;

    public ServidorDalvitix(string arquivoDados)
    {
        Loja = JsonConvert.DeserializeObject<DadosLoja>(File.ReadAllText(arquivoDados));
        _pastaMidias = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(arquivoDados)), "..", "midias");
    }

    public List<string> LogsRecebidos { get { lock (_trava) return [.. _logs]; } }
    public List<MensagemTcp> MensagensTcp { get { lock (_trava) return [.. _mensagensTcp]; } }
    public List<MensagemTcp> KeepAlives => MensagensTcp.Where(m => m.Opcode == OP_KEEP_ALIVE).ToList();
    public List<SenhaEmitida> SenhasEmitidas { get { lock (_trava) return [.. _senhas]; } }
    public TotemRegistrado Totem(string guid) { lock (_trava) return _totens.GetValueOrDefault(guid ?? ""); }
    public int TotensConectados { get { lock (_trava) return _conexoes.Count; } }

    /// <summary>Starts the three listeners on 127.0.0.1; a port 0 takes a free one (see PortaHttp/PortaTcp/PortaUdp).</summary>
    public void Start(int portaHttp, int portaTcp, int portaUdp)
    {
        _cts = new CancellationTokenSource();
        _http = new TcpListener(IPAddress.Loopback, portaHttp);
        _http.Start();
        PortaHttp = ((IPEndPoint)_http.LocalEndpoint).Port;
        _tcp = new TcpListener(IPAddress.Loopback, portaTcp);
        _tcp.Start();
        PortaTcp = ((IPEndPoint)_tcp.LocalEndpoint).Port;
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, portaUdp));
        PortaUdp = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
        _ = Aceita(_http, c => AtendeHttp(c));
        _ = Aceita(_tcp, c => AtendeTotem(c));
        _ = RespondeDescoberta();
        Saida($"DALVITIX 7 (stand-in) loja '{Loja.NomeLoja}' em {IP}: HTTP {PortaHttp}, TCP {PortaTcp}, UDP {PortaUdp}");
    }

    public void Stop()
    {
        _cts?.Cancel();
        _http?.Stop();
        _tcp?.Stop();
        _udp?.Close();
        lock (_trava) { _conexoes.ForEach(c => c.Cliente.Close()); _conexoes.Clear(); }
    }

    /// <summary>Sends the PTOL LogClear command to every connected totem; returns how many got it.</summary>
    public int EnviaLogClear()
    {
        int enviados = 0;
        lock (_trava)
            foreach (var (cliente, protocolo) in _conexoes)
            {
                byte[] buffer = new byte[100];
                protocolo.OpCode = OP_LOG_CLEAR;
                int tamanho = protocolo.GeraMensagem([], ref buffer);
                try { cliente.GetStream().Write(buffer, 0, tamanho); enviados++; } catch (Exception) { }
            }
        Saida($"LogClear enviado a {enviados} totem(s)");
        return enviados;
    }

    private async Task Aceita(TcpListener escuta, Func<TcpClient, Task> atende)
    {
        while (!_cts.IsCancellationRequested)
        {
            try { var c = await escuta.AcceptTcpClientAsync(_cts.Token); _ = Task.Run(() => atende(c)); }
            catch (Exception) { if (_cts.IsCancellationRequested) return; }
        }
    }

    #region TCP (PTOL)
    private async Task AtendeTotem(TcpClient cliente)
    {
        string remetente = cliente.Client.RemoteEndPoint.ToString();
        var protocolo = new PTOL { ComCriptografia = true, NumBytesOpCode = 2, PossuiDadosBinarios = true, Chave = Loja.ChaveCriptografia };
        protocolo.OnMensagemPTOLValida += (s, e) =>
        {
            lock (_trava) _mensagensTcp.Add(new MensagemTcp(remetente, e.Opcode, e.Dados, DateTime.Now));
            Saida(e.Opcode == OP_KEEP_ALIVE ? $"TCP keep-alive de {remetente}"
                : $"TCP opcode {e.Opcode} de {remetente}: {Encoding.Latin1.GetString(e.Dados)}");
        };
        lock (_trava) _conexoes.Add((cliente, protocolo));
        Saida($"TCP totem conectado: {remetente}");
        try
        {
            var stream = cliente.GetStream();
            byte[] buffer = new byte[4096];
            int lidos;
            while ((lidos = await stream.ReadAsync(buffer, _cts.Token)) > 0)
                protocolo.TrataDados(buffer[..lidos], remetente);
        }
        catch (Exception) { }
        lock (_trava) _conexoes.RemoveAll(c => c.Cliente == cliente);
        cliente.Close();
        Saida($"TCP totem desconectado: {remetente}");
    }
    #endregion

    #region UDP (descoberta)
    private async Task RespondeDescoberta()
    {
        string pedido = "?XERIF\0?TSCAN";
        byte[] resposta = Encoding.ASCII.GetBytes("?TSCAN" + IP.PadRight(15) + " " + NOME_DESCOBERTA.PadRight(10) + Loja.Versao.PadRight(6)[..6]);
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                var r = await _udp.ReceiveAsync(_cts.Token);
                if (Encoding.ASCII.GetString(r.Buffer) != pedido) continue;
                await _udp.SendAsync(resposta, r.RemoteEndPoint, _cts.Token);
                Saida($"UDP descoberta respondida a {r.RemoteEndPoint}");
            }
            catch (Exception) { if (_cts.IsCancellationRequested) return; }
        }
    }
    #endregion

    #region HTTP
    private async Task AtendeHttp(TcpClient cliente)
    {
        using (cliente)
        {
            try
            {
                var stream = new BufferedStream(cliente.GetStream());
                var cabecalho = new List<byte>();
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    cabecalho.Add((byte)b);
                    if (cabecalho.Count >= 4 && cabecalho[^1] == '\n' && cabecalho[^2] == '\r' && cabecalho[^3] == '\n') break;
                }
                var linhas = Encoding.ASCII.GetString([.. cabecalho]).Split("\r\n");
                var pedido = linhas[0].Split(' ');
                // Only Content-Length sets the body size here, so a chunked request body is read
                // as empty, whereas HTTP/1.1 servers must decode chunked transfer coding.
                int tamanho = linhas.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    .Select(l => int.Parse(l[15..].Trim())).FirstOrDefault();
                byte[] corpo = new byte[tamanho];
                for (int lidos = 0, n = 1; lidos < tamanho && n > 0;) lidos += n = await stream.ReadAsync(corpo.AsMemory(lidos));

                string alvo = pedido[1], rota = alvo.Split('?')[0].Trim('/');
                var (status, resposta) = Responde(rota[(rota.LastIndexOf('/') + 1)..], Consulta(alvo), Encoding.UTF8.GetString(corpo));
                Saida($"HTTP {pedido[0]} {rota} -> {(resposta.Length > 200 ? resposta[..200] + "..." : resposta)}");
                byte[] bytes = Encoding.UTF8.GetBytes(resposta);
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
                stream.Write(bytes);
                stream.Flush();
            }
            catch (Exception ex) { Saida($"HTTP erro: {ex.Message}"); }
        }
    }

    // Values are percent-decoded; logs and listaDeptos come last and take the rest (an unencoded '&' in them stays).
    private static Dictionary<string, string> Consulta(string alvo)
    {
        var q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int i = alvo.IndexOf('?');
        string resto = i < 0 ? "" : alvo[(i + 1)..];
        while (resto.Length > 0)
        {
            int igual = resto.IndexOf('='), e = resto.IndexOf('&');
            if (igual < 0 || (e >= 0 && e < igual)) { resto = e < 0 ? "" : resto[(e + 1)..]; continue; }
            string nome = resto[..igual];
            bool ate0Fim = nome.Equals("logs", StringComparison.OrdinalIgnoreCase) || nome.Equals("listaDeptos", StringComparison.OrdinalIgnoreCase);
            int fim = ate0Fim || e < 0 ? resto.Length : e;
            q[nome] = Uri.UnescapeDataString(resto[(igual + 1)..fim]);
            resto = fim < resto.Length ? resto[(fim + 1)..] : "";
        }
        return q;
    }

    private (string, string) Responde(string rota, Dictionary<string, string> q, string corpo)
    {
        string Q(string nome) => q.GetValueOrDefault(nome, "");
        string erroLoja = Q("nomeLoja") == Loja.NomeLoja ? null : $"Loja '{Q("nomeLoja")}' não encontrada.";
        string erroChave = erroLoja ?? (Q("palavraChave") == Loja.PalavraChave ? null : "Palavra-chave inválida.");
        JObject post = corpo.Length > 0 ? JObject.Parse(corpo) : new JObject();
        object r = rota switch
        {
            "ObtemConfiguracaoMITV2" => new { Sucesso = erroChave == null, Erro = erroChave, Loja.Ambiente, Loja.TipoEnvioSenha },
            "ObtemDadosGradeTotemV1" => new { Sucesso = erroLoja == null, Erro = erroLoja, Retorno = erroLoja == null ? JsonConvert.SerializeObject(Grade()) : null },
            "BuscaArquivosMidiasV1" => Midia(erroLoja, Midias().ElementAtOrDefault(int.TryParse(Q("idArquivo"), out int id) ? id - 1 : -1)),
            "BuscaArquivosMidiasNativasV1" => Midia(null, Loja.Publicidade.FirstOrDefault(c => c.Tipo == 14 && c.Nome == Q("nomeMidia"))?.Midia),
            "ObtemDeptosTotemV1" => Departamentos(erroLoja, Q("listaDeptos")),
            "ObtemSenhasV2" => Senha(erroChave, Q("codigoAssociado"), Q("tipoAtendimento")),
            "RecebeLogTotem" => RecebeLogs(erroLoja, Q("guid"), Q("logs")),
            "PreCadastraTotemSenha" => Resultado(Registra(erroLoja, Q("guid"), t => { t.SistemaOperacional = Q("sistemaOperacional"); t.Versao = Q("versao"); })),
            "ConfiguraTotem" => ConfiguraTotem(post),
            "AtualizaDescricaoSenha" => Resultado(Registra(NomeLojaPost(post), (string)post["guid"], t => { t.Ip = (string)post["iptotem"]; t.DescricaoSenha = (string)post["descricaoSenha"]; t.UltimaAlteracao = (DateTime?)post["ultimaalteracao"] ?? DateTime.Now; })),
            "ObtemUltimaAtualizacaoTotemV1" => new { sucesso = erroLoja == null, erro = erroLoja, ultimaAlteracao = Totem(Q("guid"))?.UltimaAlteracao },
            "ObtemListaLojasV2" => ListaLojas(Totem(Q("guid"))),
            "ObtemListaLojas" => ListaLojas(null),
            _ => null
        };
        return r == null ? ("404 Not Found", JsonConvert.SerializeObject(new { sucesso = false, erro = $"Rota '{rota}' desconhecida." }))
            : ("200 OK", JsonConvert.SerializeObject(r));
    }

    private string NomeLojaPost(JObject post) => (string)post["nomeLoja"] == Loja.NomeLoja ? null : $"Loja '{post["nomeLoja"]}' não encontrada.";

    // Media ids: 1-based position in the store's list of media files (department images, then ads; native images excluded).
    private List<string> Midias() => Loja.Departamentos.Select(d => d.Midia)
        .Concat(Loja.Publicidade.Where(c => c.Tipo != 14).Select(c => c.Midia)).Where(m => m != null).Distinct().ToList();

    private int? IdMidia(string midia) => midia == null ? null : Midias().IndexOf(midia) + 1;

    private object Grade()
    {
        int seq = 0;
        var conteudos = Loja.Departamentos.Select((d, i) => new
        {
            _Sequencial = ++seq, IdGrid = 1, IdZona = 1, TipoConteudo = 13, ConteudoCustomizado = d.Nome, Ordem = i,
            TempoApresentacao = 0, IdMidia = IdMidia(d.Midia), NomeMidia = d.Midia
        }).ToList();
        conteudos.AddRange(Loja.Publicidade.Select((c, i) => new
        {
            _Sequencial = ++seq, IdGrid = 1, IdZona = 2, TipoConteudo = c.Tipo, ConteudoCustomizado = c.Nome, Ordem = i,
            TempoApresentacao = c.Tempo, IdMidia = c.Tipo == 14 ? null : IdMidia(c.Midia), NomeMidia = c.Tipo == 14 ? null : c.Midia
        }));
        return new
        {
            Loja.MultiDepartamento, Loja.ExibeSeta, Data = DateTime.Now,
            GridTotem = Loja.MultiDepartamento ? new { _Sequencial = 1, _Data = DateTime.Now, Modelo = Loja.Modelo, Conteudos = conteudos } : null
        };
    }

    private object Midia(string erro, string arquivo)
    {
        string caminho = arquivo == null ? null : Path.Combine(_pastaMidias, arquivo);
        erro ??= caminho != null && File.Exists(caminho) ? null : "Mídia não encontrada.";
        return new { Sucesso = erro == null, Erro = erro, Retorno = erro == null ? Convert.ToBase64String(File.ReadAllBytes(caminho)) : null };
    }

    private object Departamentos(string erro, string listaDeptos)
    {
        var nomes = erro == null && listaDeptos.Length > 0 ? JsonConvert.DeserializeObject<List<string>>(listaDeptos) : [];
        var deptos = Loja.Departamentos.Where(d => nomes.Contains(d.Nome)).ToDictionary(d => d.Codigo.ToString(), d => d.Nome);
        return new { Sucesso = erro == null, Erro = erro, Deptos = deptos };
    }

    private object Senha(string erro, string codigo, string tipo)
    {
        int.TryParse(codigo, out int cod);
        if (!int.TryParse(tipo, out int tipoAtendimento) || !Enum.IsDefined((EnumTipoAtendimento)tipoAtendimento)) erro ??= $"Tipo de atendimento '{tipo}' inválido.";
        if (!Loja.Departamentos.Any(d => d.Codigo.ToString() == codigo)) erro ??= $"Código associado '{codigo}' não encontrado na loja.";
        if (erro != null) return new { sucesso = false, erro };

        SenhaEmitida senha;
        lock (_trava)
        {
            string chave = $"{cod}/{tipoAtendimento}";
            int numero = _contadores[chave] = _contadores.GetValueOrDefault(chave) + 1;
            senha = new SenhaEmitida(cod, tipoAtendimento, Loja.Prefixos.ElementAtOrDefault(tipoAtendimento) + numero.ToString("000"), Guid.NewGuid().ToString(), DateTime.Now);
            _senhas.Add(senha);
        }
        string assinatura = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{Loja.NomeLoja}|{senha.Senha}|{senha.Guid}")))[..16];
        return new { sucesso = true, erro = (string)null, senha = senha.Senha, dataHora = senha.DataHora, urlGerada = EnumUrlGerada.urlDALVITIX.ToString(), assinatura, guid = senha.Guid };
    }

    private object RecebeLogs(string erro, string guid, string logs)
    {
        if (erro == null)
            foreach (var linha in logs.Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                lock (_trava) _logs.Add(linha);
                Saida($"LOG [{guid}] {linha}");
            }
        return Resultado(erro);
    }

    private static object Resultado(string erro) => new { sucesso = erro == null, erro };

    private string Registra(string erro, string guid, Action<TotemRegistrado> altera)
    {
        if (erro == null && string.IsNullOrEmpty(guid)) erro = "Guid do totem não informado.";
        if (erro == null)
            lock (_trava)
            {
                if (!_totens.TryGetValue(guid, out var totem)) _totens[guid] = totem = new TotemRegistrado { Guid = guid, NomeLoja = Loja.NomeLoja };
                altera(totem);
            }
        return erro;
    }

    private object ConfiguraTotem(JObject post)
    {
        string erro = Registra(NomeLojaPost(post), (string)post["guid"], t => { t.Ip = (string)post["ip"]; t.Configuracao = (string)post["configuracao"]; t.UltimaAlteracao = (DateTime?)post["ultimaAlteracao"] ?? DateTime.Now; });
        if (erro != null) return Resultado(erro);
        return new { sucesso = true, erro = (string)null, portaTCP = PortaTcp, protocoloICMP = Loja.ProtocoloICMP, portaTCPWCF = Loja.PortaTCPWCF, chaveCriptografia = Loja.ChaveCriptografia };
    }

    // The totem parses this with System.Text.Json: the keys are case-sensitive.
    private object ListaLojas(TotemRegistrado totem) => new { sucesso = true, erro = "", jaCadastrado = totem != null, lojas = new[] { Loja.NomeLoja } };
    #endregion
}
