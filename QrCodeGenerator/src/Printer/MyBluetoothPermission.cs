/*
 * Subclass that adds no members to MAUI's BasePlatformPermission.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui;

namespace QrCodeGenerator.Printer
{
    internal class MyBluetoothPermission : Permissions.BasePlatformPermission
    {

    }
}
