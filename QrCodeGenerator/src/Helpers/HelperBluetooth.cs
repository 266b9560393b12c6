/*
 * Asks the user for the app's custom Bluetooth permission and stores the outcome in
 * PermissaoBluetoothOK. The flag keeps the result of the last request and is false after any
 * failure.
 */
using QrCodeGenerator.Printer;

namespace QrCodeGenerator.Helpers
{
    public static class HelperBluetooth
    {
        public static bool PermissaoBluetoothOK { get; private set; }

        public static async Task<bool> RequestBluetooth()
        {
            try
            {
                // The permission check and request run on the main thread, because MAUI's
                // permission requests show UI there.
                var status = await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var atual = await Permissions.CheckStatusAsync<MyBluetoothPermission>();
                    // The request prompt appears only when the permission is not already granted.
                    return atual == PermissionStatus.Granted ? atual : await Permissions.RequestAsync<MyBluetoothPermission>();
                });

                PermissaoBluetoothOK = status == PermissionStatus.Granted;
            }
            catch (Exception e)
            {
                LoggerHelper.GeraLog($"Erro ao solicitar permissão do Bluetooth - {e.Message}");
                PermissaoBluetoothOK = false;
            }

            return PermissaoBluetoothOK;
        }
    }
}
