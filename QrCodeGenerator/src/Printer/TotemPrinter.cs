/*
 * Base contract for totem printers, where every default does nothing. Connecting, verifying and
 * printing report false, ComandoStatus returns null, and interpreting the status and Dispose are
 * no-ops. A subclass overrides only what its printer supports.
 */
namespace QrCodeGenerator.Printer
{
    public abstract class TotemPrinter : IDisposable
    {
        #region "Variáveis de classe"

        /// <summary>
        /// Subclasses switch status polling on with this flag; TotemPrinterBluetooth's send loop
        /// queries the printer only while it is true.
        /// </summary>
        protected bool _getStatus = false;

        #endregion

        #region "Métodos da impressora"

        public virtual Task<bool> Connect() => Task.FromResult(false);

        public virtual Task<bool> VerifyConnection() => Task.FromResult(false);

        public virtual Task<bool> PrintSenhaAlnolorBrasil(string senha, string conteudoQrCode, string dateTimeSenha) => Task.FromResult(false);

        public virtual byte[] ComandoStatus() => null;

        public virtual void InterpretaComandoStatus(byte[] resposta) { }

        public virtual void Dispose() { }

        #endregion
    }
}
