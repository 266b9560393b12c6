/*
 * Operating system choice, with Android as 0 and Windows as 1.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumSistemaOperacional
    {
        Android = 0,
        Windows = 1
    }
}
