/*
 * ESC/POS connection kinds: network (0) or serial (1).
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumTipoConexaoESCPOS
    {
        Rede = 0,
        Serial = 1
    }
}
