/*
 * Stores and reads media-file records (ArquivoMidiaModel) in the shared SQLite database. Every
 * public method first awaits Init, which opens the connection and creates the table once per
 * instance. The constructor also starts Init without waiting for it, so the awaited call in each
 * method is what makes sure the connection exists before a query runs.
 */
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using System.Linq.Expressions;
using QrCodeGenerator.Enumerates;
using SQLite;

namespace QrCodeGenerator.DAO
{
    public class ArquivoMidiaDAO : IDisposable
    {
        SQLiteAsyncConnection Database;
        public ArquivoMidiaDAO() => Init();

        private async Task Init()
        {
            if (Database != null)
            {
                return;
            }

            // Database is set only after CreateTableAsync finishes, so a non-null connection
            // always has its table ready.
            var database = new SQLiteAsyncConnection(Constantes.SQLITE.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);

            await database.CreateTableAsync<ArquivoMidiaModel>();
            Database = database;
        }

        public async Task<string> ObtemCaminhoArquivoMidia(string nomeArquivo)
        {
            await Init();

            // Gives the CaminhoArquivo of the first row whose NomeArquivo matches, or null when no
            // row matches.
            var arquivo = await Database.Table<ArquivoMidiaModel>().Where(am => am.NomeArquivo == nomeArquivo).FirstOrDefaultAsync();
            
            return arquivo?.CaminhoArquivo;
        }

        public async Task<ArquivoMidiaModel> ObtemArquivoMidiaAsync()
        {
            await Init();

            return await Database.Table<ArquivoMidiaModel>().FirstOrDefaultAsync();

        }
        
        public async Task<ArquivoMidiaModel> ObtemArquivoMidiaAsync(int id)
        {
            await Init();

            return await Database.Table<ArquivoMidiaModel>().Where(m => m.Id == id).FirstOrDefaultAsync();

        }

        /// <summary>
        /// Both branches write with InsertOrReplaceAsync, so a row with the same primary key is
        /// overwritten. The lookup by Id only decides whether Updated or Inserted is reported. Any
        /// exception, including one from Init, is logged with its stack trace and returned as
        /// ResultType.Error.
        /// </summary>
        public async Task<ResultType> SaveArquivoMidiaAsync(ArquivoMidiaModel arquivo)
        {
            try
            {
                await Init();
            
                var arquivoAtual = await ObtemArquivoMidiaAsync(arquivo.Id);

                if (arquivoAtual != null)
                {
                    await Database.InsertOrReplaceAsync(arquivo);
                    return ResultType.Updated;
                }

                await Database.InsertOrReplaceAsync(arquivo);
            
                return ResultType.Inserted;
            }
            catch (Exception e)
            {
                LoggerHelper.GeraLog($@"Erro Arquvio - StackTrace: {e.StackTrace}");
                return ResultType.Error;
            }
        }

        public async Task DeleteArquivosMidiaAsync()
        {
            await Init();

            // The predicate is always true, so every row is removed.
            await Database.Table<ArquivoMidiaModel>().DeleteAsync(m => true);
        }

        public void Dispose() => GC.SuppressFinalize(this);
    }
}
