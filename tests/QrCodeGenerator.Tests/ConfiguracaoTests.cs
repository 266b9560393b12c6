/*
 * Checks the settings store against a fresh temporary app-data folder. The DAO starts with no row.
 * SalvaValoresDefault writes one row of defaults and creates the database file.
 * ConfigPage.SalvaConfiguracao then overwrites that same row and also refreshes the in-memory copy
 * in VariaveisShared. The class belongs to the AppDataDirectory collection because every class
 * there repoints the static FileSystem.AppDataDirectory.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using QrCodeGenerator.Views;
using SQLite;
using Xunit;

namespace QrCodeGenerator.Tests;

// The settings store (tbConfiguracao in DALVITIX.db3 of the app-data folder) as MainPage.IniciaBanco and ConfigPage use it.
[Collection("AppDataDirectory")]
public class ConfiguracaoTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, so the first read finds no configuration at all.
    /// </summary>
    private readonly string _pasta = Directory.CreateTempSubdirectory("totem-config-").FullName;

    public ConfiguracaoTests() => FileSystem.AppDataDirectory = _pasta;

    public void Dispose()
    {
        // Pooled connections can keep the database file open, so the pool is reset before the
        // recursive delete removes the folder.
        SQLiteAsyncConnection.ResetPool();
        Directory.Delete(_pasta, true);
    }

    [Fact]
    public async Task Na_primeira_execucao_grava_os_padroes_e_SalvaConfiguracao_os_substitui()
    {
        using var dao = new DbConfiguracaoDAO();
        // An empty store reads as null, not as an object filled with defaults.
        Assert.Null(await dao.ObtemConfiguracaoAsync());

        await dao.SalvaValoresDefault();
        var padrao = await dao.ObtemConfiguracaoAsync();
        Assert.True(File.Exists(Path.Combine(_pasta, "DALVITIX.db3")));
        Assert.Equal("1234", padrao.SenhaConfig);
        Assert.True(padrao.HabilitaSenhaAcesso);
        Assert.Equal("Preferencial+", padrao.TextoAtendimentoPreferencialMais);
        Assert.Equal(EnumTamanhosQrCode.QrCodeMedio, padrao.TamanhoQrCode);
        Assert.Equal(EnumTamanhoFontes.Medio, padrao.TamanhoFonteCabecalho1);
        Assert.Equal(EnumTipoImpressora.None, padrao.TipoImpressora);
        Assert.Equal("", padrao.Endereco);

        padrao.Endereco = "127.0.0.1";
        padrao.NomeLoja = "Loja 1";
        padrao.SenhaConfig = "9876";
        padrao.TamanhoQrCode = EnumTamanhosQrCode.QrCodeGrande;
        padrao.TipoImpressora = EnumTipoImpressora.ESC_POS;
        // Saving goes through the page's static method rather than the DAO, so the test also
        // covers the shared copy checked below.
        await ConfigPage.SalvaConfiguracao(padrao);

        var salva = await dao.ObtemConfiguracaoAsync();
        Assert.Equal(("127.0.0.1", "Loja 1", "9876"), (salva.Endereco, salva.NomeLoja, salva.SenhaConfig));
        Assert.Equal(EnumTamanhosQrCode.QrCodeGrande, salva.TamanhoQrCode);
        Assert.Equal(EnumTipoImpressora.ESC_POS, salva.TipoImpressora);
        Assert.Equal("9876", VariaveisShared.ConfiguracaoModel.SenhaConfig);
        // A fresh connection counts exactly one row, so the save replaced the default row instead
        // of adding a second one.
        Assert.Equal(1, await new SQLiteAsyncConnection(Path.Combine(_pasta, "DALVITIX.db3")).Table<ConfiguracaoModel>().CountAsync());
    }
}
