/*
 * Operation codes for totem messages: keep-alive is 1 and log clear is 2.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumOpCodeComunicacaoTotem
    {
        KeepAlive = 1,
        LogClear = 2
    }
}
