/*
 * Sends a discovery request over UDP as soon as a TSCanReaderDalvitix is built, then collects the
 * replies into a list of TSCanInfo that can be searched by name. The constructor does all the work
 * synchronously. It sends one request, then runs a number of passes, each of which waits about one
 * second and drains every datagram waiting on the socket. Each reply is parsed from fixed-width
 * text, and duplicates are dropped before the socket is closed. The socket lives in a static
 * field, so it is shared by every instance.
 */
using QrCodeGenerator.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Net;
using System.Net.Sockets;
using static QrCodeGenerator.TSCanReaderDalvitix;

namespace QrCodeGenerator
{

    internal class TSCanReaderDalvitix
    {
        private static bool mensagemSolicitada;
        private static System.Net.Sockets.UdpClient? socketUdp = null;
        private bool cancelar = false;

        public List<TSCanInfo> produtos { get; set; }

        /// <summary>
        /// Blocks the caller for roughly interacoes seconds, so with the default of 3 it blocks for
        /// about three seconds.
        /// </summary>
        public TSCanReaderDalvitix(int interacoes = 3)
        {
            IniciaLeituraDadosTScan(interacoes);
        }

        ~TSCanReaderDalvitix()
        {
            cancelar = true;
        }

        /// <summary>
        /// Compares names after trimming and upper-casing both sides, so " caixa " matches "CAIXA".
        /// Returns null when no replies were collected.
        /// </summary>
        public TSCanInfo? ObtemPrimeiroProdutoEncontradoPeloNome(string nomeProduto)
        {
            if (produtos == null || produtos.Count == 0)
            {
                return null;
            }
            return produtos.Find(x => (x.Nome.Trim().ToUpper() == nomeProduto.Trim().ToUpper()));
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing was collected, so callers must check for
        /// null.
        /// </summary>
        public List<TSCanInfo> ObtemProdutosPeloNome(string nomeProduto)
        {
            if (produtos == null || produtos.Count == 0)
            {
                return null;
            }
            return produtos.FindAll(x => (x.Nome.Trim().ToUpper() == nomeProduto.Trim().ToUpper()));
        }
        private void IniciaLeituraDadosTScan(int interacoes)
        {
            produtos = new List<TSCanInfo>();
            socketUdp = new UdpClient
            {
                EnableBroadcast = true,
                ExclusiveAddressUse = false
            };
            try
            {
                SolicitaDadosTSCan();
                // Zero or negative counts still give one read pass.
                if (interacoes <= 1) interacoes = 1;

                for (int i = 0; i < interacoes; i++)
                {
                    EsperaSegura(CONSTANTES.TEMPO_ESPERA_DEFAULT_PROTOCOLO_UDP);
                    LeDadosTScan();
                }
            }
            finally
            {
                // Runs even if a read throws, so the socket is released after the last pass.
                socketUdp.Close();
            }
        }

        private void LeDadosTScan()
        {
            try
            {
                // Reads only what has already arrived. A reply that fails to parse throws out of
                // this loop, and any datagrams still queued behind it are left for the next pass.
                while (socketUdp.Available > 0)
                {
                    var ep = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                    var buffer = new byte[CONSTANTES.MAX_BUFFER_COMMUNICATION_SIZE];
                    buffer = socketUdp.Receive(ref ep);

                    string bufferString = System.Text.Encoding.Default.GetString(buffer);
                    var tSCanInfo = new TSCanInfo(bufferString)
                    {
                        HostDoEnvio = ep.Address
                    };

                    // Keeps one entry per reported IP, name and version. Repeat replies seen
                    // across passes are therefore ignored.
                    if (!produtos.Exists(p => p.IP.Equals(tSCanInfo.IP) && p.Nome == tSCanInfo.Nome && p.Versao == tSCanInfo.Versao)) produtos.Add(tSCanInfo);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Erro na leitura de dados TScan - StackTrace: {ex.StackTrace}");
            }
        }

        private void SolicitaDadosTSCan()
        {
            try
            {
                // Builds the 13-byte ASCII request "?XERIF", a NUL byte, then "?TSCAN".
                string solicita = CONSTANTES.ASSINATURA_XERIF_UDP + CONSTANTES.CARACTERE_NULO + CONSTANTES.ASSINATURA_TSCAN_UDP;
                var bytes = System.Text.Encoding.ASCII.GetBytes(solicita);
                // Destino da descoberta: TOTEM_DESCOBERTA_UDP ("ip" ou "ip:porta"), por padrão o broadcast.
                var destino = IPEndPoint.Parse(Environment.GetEnvironmentVariable("TOTEM_DESCOBERTA_UDP") ?? "255.255.255.255");
                socketUdp.Send(bytes, bytes.Length, new System.Net.IPEndPoint(destino.Address, destino.Port == 0 ? CONSTANTES.PORTA_TSCAN : destino.Port));
            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Erro ao solicitar dados TSCan - StackTrace: {ex.StackTrace}");
            }
        }

        private void EsperaSegura(int tempoDeEspera)
        {
            int intervalo = 10;
            // Splits the wait into 10 ms sleeps, so 1000 ms becomes 100 sleeps, and checks
            // cancelar between them.
            int interacoes = (int)(tempoDeEspera / (float)intervalo);
            for (int i = 0; i < interacoes && !cancelar; i++)
                System.Threading.Thread.Sleep(intervalo);
        }

        public struct CONSTANTES
        {
            public const int PORTA_TSCAN = 8890;
            public const int MAX_BUFFER_COMMUNICATION_SIZE = 4096;
            public const string ASSINATURA_XERIF_UDP = "?XERIF";
            public const string ASSINATURA_TSCAN_UDP = "?TSCAN";
            public const char CARACTERE_NULO = '\0';
            public const int TEMPO_ESPERA_DEFAULT_PROTOCOLO_UDP = 1000;
        }
    }

    public class TSCanInfo
    {
       
       const string AssinaturaTSCAN  = "?TSCAN";

        public TSCanInfo(String cadeiaCaracteres)
        {
            // Replies must start with the signature and hold at least 38 characters. Shorter or
            // unsigned text throws a FormatException, which the reader catches and logs.
            if (!cadeiaCaracteres.StartsWith(AssinaturaTSCAN) || cadeiaCaracteres.Length < 38)
            {
                throw new FormatException("Formato da cadeia de caracteres do TSCAN é inválida!");
            }

            // Fixed layout: IP in characters 6–20, name in 22–31, version in 32–37. Character 21
            // is skipped.
            string strIP = cadeiaCaracteres.Substring(6, 15).Trim();
            string strNome = cadeiaCaracteres.Substring(22, 10).Trim();
            string strVersão = cadeiaCaracteres.Substring(32, 6).Trim();
            IP = IPAddress.Parse(strIP);
            Nome = strNome.Trim();
            Versao = strVersão.Trim();
        }
      
        public TSCanInfo(String ip, string nome, string versao)
        {
            IP = IPAddress.Parse(ip);
            Nome = nome.Trim();
            Versao = versao.Trim();
        }

        public override string ToString()
        {
            return string.Format("(IP do Socket: {0} Nome: {1}, Ip:{2}, Versão:{3})", HostDoEnvio?.ToString(), Nome, IP.ToString(), Versao);
        }
        public IPAddress HostDoEnvio { get; set; }
        public IPAddress IP { get; set; }
        public string Nome { get; set; }
        public string Versao { get; set; }
    }
}
