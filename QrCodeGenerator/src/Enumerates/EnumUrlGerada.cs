/*
 * The two URL origins, numbered 0 and 1, that ReturnApi.urlGerada records.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumUrlGerada
    {
        urlDALVITIX = 0,
        urlCloud = 1
    }
}
