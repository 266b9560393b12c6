/*
 * Event data carrying a list of TSCanInfo items, stored as given and read through ScanDalvitix.
 */
namespace QrCodeGenerator.MopupsTotem
{
    public class ScanDalvitixEventArgs : EventArgs
    {
        private List<TSCanInfo> lista;
        public List<TSCanInfo> ScanDalvitix
        {
            get { return lista; }
        }

        public ScanDalvitixEventArgs(List<TSCanInfo> _lista)
        {
            lista = _lista;
        }
    }
}
