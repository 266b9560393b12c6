using System;
using System.Collections.Generic;
using System.Text;
using Emb;

namespace Toledo.Componentes
{
    /// <summary>
    /// PTOL: protocolo de quadros do canal TCP entre o totem e o DALVITIX 7.
    ///
    /// Quadro:  STX (0x02) | TAM (2 bytes, big-endian) | CORPO | ETX (0x03) | BCC
    ///   TAM   = tamanho do CORPO na linha. Existe quando PossuiDadosBinarios ou ComCriptografia; sem ele (dados texto)
    ///           o quadro termina no primeiro ETX, logo os dados não podem conter STX/ETX.
    ///   CORPO = OpCode (NumBytesOpCode caracteres ASCII) + dados, sem criptografia.
    ///           Com ComCriptografia: P = [n alto, n baixo] + OpCode + dados, completado com zeros até múltiplo de 8
    ///           (n = tamanho de OpCode + dados); CORPO = Emb.Cipher.CriptografaMensagem(chave, P) = bloco de verificação
    ///           cifrado (8 bytes) + P cifrado, portanto 8 + múltiplo de 8 bytes. A chave são os 4 primeiros caracteres de
    ///           Chave (Latin-1, completados com '0'). P maior que StaticSettings.MAX_BUFFER_ENCRYPTION_SIZE não é gerado
    ///           (GeraMensagem devolve 0) e, recebido, é descartado.
    ///   BCC   = XOR de TAM, CORPO e ETX.
    /// TrataDados guarda por remetente os bytes de um quadro incompleto e junta-os ao próximo pedaço; bytes antes do STX
    /// são ignorados; um quadro com ETX, BCC, tamanho ou verificação da criptografia (chave errada) inválidos é descartado
    /// e a busca continua no byte seguinte. Cada quadro válido dispara OnMensagemPTOLValida uma vez.
    /// </summary>
    public class PTOL
    {
        const byte STX = 0x02, ETX = 0x03;

        public string OpCode { get; set; } = "";
        public int NumBytesOpCode { get; set; } = 2;
        public bool ComCriptografia { get; set; }
        public string Chave { get; set; } = "";
        public bool PossuiDadosBinarios { get; set; }

        public event EventHandler<DadosProntosPTOLEventArgs> OnMensagemPTOLValida;

        private readonly Dictionary<string, List<byte>> _pendentes = new Dictionary<string, List<byte>>();
        private readonly Cipher _cipher = new Cipher();

        private bool ComTamanho => PossuiDadosBinarios || ComCriptografia;

        /// <summary>Monta o quadro de OpCode + dados em buffer (aumentado quando preciso); devolve o tamanho, 0 se não gerou.</summary>
        public int GeraMensagem(byte[] dados, ref byte[] buffer)
        {
            dados ??= Array.Empty<byte>();
            // The OpCode is left-padded with '0' and cut to NumBytesOpCode. With 2, "7" becomes
            // "07" and "123" becomes "12".
            byte[] op = Encoding.Latin1.GetBytes((OpCode ?? "").PadLeft(NumBytesOpCode, '0').Substring(0, NumBytesOpCode));
            byte[] corpo = new byte[op.Length + dados.Length];
            op.CopyTo(corpo, 0);
            dados.CopyTo(corpo, op.Length);

            if (ComCriptografia)
            {
                // For example, a 2-byte OpCode plus 5 data bytes gives a body of 7. Adding the 2
                // length bytes makes 9, which rounds up to 16.
                byte[] p = new byte[(corpo.Length + 2 + 7) / 8 * 8];
                // The limit applies to padded P. This matches the receive-side check tamCorpo - 8.
                if (p.Length > StaticSettings.MAX_BUFFER_ENCRYPTION_SIZE) return 0;
                p[0] = (byte)(corpo.Length >> 8);
                p[1] = (byte)corpo.Length;
                corpo.CopyTo(p, 2);
                corpo = Cifra(p, true);
            }
            else if (!ComTamanho && Array.Exists(corpo, b => b == STX || b == ETX)) return 0;
            // TAM has only 16 bits.
            if (corpo.Length > ushort.MaxValue) return 0;

            // 5 = STX + two TAM bytes + ETX + BCC. Without TAM it is 3.
            int tamanho = corpo.Length + (ComTamanho ? 5 : 3);
            if (buffer == null || buffer.Length < tamanho) buffer = new byte[tamanho];
            int i = 0;
            buffer[i++] = STX;
            if (ComTamanho)
            {
                buffer[i++] = (byte)(corpo.Length >> 8);
                buffer[i++] = (byte)corpo.Length;
            }
            corpo.CopyTo(buffer, i);
            i += corpo.Length;
            buffer[i++] = ETX;
            // BCC starts after STX and includes ETX.
            buffer[i] = Bcc(buffer, 1, i);
            return tamanho;
        }

        /// <summary>Recebe um pedaço do fluxo de um remetente e dispara OnMensagemPTOLValida para cada quadro completo e válido.</summary>
        public void TrataDados(byte[] dado, string enderecoRemetente)
        {
            var prontos = new List<DadosProntosPTOLEventArgs>();
            lock (_pendentes)
            {
                // A null sender shares the "" buffer with an empty one.
                if (!_pendentes.TryGetValue(enderecoRemetente ?? "", out var buf))
                    _pendentes[enderecoRemetente ?? ""] = buf = new List<byte>();
                if (dado != null) buf.AddRange(dado);

                while (true)
                {
                    int inicio = buf.IndexOf(STX);
                    // With no STX no frame can start in the buffer, so it is discarded whole.
                    if (inicio < 0) { buf.Clear(); break; }
                    if (inicio > 0) buf.RemoveRange(0, inicio);

                    int tamCorpo, offCorpo;
                    if (ComTamanho)
                    {
                        // Wait for STX and both TAM bytes.
                        if (buf.Count < 3) break;
                        tamCorpo = (buf[1] << 8) | buf[2];
                        offCorpo = 3;
                        // An encrypted body is an 8-byte check block plus at least one 8-byte
                        // block of P, so these sizes cannot be valid. Only this STX is dropped,
                        // since it may have been a data byte.
                        if (ComCriptografia && (tamCorpo < 16 || tamCorpo % 8 != 0 || tamCorpo - 8 > StaticSettings.MAX_BUFFER_ENCRYPTION_SIZE))
                        {
                            buf.RemoveAt(0);
                            continue;
                        }
                    }
                    else
                    {
                        int etx = buf.IndexOf(ETX);
                        if (etx < 0) break;
                        // The body runs from after STX to before the first ETX. Total = etx + 2,
                        // covering ETX and BCC.
                        tamCorpo = etx - 1;
                        offCorpo = 1;
                    }
                    int total = offCorpo + tamCorpo + 2;
                    // An incomplete frame stays buffered until the next chunk from the same
                    // sender.
                    if (buf.Count < total) break;

                    byte[] quadro = buf.GetRange(0, total).ToArray();
                    var msg = quadro[total - 2] == ETX && quadro[total - 1] == Bcc(quadro, 1, total - 1)
                        ? Interpreta(quadro.AsSpan(offCorpo, tamCorpo).ToArray()) : null;
                    if (msg == null)
                    {
                        // Only the STX is dropped, so a real frame that starts inside the rejected
                        // bytes is still found.
                        buf.RemoveAt(0);
                        continue;
                    }
                    buf.RemoveRange(0, total);
                    prontos.Add(msg);
                }
            }
            // Handlers run after the lock is released, so a slow handler does not hold up chunks
            // fed from other threads.
            foreach (var msg in prontos) OnMensagemPTOLValida?.Invoke(this, msg);
        }

        private DadosProntosPTOLEventArgs Interpreta(byte[] corpo)
        {
            if (ComCriptografia)
            {
                byte[] p = Cifra(corpo, false);
                if (p == null) return null;
                // n is the length of OpCode + data inside P. The rest of P is zero padding, so n
                // must cover the OpCode and fit in P.
                int n = (p[0] << 8) | p[1];
                if (n < NumBytesOpCode || n + 2 > p.Length) return null;
                corpo = p.AsSpan(2, n).ToArray();
            }
            if (corpo.Length < NumBytesOpCode) return null;
            return new DadosProntosPTOLEventArgs
            {
                Opcode = Encoding.Latin1.GetString(corpo, 0, NumBytesOpCode),
                Dados = corpo.AsSpan(NumBytesOpCode).ToArray()
            };
        }

        private unsafe byte[] Cifra(byte[] origem, bool criptografa)
        {
            // The key is the first 4 characters of Chave, padded with '0', so "ab" becomes "ab00".
            byte[] chave = Encoding.Latin1.GetBytes((Chave ?? "").PadRight(4, '0').Substring(0, 4));
            // Encrypting adds the 8-byte check block and decrypting removes it. The receive checks
            // guarantee at least 16 bytes here.
            byte[] destino = new byte[criptografa ? origem.Length + 8 : origem.Length - 8];
            fixed (byte* k = chave, o = origem, d = destino)
            {
                if (criptografa)
                    _cipher.CriptografaMensagem(k, o, d, origem.Length);
                else if (_cipher.DesCriptografaMensagem(k, o, d, origem.Length) != 1)
                    return null;
            }
            return destino;
        }

        private static byte Bcc(byte[] dados, int de, int ate)
        {
            byte bcc = 0;
            for (int i = de; i < ate; i++) bcc ^= dados[i];
            return bcc;
        }
    }

    public static class StaticSettings
    {
        /// <summary>
        /// Mutable and shared by every PTOL instance. Changing it moves both the send and the
        /// receive limits.
        /// </summary>
        public static int MAX_BUFFER_ENCRYPTION_SIZE = 512;
    }

    public class DadosProntosPTOLEventArgs : EventArgs
    {
        public string Opcode { get; set; } = "";
        public byte[] Dados { get; set; } = Array.Empty<byte>();
    }
}
