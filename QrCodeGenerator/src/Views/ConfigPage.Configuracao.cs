/*
 * Static configuration helpers. The proxy lookup uses the in-memory configuration, or reads it
 * from the database without caching it when that copy is unset. It gives null unless a proxy is
 * enabled and filled in. Saving writes through the DAO and then points both cached copies at the
 * stored result.
 */
using System.Net;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;

namespace QrCodeGenerator.Views;

public partial class ConfigPage
{
    #region Configuracao
    public static async Task<IWebProxy> GetUsuarioConfiguraoProxyAsync(string url)
    {
        var config = VariaveisShared.ConfiguracaoModel;
        if (config == null)
        {
            using var dao = new DbConfiguracaoDAO();
            config = await dao.ObtemConfiguracaoAsync();
        }

        if (config == null || !config.ProxyHabilitado || string.IsNullOrWhiteSpace(config.Proxy))
            return null;

        var endereco = new UriBuilder(config.Proxy.Contains("://") ? config.Proxy.Trim() : "http://" + config.Proxy.Trim());
        if (int.TryParse(config.ProxyPort, out var porta))
            endereco.Port = porta;

        return new WebProxy(endereco.Uri);
    }

    public static async Task SalvaConfiguracao(ConfiguracaoModel config)
    {
        using var dao = new DbConfiguracaoDAO();
        await dao.SaveConfiguracaoAsync(config);

        // The saved row is read back so the caches hold what the database stored; a null read
        // caches the given object instead.
        var salva = await dao.ObtemConfiguracaoAsync();
        VariaveisShared.ConfiguracaoModel = salva ?? config;
        DbConfiguracaoDAO.Configuracao = VariaveisShared.ConfiguracaoModel;
    }
    #endregion
}
