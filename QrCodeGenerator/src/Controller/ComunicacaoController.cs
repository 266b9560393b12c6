/*
 * Keeps a single TCP link to a remote server for the totem, sending framed, encrypted messages
 * through a PTOL protocol object and handing received ones to a worker. Inicializa starts a
 * 10-second keep-alive timer and a background thread, both governed by the given cancellation
 * token. Incoming bytes flow from the TCP client event into PTOL, whose valid-message event
 * appends to a locked list that the thread drains oldest first. Every send reconnects on demand
 * via IniciaClient, which re-reads address, port, key and ICMP setting from the shared
 * configuration each time.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Toledo.Componentes;

namespace QrCodeGenerator.Controller;

public class ComunicacaoController
{
    /// <summary>
    /// These copies are taken once when the singleton is built; the connection logic reads the
    /// configuration afresh instead, so later changes do not show here.
    /// </summary>
    public string EnderecoIP = VariaveisShared.ConfiguracaoModel.Endereco;
    public int Porta = VariaveisShared.ConfiguracaoModel.PortaTCP;
    public string ChaveCriptografia = VariaveisShared.ConfiguracaoModel.ChaveCriptogradia;
    public bool UtilizaICMP = VariaveisShared.ConfiguracaoModel.ICMP;

    /// <summary>
    /// Shared between the protocol event, which appends, and the processing thread, which removes
    /// index 0; both lock the list itself with a 30-second wait.
    /// </summary>
    private readonly List<DadosProntosPTOLEventArgs> FilaMsgRecebidas = new List<DadosProntosPTOLEventArgs>();

    private static readonly object lockerEnviaMensagem = new object();
    private Stopwatch swGarbage = Stopwatch.StartNew();
    private static ComunicacaoController _Instancia = null;

    private CancellationToken _tokenPing;
    private static bool _AplicacaoExecutando;
    private PTOL protocoloCliente = null;
    private TCPClientToledo clientTol = null;
    Thread threadRecebMsg = null;
    System.Timers.Timer timerKeepAlive = null;
    /// <summary>
    /// Guarda o primeiro remetente para identificar pacotes vindos de outros pontos.
    /// </summary>
    string UltimoRemetente = "";
    /// <summary>
    /// Starts at MinValue so the first client error is logged at once; later ones only after 30
    /// minutes have passed.
    /// </summary>
    DateTime dataUltimoRegistroLog = DateTime.MinValue;
    public static ComunicacaoController Instancia
    {
        get
        {
            // Created on first access; the encryption buffer size is set to 512 only at that
            // moment.
            if (_Instancia == null)
            {
                _Instancia = new ComunicacaoController();
                StaticSettings.MAX_BUFFER_ENCRYPTION_SIZE = 512;
            }
            return _Instancia;
        }
    }

    public bool AplicacaoExecutando
    {
        get { return _AplicacaoExecutando; }

        set { _AplicacaoExecutando = value; }
    }

    public void EncerraTimer()
    {
        if (timerKeepAlive != null)
        {
            timerKeepAlive.Stop();
            timerKeepAlive.Dispose();
        }
    }

    /// <summary>
    /// Inicializa o timer de keep alive e a thread de processamento de mensagem
    /// </summary>
    /// <param name="token"></param>
    public void Inicializa(CancellationToken token)
    {
        LoggerHelper.GeraLog(String.Format("Inicializando comunicação TCP..."));
        // Stops and disposes any earlier timer so repeated calls leave a single keep-alive
        // running.
        EncerraTimer();
        _tokenPing = token;
        timerKeepAlive = new System.Timers.Timer();
        timerKeepAlive.Interval = 10000;
        timerKeepAlive.Elapsed -= KeepAliveComunicacao;
        timerKeepAlive.Elapsed += KeepAliveComunicacao;
        timerKeepAlive.Start();

        // With a token already cancelled the timer starts but the thread does not; a running
        // thread leaves its loop once the token is cancelled.
        if (!_tokenPing.IsCancellationRequested)
        {
            threadRecebMsg = new Thread(new ThreadStart(ProcessaMsgsRecebidas));
            threadRecebMsg.Name = "Thread Processa Mensagem Recebida";
            threadRecebMsg.IsBackground = true;
            threadRecebMsg.Start();
        }
    }

    private void KeepAliveComunicacao(object sender, ElapsedEventArgs e)
    {
        try
        {
            // The timer is stopped during the send and restarted in finally, so a slow send or
            // reconnect cannot overlap the next tick, and each interval counts from the end of the
            // last.
            timerKeepAlive.Stop();
            // An empty payload with the KeepAlive opcode and logging off keeps the link alive and
            // reopens it if it dropped.
            EnviaMsgParaDalvitixServer("", Enumerates.EnumOpCodeComunicacaoTotem.KeepAlive, false);
            // Garbage collection is forced at most every five minutes, checked only on keep-alive
            // ticks.
            if (swGarbage.Elapsed.TotalMinutes >= 5)
            {
                GC.Collect();
                GC.Collect(0, GCCollectionMode.Forced);
                swGarbage.Restart();
            }
        }
        finally
        {
            timerKeepAlive.Start();
        }
    }

    /// <summary>
    /// Força a reconexão atualizando as configurações de endereço e porta.
    /// </summary>
    public void RefreshConexao()
    {
        IniciaClient();
    }
    private bool IniciaClient()
    {
        bool res = false;
        string _endereco = VariaveisShared.ConfiguracaoModel.Endereco;
        int _port = VariaveisShared.ConfiguracaoModel.PortaTCP;
        string _chave = VariaveisShared.ConfiguracaoModel.ChaveCriptogradia;
        bool utilizaIcmp = VariaveisShared.ConfiguracaoModel.ICMP;

        try
        {
            // An empty address returns false without touching the protocol or the client.
            if (!string.IsNullOrEmpty(_endereco))
            {
                //Cria o protocolo
                if (protocoloCliente == null)
                {
                    // The protocol is built once, encrypted, with two-byte opcodes and binary
                    // payload; only its key is refreshed on later calls.
                    protocoloCliente = new PTOL();
                    protocoloCliente.OnMensagemPTOLValida -= protocoloToledo_OnMensagemPTOLValida;
                    protocoloCliente.OnMensagemPTOLValida += protocoloToledo_OnMensagemPTOLValida;
                    protocoloCliente.ComCriptografia = true;
                    protocoloCliente.NumBytesOpCode = 2;
                    protocoloCliente.PossuiDadosBinarios = true;
                }
                protocoloCliente.Chave = _chave;

                //Cria o cliente TCP quando necessário.
                if (clientTol == null || clientTol.ClienteTCP == null || clientTol.IP != _endereco || clientTol.Porta != _port || !clientTol.ClienteTCP.Connected)
                {

                    // The old client is closed before replacement when the address or port changed
                    // or the link dropped, so its connection is not left open beside the new one.
                    if (clientTol != null)
                    {
                        clientTol.Fecha();
                        clientTol = null;
                    }
                    clientTol = new TCPClientToledo();
                    clientTol.Porta = _port;
                    clientTol.IP = _endereco;
                    clientTol.OnChegadaDadosTCP -= tcpServer_OnChegadaDadosTCP;
                    clientTol.OnChegadaDadosTCP += tcpServer_OnChegadaDadosTCP;
                    clientTol.OnErroClient -= clientTol_OnErroClient;
                    clientTol.OnErroClient += clientTol_OnErroClient;
                }
                clientTol.UsePing = utilizaIcmp;

                //Abre a conexão
                if (clientTol.ClienteTCP == null || !clientTol.ClienteTCP.Connected)
                {
                    res = clientTol.Abre(false);
                }
                else
                {
                    // An already connected client is reused without reopening.
                    res = clientTol.ClienteTCP.Connected;
                }
            }
        }
        catch (Exception)
        {
            // Any failure while configuring or opening reports no connection instead of throwing
            // to the sender.
            res = false;
        }

        return res;
    }

    /// <summary>
    /// Trata mensagens recebidas pelo TCP server.
    /// </summary>
    private void tcpServer_OnChegadaDadosTCP(object sender, DadosProtocoloEventArgs e)
    {
        //Validar qual o IP está se comunicando porque o Totem fica recebendo postback e misturando IP's que chegam no TCP client.
        if (e.EnderecoRemetente != UltimoRemetente && UltimoRemetente.Length == 0)
        {
            // Only the first sender is remembered and never replaced, so every later packet from
            // another address is logged as a mismatch.
            UltimoRemetente = e.EnderecoRemetente;
        }
        if (e.EnderecoRemetente != UltimoRemetente && UltimoRemetente.Length > 0)
        {
            //Emite alerta que está recebendo conexões de ip's diferentes
            LoggerHelper.GeraLog(String.Format("Recebendo conexões de 2 ip's diferentes: {0} e {1}", UltimoRemetente, e.EnderecoRemetente));
        }
        // Data from any sender is still passed to the protocol, which parses it and may raise
        // OnMensagemPTOLValida.
        if (protocoloCliente != null)
        {
            protocoloCliente.TrataDados(e.Dado, e.EnderecoRemetente);
        }
    }

    /// <summary>
    /// Trata mensagem de erro do cliente TCP.
    /// </summary>
    private void clientTol_OnErroClient(object sender, EventArgs e)
    {
        try
        {//Loga apenas a cada X minutos para não encher de log!
            if (DateTime.Now.Subtract(dataUltimoRegistroLog).TotalMinutes >= 30)
            {
                LoggerHelper.GeraLog(String.Format("Erro no cliente"));
                dataUltimoRegistroLog = DateTime.Now;
            }
        }
        catch (Exception)
        {
            if (DateTime.Now.Subtract(dataUltimoRegistroLog).TotalMinutes >= 30)
            {
                LoggerHelper.GeraLog(String.Format("Erro clienteTol_OnErroClient"));
                dataUltimoRegistroLog = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Trata mensagem de pacote recebida.
    /// Após tratar a mensagem recebida vai adicionar na fila de "MsgRecebidas" para processamento assincrono.
    /// </summary>
    private void protocoloToledo_OnMensagemPTOLValida(object sender, DadosProntosPTOLEventArgs e)
    {
        // If the list stays locked for 30 seconds the message is dropped and only a log line
        // records it.
        if (Monitor.TryEnter(FilaMsgRecebidas, 30000))
        {
            try
            {
                FilaMsgRecebidas.Add(e);
            }
            finally
            {
                Monitor.Exit(FilaMsgRecebidas);
            }
        }
        else
        {
            LoggerHelper.GeraLog(String.Format("protocoloToledo_OnMensagemPTOLValida() - Erro de timeout ao acessar a  FilaMsgRecebidas"));
        }
    }

    /// <summary>
    /// Função assincrona para recebimento de mensagens, ela trata o que for recebido via protocolo Toledo
    /// de acordo com o OPCODE de cada mensagem.
    /// </summary>
    private void ProcessaMsgsRecebidas()
    {
        DadosProntosPTOLEventArgs prot = new DadosProntosPTOLEventArgs();
        prot.Opcode = "";
        bool tem = false;
        // Polls with a 1 ms sleep and takes one message per pass, so handling runs outside the
        // lock and new messages can be queued meanwhile.
        while (!_tokenPing.IsCancellationRequested)
        {
            try
            {
                Thread.Sleep(1);
                //Processa na fila de mensagens recebida
                tem = false;
                if (Monitor.TryEnter(FilaMsgRecebidas, 30000))
                {
                    try
                    {
                        if (FilaMsgRecebidas.Count > 0)
                        {
                            prot = FilaMsgRecebidas[0];
                            FilaMsgRecebidas.RemoveAt(0);
                            tem = true;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(FilaMsgRecebidas);
                    }
                }
                else
                {
                    LoggerHelper.GeraLog(String.Format("ProcessaMenssagemRecebidas() - Erro de timeout ao acessar a  FilaMsgRecebidas"));
                }

                if (tem)
                {
                    TrataOpcodeRecebido(prot);
                }
            }
            catch (Exception ex)
            {
                // A failure in one message is logged and the loop carries on with the next.
                LoggerHelper.GeraLog(String.Format(ex.Message));
            }
        }
    }

    private void TrataOpcodeRecebido(DadosProntosPTOLEventArgs e)
    {
        // The opcode string is parsed as a number, e.g. "05" becomes 5; only LogClear is acted on,
        // other opcodes are ignored, and a non-numeric opcode throws, which the loop catches and
        // logs.
        if (Convert.ToInt32(e.Opcode) == (int)EnumOpCodeComunicacaoTotem.LogClear)
        {
            LoggerHelper.ApagarListaLog();
        }
    }
    /// <summary>
    /// Envia uma mensagem para o PC DALVITIX
    /// </summary>
    /// <param name="msg">Mensagem a ser enviada</param>
    /// <param name="opCode">Opcode da mensagem</param>
    /// <param name="geraLog">Parametro para exibir logs ou não, TRUE exibe e FALSE não exibe.</param>
    /// <returns></returns>
    public bool EnviaMsgParaDalvitixServer(String msg, EnumOpCodeComunicacaoTotem opCode, bool geraLog)
    {

        bool enviou = false;
        // Sends are serialized across threads; a caller that waits more than 30 seconds for the
        // lock gives up and returns false.
        if (Monitor.TryEnter(lockerEnviaMensagem, 30000))
        {
            try
            {
                var connection = IniciaClient();

                if (connection)
                {
                    // Each char is cast to one byte, keeping its low 8 bits: 'A' (65) stays 65,
                    // while a char above 255 such as U+0141 becomes 0x41.
                    byte[] valores = new byte[msg.Length];
                    int i = 0;
                    foreach (char c in msg.ToCharArray())
                    {
                        valores[i] = (byte)c;
                        i++;
                    }

                    // GeraMensagem fills this buffer, passed by ref, and returns how many bytes to
                    // send; the extra 100 bytes are room beyond the payload for that.
                    byte[] buffer = new byte[msg.Length + 100];
                    // The opcode is written with at least two digits, matching NumBytesOpCode = 2:
                    // a value of 5 becomes "05".
                    protocoloCliente.OpCode = string.Format("{0:00}", (int)opCode);
                    int bufferSize = protocoloCliente.GeraMensagem(valores, ref buffer);

                    // enviou takes the result of Envia, so the method returns true only when this
                    // send succeeded.
                    if (!(enviou = clientTol.Envia(buffer, bufferSize, false, 1024)))
                    {
                        if (geraLog)
                        {
                            LoggerHelper.GeraLog(String.Format("Não foi possível enviar a mensagem"));
                        }
                    }
                }
                else
                {
                    if (geraLog)
                    {
                        LoggerHelper.GeraLog(String.Format("Não foi possível abrir a conexão para envio da mensagem"));
                    }
                }
            }
            catch (Exception ex)
            {
                // With geraLog false, as for keep-alives, every failure here is silent and only
                // the false result reports it.
                if (geraLog)
                {
                    LoggerHelper.GeraLog(String.Format(ex.Message));
                }
            }
            finally
            {
                Monitor.Exit(lockerEnviaMensagem);
            }
        }
        else
        {
            if (geraLog)
            {
                LoggerHelper.GeraLog(String.Format("Erro de timeout para envia mensagem"));
            }
        }

        return enviou;
    }

}
