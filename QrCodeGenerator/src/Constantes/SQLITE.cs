/*
 * Builds the path of the local SQLite database file inside the app data directory.
 */
namespace QrCodeGenerator.Constantes
{
    public static class SQLITE
    {
        public const string NomeBanco = "DALVITIX.db3";

        public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, NomeBanco);
    }
}
