/*
 * Three delegate types, each taking one event-args object and returning nothing.
 */
namespace QrCodeGenerator.MopupsTotem
{
    public delegate void LojaProcuradaDelegate(LojaProcuradaEventArgs _args);
    public delegate void SelecionaBluetootDelegate(SelecionaBluetoothEventArgs _args);
    public delegate void ScanDalvitixDelegate(ScanDalvitixEventArgs _args);
}
