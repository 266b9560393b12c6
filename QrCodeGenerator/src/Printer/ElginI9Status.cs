/*
 * Printer status codes: normal 0, print head open 3, no paper feed 7, paper running out 8, and
 * other errors 99.
 */
namespace QrCodeGenerator.Printer
{
    // Valores devolvidos por StatusImpressora (E1_Impressora01).
    public enum ElginI9Status
    {
        PrinterNormal = 0,
        PrintHeadOpen = 3,
        NoPaperFeed = 7,
        PaperRunningOut = 8,
        OthersErros = 99,
    }
}
