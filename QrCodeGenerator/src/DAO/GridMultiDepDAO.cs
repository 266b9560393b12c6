/*
 * Keeps the multi-department grid layout (GridModel) as a SQLite table that is read and written as
 * a single record. Init opens the connection and creates the table on first use.
 */
using QrCodeGenerator.Model;
using SQLite;
using System.Linq.Expressions;

namespace QrCodeGenerator.DAO
{
    public class GridMultiDepDAO : IDisposable
    {
        SQLiteAsyncConnection Database;

        async Task Init()
        {
            if (Database != null)
            {
                return;
            }

            Database = new SQLiteAsyncConnection(Constantes.SQLITE.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);

            await Database.CreateTableAsync<GridModel>();
        }

        public async Task<GridModel> ObtemGridAsync()
        {
            await Init();

            // Returns the first stored row, or null when none exists.
            return await Database.Table<GridModel>().FirstOrDefaultAsync();
        }

        public async Task<int> SaveGridAsync(GridModel conteudo)
        {
            await Init();

            // The existence check looks at any row, not the passed model's Id. UpdateAsync matches
            // by the model's primary key and returns the count of rows changed.
            if (await ObtemGridAsync() != null)
            {
                return await Database.UpdateAsync(conteudo);
            }

            return await Database.InsertOrReplaceAsync(conteudo);
        }

        public async Task DeleteGridAsync()
        {
            await Init();

            await Database.Table<GridModel>().DeleteAsync(m => true);
        }

        public void Dispose() => GC.SuppressFinalize(this);
    }
}
