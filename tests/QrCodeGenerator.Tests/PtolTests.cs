/*
 * Checks two PTOL framing cases with encryption, a 2-byte opcode and binary data turned on. In the
 * first, a frame built with another key is dropped, while the valid frame after it in the same
 * buffer is still delivered. In the second, a frame split across two TrataDados calls is held
 * until complete. Valid frames reach the test through OnMensagemPTOLValida into a list.
 */
using System.Collections.Generic;
using System.Text;
using Toledo.Componentes;
using Xunit;

namespace QrCodeGenerator.Tests;

// The PTOL frame rules (see the header of Toledo.Componentes.PTOL), as the totem and the server use them.
public class PtolTests
{
    private static PTOL Protocolo(string chave, List<DadosProntosPTOLEventArgs> recebidas)
    {
        var p = new PTOL { ComCriptografia = true, NumBytesOpCode = 2, PossuiDadosBinarios = true, Chave = chave };
        p.OnMensagemPTOLValida += (s, e) => recebidas.Add(e);
        return p;
    }

    private static byte[] Quadro(PTOL p, string opCode, string dados)
    {
        // 100 spare bytes leave room for the framing around the data; GeraMensagem returns the
        // real length, which must be positive.
        byte[] buffer = new byte[dados.Length + 100];
        p.OpCode = opCode;
        int tamanho = p.GeraMensagem(Encoding.Latin1.GetBytes(dados), ref buffer);
        Assert.True(tamanho > 0);
        // Trims the buffer to the bytes GeraMensagem actually wrote.
        return buffer[..tamanho];
    }

    [Fact]
    public void Quadro_com_chave_errada_e_recusado_e_o_seguinte_e_lido()
    {
        var recebidas = new List<DadosProntosPTOLEventArgs>();
        byte[] outraChave = Quadro(Protocolo("XXXX", new()), "02", "");
        var p = Protocolo("T0L3", recebidas);

        // Both frames arrive in one read, the rejected one first.
        p.TrataDados([.. outraChave, .. Quadro(p, "01", "")], "127.0.0.1");

        Assert.Equal("01", Assert.Single(recebidas).Opcode);
    }

    [Fact]
    public void Quadro_partido_em_duas_leituras_ainda_e_lido()
    {
        var recebidas = new List<DadosProntosPTOLEventArgs>();
        var p = Protocolo("T0L3", recebidas);
        // STX, ETX and NUL inside the data check that binary content is not taken as frame
        // boundaries.
        byte[] quadro = Quadro(p, "02", "a\u0002b\u0003c\0"); // dados binários: STX/ETX dentro dos dados

        // The first 5 bytes alone are an incomplete frame, so nothing may be delivered yet.
        p.TrataDados(quadro[..5], "127.0.0.1");
        Assert.Empty(recebidas);
        p.TrataDados(quadro[5..], "127.0.0.1");

        var msg = Assert.Single(recebidas);
        Assert.Equal("02", msg.Opcode);
        Assert.Equal("a\u0002b\u0003c\0", Encoding.Latin1.GetString(msg.Dados));
    }
}
