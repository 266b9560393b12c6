/*
 * Persists totem content items (ConteudoTotemModel) in the shared SQLite database. Each method
 * awaits Init to open the connection and create the table on first use. The items are then queried
 * by id, by department type, or as the advertising playlist.
 */
using QrCodeGenerator.Model;
using SQLite;
using System.Linq.Expressions;
using QrCodeGenerator.Enumerates;

namespace QrCodeGenerator.DAO
{
    public class ConteudoTotemDAO : IDisposable
    {
        SQLiteAsyncConnection Database;

        async Task Init()
        {
            if (Database != null)
            {
                return;
            }

            // Database is set before the table is created, so any later call skips this block from
            // then on.
            Database = new SQLiteAsyncConnection(Constantes.SQLITE.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);

            await Database.CreateTableAsync<ConteudoTotemModel>();
        }

        public async Task<ConteudoTotemModel> ObtemConteudoAsync(int id)
        {
            await Init();

            return await Database.Table<ConteudoTotemModel>().Where(m => m.Id == id).FirstOrDefaultAsync();
        }
        
        public async Task<List<ConteudoTotemModel>> ObtemDepartamentosAsync()
        {
            await Init();

            return await Database.Table<ConteudoTotemModel>().Where(c => c.TipoConteudo == TipoConteudoTotem.DepartamentosTotem).ToListAsync();
        }
        
        public async Task<List<ConteudoTotemModel>> ObtemConteudosPublicitariosAsync()
        {
            await Init();

            // Image, native-image and video items make up the advertising set, returned in
            // ascending Ordem.
            return await Database.Table<ConteudoTotemModel>().Where(c => c.TipoConteudo == TipoConteudoTotem.Imagem ||
                                                                         c.TipoConteudo == TipoConteudoTotem.ImagemNativa ||
                                                                         c.TipoConteudo == TipoConteudoTotem.Video).OrderBy(o => o.Ordem).ToListAsync();
        }

        public async Task<int> SaveConteudoAsync(ConteudoTotemModel conteudo)
        {
            await Init();

            // An existing Id goes through UpdateAsync. A new Id goes through InsertOrReplaceAsync.
            // Either way the result is the affected-row count.
            if (await ObtemConteudoAsync(conteudo.Id) != null)
            {
                return await Database.UpdateAsync(conteudo);
            }

            return await Database.InsertOrReplaceAsync(conteudo);
        }

        public async Task DeleteConteudosGradeAsync()
        {
            await Init();

            await Database.Table<ConteudoTotemModel>().DeleteAsync(m => true);
        }
        
        public void Dispose() => GC.SuppressFinalize(this);
    }
}
