/*
 * Cloud environments: production, development and homolog, numbered 0 to 2.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumTipoUrlCloud
    {
        Producao = 0,
        Desenvolvimento = 1,
        Homolog = 2
    }
}
