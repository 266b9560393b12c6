/*
 * Four font size steps, from Pequeno (0) to MuitoGrande (3).
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumTamanhoFontes
    {
        Pequeno = 0,
        Medio = 1,
        Grande = 2,
        MuitoGrande = 3
    }
}
