/*
 * Enumerates the printer choices. Each member except None has an Impressora attribute holding a
 * fully qualified class name and a Description display text. Compatibility markers tag each member
 * for Android, Windows or both. Values are implicit, 0 for None through 9 for the last member, so
 * inserting a member renumbers every one after it.
 */
using QrCodeGenerator.Attributes;
using System.ComponentModel;

namespace QrCodeGenerator.Enumerates
{
    public enum EnumTipoImpressora
    {
        /// <summary>
        /// None has only the two compatibility markers, with no Impressora or Description
        /// attribute.
        /// </summary>
        [Compativel_Android]
        [Compativel_Windows]
        None,

        [Compativel_Android]
        [Impressora("QrCodeGenerator.Printer.IminPrinter")]
        [Description("Imin Printer")]
        IminPrinter,

        [Compativel_Android]
        [Compativel_Windows]
        [Impressora("QrCodeGenerator.Printer.FujitsuFTP62HWSL001")]
        [Description("Fujitsu FTP62HWSL001")]
        FujitsuFTP62HWSL001,

        [Compativel_Android]
        [Compativel_Windows]
        [Impressora("QrCodeGenerator.Printer.HoneywellRP4B")]
        [Description("Honeywell RP4B")]
        HoneywellRP4B,

        [Compativel_Android]
        [Compativel_Windows]
        [Impressora("QrCodeGenerator.Printer.ElginI9")]
        [Description("Elgin I9")]
        ElginI9,

        /// <summary>
        /// This member and the second one are marked for Android only, and the next one for Windows
        /// only. The others carry both markers.
        /// </summary>
        [Compativel_Android]
        [Impressora("QrCodeGenerator.Printer.ElginMiniPdvM10")]
        [Description("Elgin Mini PDV M10")]
        ElginMiniPdv10,

        [Compativel_Windows]
        [Impressora("QrCodeGenerator.Printer.HistoneHK528")]
        [Description("PDV Prix Single")]
        PDV_Prix_Single,

        [Compativel_Android]
        [Compativel_Windows]
        [Impressora("QrCodeGenerator.Printer.ESCPOSUSBPrinter")]
        [Description("ESC POS USB")]
        ESC_POS_USB,

        [Compativel_Android]
        [Compativel_Windows]
        [Impressora("QrCodeGenerator.Printer.ESCPOSBluetoothPrinter")]
        [Description("ESC POS Bluetooth")]
        ESC_POS_Bluetooth,

        [Compativel_Android]
        [Compativel_Windows]
        [Impressora("QrCodeGenerator.Printer.ESCPOSPrinter")]
        [Description("ESC POS Serial/Rede")]
        ESC_POS
    }
}
