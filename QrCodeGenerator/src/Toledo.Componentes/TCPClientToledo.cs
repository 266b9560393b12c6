/*
 * Handles the raw TCP side of the PTOL channel: received chunks carry no framing. The sender
 * address in each chunk matches what PTOL.TrataDados expects. Abre always closes any earlier
 * connection before opening a new one. The _fechando flag and the reference check in Le keep a
 * deliberate Fecha, or a connection that was replaced, from being reported through OnErroClient.
 * Envia writes synchronously on the caller's thread, while events for incoming data fire on the
 * reader thread.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Toledo.Componentes
{
    /// <summary>
    /// Cliente TCP do canal PTOL: conecta em IP:Porta (após um ping quando UsePing), lê numa thread de fundo e entrega
    /// cada pedaço recebido em OnChegadaDadosTCP; erro de socket ou desconexão do outro lado disparam OnErroClient.
    /// </summary>
    public class TCPClientToledo
    {
        /// <summary>
        /// The same 3-second limit applies to both the ping and the connect.
        /// </summary>
        const int TIMEOUT_CONEXAO = 3000;

        public string IP { get; set; } = "";
        public int Porta { get; set; }
        public bool UsePing { get; set; }
        public TcpClient ClienteTCP { get; private set; }

        public event EventHandler<DadosProtocoloEventArgs> OnChegadaDadosTCP;
        public event EventHandler OnErroClient;

        /// <summary>
        /// Volatile because Fecha sets it on the caller's thread and Le reads it on the reader
        /// thread.
        /// </summary>
        private volatile bool _fechando;

        /// <summary>Abre a conexão e a leitura; lancaExcecao = false devolve false (e dispara OnErroClient) em vez de lançar.</summary>
        public bool Abre(bool lancaExcecao)
        {
            TcpClient cliente = null;
            try
            {
                Fecha();
                // Fecha just set the flag to true, so it is reset here before the new connection
                // starts.
                _fechando = false;
                if (UsePing)
                {
                    using var ping = new Ping();
                    // A failed ping becomes a HostUnreachable SocketException, which the catch
                    // below turns into an error event.
                    if (ping.Send(IP, TIMEOUT_CONEXAO).Status != IPStatus.Success)
                        throw new SocketException((int)SocketError.HostUnreachable);
                }

                cliente = new TcpClient { NoDelay = true };
                // A refused connection makes Wait throw an AggregateException. When lancaExcecao
                // is true, that wrapped exception is what the caller receives.
                if (!cliente.ConnectAsync(IP, Porta).Wait(TIMEOUT_CONEXAO))
                {
                    cliente.Dispose();
                    throw new SocketException((int)SocketError.TimedOut);
                }
                // ClienteTCP is published only after the connection succeeds, so Envia never sees
                // a half-opened client.
                ClienteTCP = cliente;
                // A background thread does not keep the process alive. The reader holds its own
                // reference to the client, so it can tell later whether it was replaced.
                new Thread(() => Le(cliente)) { IsBackground = true, Name = "TCPClientToledo " + IP + ":" + Porta }.Start();
                return true;
            }
            catch (Exception)
            {
                cliente?.Dispose();
                // The error event fires even when the exception is then rethrown.
                OnErroClient?.Invoke(this, EventArgs.Empty);
                if (lancaExcecao) throw;
                return false;
            }
        }

        /// <summary>Envia tamanho bytes de buffer com timeout de envio em ms.</summary>
        public bool Envia(byte[] buffer, int tamanho, bool lancaExcecao, int timeoutMs)
        {
            try
            {
                // Returns false without raising the error event when there is no connection or
                // nothing to send.
                if (ClienteTCP == null || !ClienteTCP.Connected || tamanho <= 0) return false;
                // The send timeout is set again on every call, so each send uses the timeout it
                // was given.
                ClienteTCP.SendTimeout = timeoutMs;
                ClienteTCP.GetStream().Write(buffer, 0, tamanho);
                return true;
            }
            catch (Exception)
            {
                OnErroClient?.Invoke(this, EventArgs.Empty);
                if (lancaExcecao) throw;
                return false;
            }
        }

        public bool Fecha()
        {
            // The flag is set before closing so the reader thread exits without reporting an
            // error. The return value tells whether a connection existed.
            _fechando = true;
            var cliente = ClienteTCP;
            ClienteTCP = null;
            cliente?.Close();
            return cliente != null;
        }

        private void Le(TcpClient cliente)
        {
            // Reads up to 4096 bytes at a time, so a longer message arrives over several events.
            byte[] buffer = new byte[4096];
            string remetente = "";
            try
            {
                // Only the remote address is kept, without the port.
                remetente = ((IPEndPoint)cliente.Client.RemoteEndPoint).Address.ToString();
                var stream = cliente.GetStream();
                int lidos;
                // A read of zero bytes means the peer closed the connection. Each event gets its
                // own copy of the bytes, so handlers may keep it while the buffer is reused.
                // Handlers run on this thread, and an exception in a handler ends the reading.
                while ((lidos = stream.Read(buffer, 0, buffer.Length)) > 0)
                    OnChegadaDadosTCP?.Invoke(this, new DadosProtocoloEventArgs { Dado = buffer.AsSpan(0, lidos).ToArray(), EnderecoRemetente = remetente });
            }
            catch (Exception) { }
            cliente.Close();
            // Reports only an unexpected loss of the current connection. A Fecha call, or a newer
            // Abre that replaced ClienteTCP, stays silent.
            if (!_fechando && ReferenceEquals(ClienteTCP, cliente))
                OnErroClient?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// One received chunk and the IP address of its sender.
    /// </summary>
    public class DadosProtocoloEventArgs : EventArgs
    {
        public byte[] Dado { get; set; }
        public string EnderecoRemetente { get; set; } = "";
    }
}
