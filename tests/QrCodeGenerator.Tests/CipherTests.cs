/*
 * Runs a fixed 32-byte message through Cipher using pinned pointers. The tests check that
 * CriptografaMensagem yields 8 more bytes than it was given, that DesCriptografaMensagem returns 1
 * for the right key and 0 for another, and that DesCriptografaMensagem2 and the single-block pair
 * restore their input.
 */
using System.Text;
using Emb;
using Xunit;

namespace QrCodeGenerator.Tests;

// The block cipher of Emb: the encryption that the PTOL protocol uses.
public unsafe class CipherTests
{
    private static readonly byte[] Mensagem = Encoding.ASCII.GetBytes("Senha 0042 emitida no totem 01.."); // 4 blocks of 8

    [Fact]
    public void CriptografaMensagem_com_a_mesma_chave_devolve_a_mensagem_e_outra_chave_e_recusada()
    {
        var cipher = new Cipher();
        byte[] chave = Encoding.ASCII.GetBytes("AB12");
        byte[] outraChave = Encoding.ASCII.GetBytes("AB13");
        // Sized for the length the call returns: a 32-byte message comes back as 40 bytes.
        byte[] cifrada = new byte[Mensagem.Length + 8];
        byte[] decifrada = new byte[Mensagem.Length];
        int tamanho, confere, confereOutra;

        // The pointers are valid only inside this block, so every Cipher call that reads or writes
        // these arrays happens here.
        fixed (byte* k = chave, k2 = outraChave, ori = Mensagem, des = cifrada, volta = decifrada)
        {
            tamanho = cipher.CriptografaMensagem(k, ori, des, Mensagem.Length);
            // The wrong key runs first into the same output buffer, so the right-key call
            // overwrites it and the final equality checks only the right-key result.
            confereOutra = cipher.DesCriptografaMensagem(k2, des, volta, tamanho);
            confere = cipher.DesCriptografaMensagem(k, des, volta, tamanho);
        }

        Assert.Equal(Mensagem.Length + 8, tamanho);
        Assert.NotEqual(Mensagem, cifrada[8..]);
        Assert.Equal(0, confereOutra);
        Assert.Equal(1, confere);
        Assert.Equal(Mensagem, decifrada);
    }

    [Fact]
    public void DesCriptografaMensagem2_e_bloco_de_chave_fixa_fazem_a_volta()
    {
        var cipher = new Cipher();
        byte[] chave = Encoding.ASCII.GetBytes("AB12");
        byte[] cifrada = new byte[Mensagem.Length + 8];
        byte[] todos = new byte[Mensagem.Length + 8];
        byte[] bloco = Encoding.ASCII.GetBytes("12345678");
        byte[] blocoCifrado = new byte[8];
        byte[] blocoDecifrado = new byte[8];

        fixed (byte* k = chave, ori = Mensagem, des = cifrada, volta = todos,
               b = bloco, bc = blocoCifrado, bd = blocoDecifrado)
        {
            int tamanho = cipher.CriptografaMensagem(k, ori, des, Mensagem.Length);
            // Unlike the checking variant, this one writes all 40 bytes: a constant first block,
            // then the 32 message bytes.
            cipher.DesCriptografaMensagem2(k, des, volta, tamanho);
            cipher.Criptografar(b, bc);
            cipher.Descriptografar(bc, bd);
        }

        Assert.Equal("1E@E7DST", Encoding.ASCII.GetString(todos, 0, 8));
        Assert.Equal(Mensagem, todos[8..]);
        Assert.NotEqual(bloco, blocoCifrado);
        Assert.Equal(bloco, blocoDecifrado);
    }
}
