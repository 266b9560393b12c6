/*
 * Three service kinds, Normal, Preferencial and Preferencial_Mais, numbered 0 to 2.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumTipoAtendimento
    {
        Normal = 0,
        Preferencial = 1,
        Preferencial_Mais = 2
    }
}
