namespace QrCodeGenerator
{
    public static class InfoVersao
    {
        /// <summary>
        /// Three fields only, major.minor.build; the revision is dropped.
        /// </summary>
        public static string Versao => typeof(InfoVersao).Assembly.GetName().Version.ToString(3);
    }
}
