/*
 * Writes downloaded media and logo bytes into the app data folder, with logos in a "logotipo"
 * subfolder, deletes that folder's files apart from the database, its journal and the log, and
 * reads the configured logo file when ImprimirLogotipo is set. A single instance, created on first
 * access, is reached through Instancia. Both save methods use EstaDentroDaPasta to confirm the
 * combined path stays inside the target folder before writing.
 */
namespace QrCodeGenerator.Helpers
{
    public class MidiaHelper
    {
        private static MidiaHelper _Instancia;

        public static MidiaHelper Instancia
        {
            get
            {
                if(_Instancia == null)
                {
                    _Instancia = new MidiaHelper();
                }
                return _Instancia;
            }
        }

        /// <summary>
        /// Returns the combined path even when the name is rejected or the write fails; those cases
        /// are only logged, so the return value does not show success.
        /// </summary>
        public string SalvaArquivoFisico(byte[] byteArray, string nomeArquivo)
        {

            string caminhoCompletoArquivo = Path.Combine(FileSystem.AppDataDirectory, nomeArquivo);

            try
            {
                // Rejects names that resolve outside the folder, for example "../x.jpeg".
                if (!EstaDentroDaPasta(FileSystem.AppDataDirectory, caminhoCompletoArquivo))
                {
                    LoggerHelper.GeraLog($"Nome de arquivo inválido: {nomeArquivo}");
                    return caminhoCompletoArquivo;
                }

                File.WriteAllBytes(caminhoCompletoArquivo, byteArray);

            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Erro em salvar arquivo fisico. - StackTrace: {ex.StackTrace}");
            }

            return caminhoCompletoArquivo;
        }

        public string SalvaArquivoFisicoLogotipo(byte[] byteArray, string nomeArquivo)
        {

            string caminhoPasta = Path.Combine(FileSystem.AppDataDirectory, "logotipo");
            string caminhoCompletoArquivo = Path.Combine(caminhoPasta, nomeArquivo);

            try
            {

                // The check runs before the folder is created, so a rejected name never creates
                // "logotipo".
                if (!EstaDentroDaPasta(caminhoPasta, caminhoCompletoArquivo))
                {
                    LoggerHelper.GeraLog($"Nome de arquivo inválido: {nomeArquivo}");
                    return caminhoCompletoArquivo;
                }

                if (!Directory.Exists(caminhoPasta))
                {
                    Directory.CreateDirectory(caminhoPasta);
                }

                File.WriteAllBytes(caminhoCompletoArquivo, byteArray);

            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Erro em salvar arquivo fisico. - StackTrace: {ex.StackTrace}");
            }

            return caminhoCompletoArquivo;
        }

        private static bool EstaDentroDaPasta(string pastaBase, string caminho)
        {
            // GetFullPath resolves ".." segments. The trailing separator stops a sibling such as
            // ".../app2/x" from matching ".../app", and the comparison is case-sensitive.
            string baseCompleta = Path.GetFullPath(pastaBase);
            if (!baseCompleta.EndsWith(Path.DirectorySeparatorChar))
            {
                baseCompleta += Path.DirectorySeparatorChar;
            }

            string caminhoCompleto = Path.GetFullPath(caminho);
            return caminhoCompleto.StartsWith(baseCompleta, StringComparison.Ordinal);
        }

        public void ApagaArquivosFisicos()
        {
            try
            {
                // GetFiles lists only top-level files, so the "logotipo" subfolder and its
                // contents are not touched.
                string[] arquivos = Directory.GetFiles(FileSystem.AppDataDirectory);

                foreach (string caminhoArquivo in arquivos)
                {

                    string fileName = new FileInfo(caminhoArquivo).Name;
                    fileName = fileName.ToLower();

                    // Both sides are uppercased, so the database, its "-journal" file and log.txt
                    // are kept whatever their case. One failed delete ends the loop through the
                    // outer catch.
                    if (fileName.ToUpper() != Constantes.SQLITE.NomeBanco.ToUpper() && fileName.ToUpper() != (Constantes.SQLITE.NomeBanco + "-journal").ToUpper() && fileName.ToUpper() != "log.txt".ToUpper())
                    {
                        File.Delete(caminhoArquivo);
                    }

                }

            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Erro em apagar arquivo fisico. - StackTrace: {ex.StackTrace}");
            }

        }

        public byte[] ObtemImagemLogoTipo()
        {
            // Stays null when logo printing is off or the read fails.
            byte[] conteudoLogoTipo = null;

            try
            {
                if (VariaveisShared.ConfiguracaoModel.ImprimirLogotipo)
                {
                    conteudoLogoTipo = File.ReadAllBytes(VariaveisShared.ConfiguracaoModel.CaminhoImagemLogotipo);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Erro em obter imagem logo tipo. - StackTrace: {ex.StackTrace}");
            }

            return conteudoLogoTipo;
        }
    }
}
