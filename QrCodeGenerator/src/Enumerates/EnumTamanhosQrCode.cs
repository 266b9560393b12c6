/*
 * Three QR code sizes, small, medium and large, numbered 0 to 2.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumTamanhosQrCode
    {
        QrCodePequeno = 0,
        QrCodeMedio = 1,
        QrCodeGrande = 2
    }
}
