namespace QrCodeGenerator.Enumerates
{
    public enum EnumModoQrCode
    {
        Placeholder_BrowserPopUps = 0,
        PopUp_Mopups = 1
    }
}
