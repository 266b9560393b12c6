/*
 * Stores a single TotemModel row in SQLite, opening the connection and creating the table lazily
 * before each operation.
 */
using QrCodeGenerator.Constantes;
using QrCodeGenerator.Model;
using SQLite;
using System.Linq.Expressions;

namespace QrCodeGenerator.DAO;

public class TotemMultiDepDAO : IDisposable
{
    private SQLiteAsyncConnection Database;

    private async Task Init()
	{
		if (Database is not null)
			return;

		Database = new SQLiteAsyncConnection(SQLITE.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
		await Database.CreateTableAsync<TotemModel>();
	}

	public async Task<TotemModel> ObtemTotemAsync()
	{
		await Init();

		return await Database.Table<TotemModel>()
							 .FirstOrDefaultAsync();
	}

	public async Task<int> SaveTotemAsync(TotemModel conteudo)
	{
		await Init();

		var totem = await ObtemTotemAsync();

		// UpdateAsync matches on the model's primary key and returns the number of rows changed;
		// when no row exists yet, InsertOrReplaceAsync adds it.
		if (totem != null)
			return await Database.UpdateAsync(conteudo);
		
		return await Database.InsertOrReplaceAsync(conteudo);
	}

	
	
	public async Task DeleteTotemAsync()
	{
		await Init();

		await Database.Table<TotemModel>()
			  .DeleteAsync(m => true);
	}

	public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
