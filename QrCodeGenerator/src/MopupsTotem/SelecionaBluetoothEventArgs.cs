/*
 * Event data carrying the selected Bluetooth entry as a string, set once in the constructor and
 * read-only afterwards.
 */
namespace QrCodeGenerator.MopupsTotem
{
    public class SelecionaBluetoothEventArgs : EventArgs
    {
        private string _bluetoothSelecionado;
        public string BluetoothSelecionado
        {
            get { return _bluetoothSelecionado; }
        }

        public SelecionaBluetoothEventArgs(string bluetoothSelecionado)
        {
            _bluetoothSelecionado = bluetoothSelecionado;
        }
    }
}
