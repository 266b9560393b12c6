namespace QrCodeGenerator.Printer
{
    // A impressora recebe o QR Code como imagem PNG em base64, em vez do conteúdo (URL).
    public interface IQrCodeAsBMP
    {
    }
}
