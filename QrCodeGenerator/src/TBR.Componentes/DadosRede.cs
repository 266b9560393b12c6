namespace TBR.Componentes.Localizacao
{
    /// <summary>
    /// Endereços do serviço de lista de lojas do DALVITIX 7. UrlSite é o endereço do servidor ("host:porta" ou
    /// "http://host:porta[/]"); ObtemDadosSessaoInfinita fixa a base da sessão a partir dele e as rotas ficam sob
    /// {base}/IntegracaoTotem/.
    /// </summary>
    public static class DadosRede
    {
        public const string ROTA_LISTA_LOJAS = "IntegracaoTotem/ObtemListaLojas";
        public const string ROTA_LISTA_LOJAS_V2 = "IntegracaoTotem/ObtemListaLojasV2";

        private static string _base = "";

        public static string UrlSite { get; set; } = "";

        public static void ObtemDadosSessaoInfinita()
        {
            string url = (UrlSite ?? "").Trim().TrimEnd('/');
            if (url.Length > 0 && !url.Contains("://")) url = "http://" + url;
            _base = url;
        }

        public static string ObtemURLListaLojas() => $"{_base}/{ROTA_LISTA_LOJAS}";

        public static string ObtemURLListaLojasV2() => $"{_base}/{ROTA_LISTA_LOJAS_V2}";
    }
}
