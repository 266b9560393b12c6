/*
 * Event arguments that carry a list of store names through a getter-only property. The list
 * instance passed in is kept as it is, not copied.
 */
namespace QrCodeGenerator.MopupsTotem
{
    public class LojaProcuradaEventArgs : EventArgs
    {
        private List<string> _lojas;
        public List<string> Lojas
        {
            get { return _lojas; }
        }

        public LojaProcuradaEventArgs(List<string> lojas)
        {
            _lojas = lojas;
        }
    }
}
