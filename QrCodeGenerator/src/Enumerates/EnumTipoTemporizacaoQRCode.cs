/*
 * QR code timing modes: Default (0) or Tempo (1).
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumTipoTemporizacaoQRCode
    {
        Default = 0,
        Tempo = 1
    }
}
