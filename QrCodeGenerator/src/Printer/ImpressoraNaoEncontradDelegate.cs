/*
 * Delegate type taking one ImpressoraNaoEncontradaEventArgs and returning nothing.
 */
namespace QrCodeGenerator.Printer
{
    public delegate void ImpressoraNaoEncontradDelegate(ImpressoraNaoEncontradaEventArgs _args);
}
