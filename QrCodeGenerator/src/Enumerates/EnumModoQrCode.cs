/*
 * QR code display modes: a single screen (0) or a Mopups popup (1).
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumModoQrCode
    {
        Tela_Unica = 0,
        PopUp_Mopups = 1
    }
}
