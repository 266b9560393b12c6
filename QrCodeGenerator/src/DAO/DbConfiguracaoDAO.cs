/*
 * Keeps the application configuration as a single row in the shared SQLite database and mirrors it
 * in the static Configuracao. Constructing an instance starts a background read that refreshes
 * that static copy. Static helpers such as ObtemTipoImpressora read the static copy instead of the
 * database. Saving replaces the stored row; it does not update the static copy.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using SQLite;

namespace QrCodeGenerator.DAO
{
    public class DbConfiguracaoDAO : IDisposable
    {
        /// <summary>
        /// Shared by all instances. It starts as an empty model until a constructor-triggered load
        /// swaps in the stored row.
        /// </summary>
        public static ConfiguracaoModel Configuracao = new ConfiguracaoModel();
        SQLiteAsyncConnection Database;

        public DbConfiguracaoDAO() => IniciaBanco();

        /// <summary>
        /// Uses async void, so the constructor returns before the read finishes. CompareExchange
        /// stores the loaded row only if no other load has replaced Configuracao since it was
        /// captured. When the table is empty the read yields null, and the previous model is kept.
        /// </summary>
        private async void IniciaBanco()
        {
            var anterior = Configuracao;
            var configuracao = await ObtemConfiguracaoAsync();
            Interlocked.CompareExchange(ref Configuracao, configuracao ?? anterior, anterior);
        }

        async Task Init()
        {
            if (Database != null)
            {
                return;
            }

            // Errors are logged and swallowed, which leaves Database null so the next call tries
            // to open it again.
            try
            {
                var database = new SQLiteAsyncConnection(Constantes.SQLITE.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);

                await database.CreateTableAsync<ConfiguracaoModel>();
                Database = database;
            }
            catch (Exception e)
            {
                LoggerHelper.GeraLog(e.Message);
            }
        }
        
        public async Task<ConfiguracaoModel> ObtemConfiguracaoAsync()
        {
            try
            {
                await Init();

                // Yields null when the table is empty. Any exception is logged and yields a new
                // blank model instead of null.
                return await Database.Table<ConfiguracaoModel>().FirstOrDefaultAsync();
            }
            catch (Exception e)
            {
                LoggerHelper.GeraLog($@"Erro ao obter configurações do banco - StackTrace: {e.StackTrace}");
                return new ConfiguracaoModel();
            }
        }

        public async Task<int> SaveConfiguracaoAsync(ConfiguracaoModel config)
        {
            await Init();

            var configuracao = await ObtemConfiguracaoAsync();

            // Both branches insert. When a row already exists it is deleted first, so the table
            // keeps at most one configuration row.
            if (configuracao != null)
            {
                await Database.DeleteAllAsync<ConfiguracaoModel>();
                
                return await Database.InsertAsync(config);
            }
            else
            {
                return await Database.InsertAsync(config);
            }
        }

        public async Task DeleteConfiguracaoAsync()
        {
            await Init();
            await Database.Table<ConfiguracaoModel>().DeleteAsync(m => true);
        }

        /// <summary>
        /// Reads the cached static model, not the database.
        /// </summary>
        public static async Task<EnumTipoImpressora> ObtemTipoImpressora()
        {
            if (Configuracao.TipoImpressora != 0)
            {
                return Configuracao.TipoImpressora;
            }

            // This point is reached only when the value is 0. ToString gives the member name if
            // one is defined for 0, so TryParse fails and None is returned. Otherwise ToString
            // gives "0", which parses and is cast back.
            var tipoImpressora = -1;

            if (!int.TryParse(Configuracao.TipoImpressora.ToString(), out tipoImpressora))
            {
                return EnumTipoImpressora.None;
            }

            try
            {
                return (EnumTipoImpressora)tipoImpressora;
            }
            catch (Exception e)
            {
                LoggerHelper.GeraLog($@"Erro ao obter tipo do Impressor - StackTrace: {e.StackTrace}");
                return EnumTipoImpressora.None;
            }
        }

        /// <summary>
        /// Builds a factory-default configuration with empty connection fields and medium font
        /// sizes. It enables the access password, QR code display and both preferential buttons,
        /// and leaves printing disabled. The model is then saved through SaveConfiguracaoAsync,
        /// replacing any stored row.
        /// </summary>
        public async Task<int> SalvaValoresDefault()
        {
            var configuracao = new ConfiguracaoModel
            {
                Guid = string.Empty,
                Endereco = string.Empty,
                Porta = string.Empty,
                ChaveCriptogradia = string.Empty,
                PortaTCP = 0,
                ICMP = false,
                CodigoAssociado = 0,
                PalavraChave = string.Empty,
                Proxy = string.Empty,
                ProxyPort = string.Empty,
                NomeLoja = string.Empty,
                TextoAtendimentoNormal = "Normal",
                TextoAtendimentoPreferencial = "Preferencial",
                TextoAtendimentoPreferencialMais = "Preferencial+",
                BtnPreferencialHabilitado = true,
                BtnPreferencialMaisHabilitado = true,
                HabilitaSenhaAcesso = true,
                SenhaConfig = "1234",
                TipoImpressora = EnumTipoImpressora.None,
                ImpressaoHabilitada = false,
                ExibicaoQrCodeHabilitada = true,
                TamanhoQrCode = EnumTamanhosQrCode.QrCodeMedio,
                TamanhoFonteSenha = EnumTamanhoFontes.Medio,
                TamanhoFonteCabecalho1 = EnumTamanhoFontes.Medio,
                TamanhoFonteCabecalho2 = EnumTamanhoFontes.Medio,
                TamanhoFonteTipoSenha = EnumTamanhoFontes.Medio,
                Cabecalho1Habilitado = false,
                Cabecalho2Habilitado = false,
                Cabecalho1Texto = string.Empty,
                Cabecalho2Texto = string.Empty,
                NomeImpressoraBluetooth = string.Empty
            };

            return await SaveConfiguracaoAsync(configuracao);
        }

        public void Dispose() => GC.SuppressFinalize(this);
    }
}
