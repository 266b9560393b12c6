/*
 * Chooses the control object for a printer type from the ImpressoraAttribute on that enum member.
 * GetPrinter returns null when printing is disabled, the type is None, the printer is Bluetooth
 * but the device has no Bluetooth radio, or no object comes from the attribute. In the Bluetooth
 * case it also raises the static event. VerifyPrinterBluetooth resolves the class name in the
 * attribute within this assembly. Every result is an already-completed task.
 */
using System.Reflection;
using InTheHand.Net.Bluetooth;
using QrCodeGenerator.Attributes;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;

namespace QrCodeGenerator.Printer
{
    public static class PrinterSelector
    {
        public static event ImpressoraNaoEncontradDelegate OnImpressoraBluetoothNaoEncontrada;

        /// <summary>
        /// A value with no named enum member, such as a cast integer, turns into its number text
        /// here. GetField then finds nothing and the method returns null.
        /// </summary>
        private static ImpressoraAttribute ObtemAtributo(EnumTipoImpressora tipo)
        {
            return typeof(EnumTipoImpressora).GetField(tipo.ToString())?.GetCustomAttribute<ImpressoraAttribute>();
        }

        /// <summary>
        /// Retorna a classe de controle da impressora do tipo informado, ou null.
        /// </summary>
        public static Task<TotemPrinter> GetPrinter(EnumTipoImpressora tipo, bool habilitaImpressao)
        {
            if (!habilitaImpressao || tipo == EnumTipoImpressora.None)
            {
                return Task.FromResult<TotemPrinter>(null);
            }

            // The Bluetooth radio is checked before any printer object is built, so a device
            // without Bluetooth gets the event and a log line instead of a printer.
            if (VerifyPrinterBluetooth(tipo) && BluetoothRadio.Default == null)
            {
                LoggerHelper.GeraLog($"Impressora {tipo}: Bluetooth indisponível");
                OnImpressoraBluetoothNaoEncontrada?.Invoke(new ImpressoraNaoEncontradaEventArgs(tipo.GetDescription()));
                return Task.FromResult<TotemPrinter>(null);
            }

            // This is null when the member has no attribute or the attribute yields nothing; that
            // case is logged and null is returned.
            TotemPrinter printer = ObtemAtributo(tipo)?.RecuperaAttribute();

            if (printer == null)
            {
                LoggerHelper.GeraLog($"Impressora {tipo} sem classe de controle");
            }

            return Task.FromResult(printer);
        }

        /// <summary>
        /// Indica se a impressora do tipo informado é Bluetooth.
        /// </summary>
        public static bool VerifyPrinterBluetooth(EnumTipoImpressora tipo)
        {
            string classe = ObtemAtributo(tipo)?.Impressora;
            // Assembly.GetType needs the full type name, namespace included. An unknown name gives
            // null, and the type is then treated as not Bluetooth.
            Type tipoClasse = classe == null ? null : typeof(PrinterSelector).Assembly.GetType(classe);
            return tipoClasse != null && tipoClasse.IsAssignableTo(typeof(TotemPrinterBluetooth));
        }
    }
}
