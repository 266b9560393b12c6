namespace QrCodeGenerator.Helpers
{
    public class ElementoCopia
    {

        /// <summary>
        /// Takes the original first, then the copy; neither argument is checked for null.
        /// </summary>
        public ElementoCopia(Element _original, Element _copia)
        {
            Clone_Elemento = _copia;
            Elemento_Original = _original;
        }

        /// <summary>
        /// O elemento Visual que esta sendo copiado
        /// </summary>
        public Element Clone_Elemento { get; set; }

        /// <summary>
        /// O elemento original
        /// </summary>
        public Element Elemento_Original { get; set; }

    }
}
