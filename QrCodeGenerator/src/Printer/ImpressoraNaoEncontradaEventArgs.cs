/*
 * Event data holding one read-only string, supplied through the constructor and never changed
 * afterwards.
 */
using System;

namespace QrCodeGenerator.Printer
{
    public class ImpressoraNaoEncontradaEventArgs : EventArgs
    {
        private string _impressoraNaoEncontrada;
        public string ImpressoraNaoEncontrada
        {
            get { return _impressoraNaoEncontrada; }
        }
        public ImpressoraNaoEncontradaEventArgs(string impressoraNaoEncontrada):base()
        {
            _impressoraNaoEncontrada = impressoraNaoEncontrada;
        }
    }
}
