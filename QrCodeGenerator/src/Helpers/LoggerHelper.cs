/*
 * Keeps two append-only text logs in the app data directory: a general one (log.txt) and a ping
 * one (logPing.txt). Each message is timestamped and flattened to one line so readers can split
 * the files on '\n'. Before every write the current file is read, and once it holds more than 100
 * newlines it is deleted so the log starts over. General messages are also queued in memory until
 * EnviaLogDalvitix7 sends them to the configured server and removes the ones it sent.
 */
namespace QrCodeGenerator.Helpers
{
    public class LoggerHelper
    {
        private static string caminhoDiretorio = FileSystem.Current.AppDataDirectory;
        private static string caminhoArquivo = Path.Combine(caminhoDiretorio, "log.txt");
        private static string caminhoArquivoPing = Path.Combine(caminhoDiretorio, "logPing.txt");
        /// <summary>
        /// In-memory queue of formatted general messages. GeraLog adds to it, and EnviaLogDalvitix7
        /// removes entries from the front after a successful send.
        /// </summary>
        private static List<string> logsDALVITIX7 = new List<string>();

        /// <summary>
        /// One display row per log line; the list readers fill only Log or only LogPing, never
        /// both.
        /// </summary>
        public class Logs
        {
            public string? Log { get; set; }
            public string? LogPing { get; set; }
        }

        /// <summary>
        /// Callers cannot await this, so the message reaches the file some time after the call
        /// returns.
        /// </summary>
        public static async void GeraLog(string mensagem)
        {
            string logAntigo = await ObtemLog();
            mensagem = mensagem ?? string.Empty;

            // Rotation by line count: after 101 or more lines the file is deleted before this
            // write, so the new file opens with the notice below.
            if (logAntigo.Count(c => c == '\n') > 100)
            {
                DeletaLog();

                // The '\n' joining the notice is turned into a tab by the flattening step, so the
                // notice and message are stored as one line, e.g. "Log apagado por excesso de
                // registros\tdisk full".
                mensagem = "Log apagado por excesso de registros" + '\n' + mensagem;
            }

            if (mensagem.Contains(Environment.NewLine) || mensagem.Contains('\n'))
            {
                // Environment.NewLine is replaced first so a "\r\n" pair becomes a single tab
                // instead of "\r\t".
                mensagem = mensagem.Replace(Environment.NewLine, "\t");
                mensagem = mensagem.Replace("\n", "\t");
                mensagem = mensagem.Replace('\n', '\t');
            }

            // The queued copy is formatted separately from the file copy, and each reads the clock
            // on its own.
            lock (logsDALVITIX7) logsDALVITIX7.Add(FormataMensagem(mensagem));

            mensagem = FormataMensagem(mensagem);

            // Escreve no arquivo com segurança
            try
            {
                lock (caminhoArquivo)
                {
                    using var stream = new FileStream(caminhoArquivo, FileMode.Append);
                    using var sr = new StreamWriter(stream);
                    sr.WriteLine(mensagem);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same flow as GeraLog, but rotation adds no notice and the timestamp includes seconds.
        /// </summary>
        public static async void GeraLogPing(string mensagem)
        {
            string logAntigo = await ObtemLogPing();
            mensagem = mensagem ?? string.Empty;

            // Once the file exceeds 100 lines it is deleted silently, and the new file starts with
            // this message.
            if (logAntigo.Count(c => c == '\n') > 100)
            {
                DeleteLogPing();
            }

            if (mensagem.Contains(Environment.NewLine) || mensagem.Contains('\n'))
            {
                mensagem = mensagem.Replace(Environment.NewLine, "\t");
                mensagem = mensagem.Replace("\n", "\t");
                mensagem = mensagem.Replace('\n', '\t');
            }

            mensagem = FormataMensagemPing(mensagem);

            // Escreve no arquivo com segurança
            try
            {
                lock (caminhoArquivoPing)
                {
                    using var stream = new FileStream(caminhoArquivoPing, FileMode.Append);
                    using var sr = new StreamWriter(stream);
                    sr.WriteLine(mensagem);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the whole general log, or an empty string when the file is missing or cannot be
        /// read. Only GeraLog uses it, to count lines.
        /// </summary>
        private static async Task<string> ObtemLog()
        {
            try
            {
                if (File.Exists(caminhoArquivo))
                {
                    lock (caminhoArquivo)
                    {
                        using var fileStream = File.OpenRead(caminhoArquivo);
                        using var sr = new StreamReader(fileStream);
                        var log = sr.ReadToEnd();

                        return log;
                    }
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Ping counterpart of ObtemLog, used only by GeraLogPing for its rotation check.
        /// </summary>
        private static async Task<string> ObtemLogPing()
        {
            try
            {
                if (File.Exists(caminhoArquivoPing))
                {
                    lock (caminhoArquivoPing)
                    {
                        using var fileStream = File.OpenRead(caminhoArquivoPing);
                        using var sr = new StreamReader(fileStream);
                        var log = sr.ReadToEnd();

                        return log;
                    }
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds one Logs row per non-empty line of log.txt, oldest first by default. Any failure
        /// yields an empty list instead of an exception.
        /// </summary>
        public static async Task<List<Logs>> ObtemListaLog(bool ascendente = true)
        {
            try
            {
                List<string> logs = new List<string>();
                var listaLogs = new List<Logs>();

                if (File.Exists(caminhoArquivo))
                {
                    using var fileStream = File.OpenRead(caminhoArquivo);
                    using var fileReader = new StreamReader(fileStream);

                    string fileContent = await fileReader.ReadToEndAsync();
                    // Relies on writers having replaced embedded newlines with tabs, so each
                    // element is one whole entry.
                    logs = fileContent.Split('\n').ToList();
                }

                if (!ascendente)
                {
                    // Entries are appended in time order, so reversing puts the newest first.
                    logs.Reverse();
                }

                for (var i = 0; i < logs.Count; i++)
                {
                    // Drops the empty element produced after the final line terminator, and any
                    // blank lines.
                    if (logs[i] != string.Empty)
                    {
                        listaLogs.Add(new Logs { Log = logs[i] });
                    }
                }

                return listaLogs;
            }
            catch
            {
                return new List<Logs>();
            }
        }

        /// <summary>
        /// Same as ObtemListaLog for logPing.txt, filling LogPing instead of Log.
        /// </summary>
        public static async Task<List<Logs>> ObtemListaLogPing(bool ascendente = true)
        {
            try
            {
                List<string> logs = new List<string>();
                var listaLogs = new List<Logs>();

                if (File.Exists(caminhoArquivoPing))
                {
                    using var fileStream = File.OpenRead(caminhoArquivoPing);
                    using var fileReader = new StreamReader(fileStream);

                    string fileContent = await fileReader.ReadToEndAsync();
                    logs = fileContent.Split('\n').ToList();
                }

                if (!ascendente)
                {
                    logs.Reverse();
                }

                for (var i = 0; i < logs.Count; i++)
                {
                    if (logs[i] != string.Empty)
                    {
                        listaLogs.Add(new Logs { LogPing = logs[i] });
                    }
                }

                return listaLogs;
            }
            catch
            {
                return new List<Logs>();
            }
        }

        /// <summary>
        /// Clears both files but not the in-memory queue. If a delete throws, the stack trace is
        /// written with GeraLog, which recreates log.txt.
        /// </summary>
        public static void ApagarListaLog()
        {
            try
            {
                if (File.Exists(caminhoArquivo))
                    File.Delete(caminhoArquivo);

                if (File.Exists(caminhoArquivoPing))
                    File.Delete(caminhoArquivoPing);
            }
            catch (Exception exception)
            {
                GeraLog($"Erro ao apagar Log - StackTrace: {exception.StackTrace}");
            }
        }

        /// <summary>
        /// Any exception here is ignored, so a failed delete leaves the old content and rotation is
        /// tried again on the next write.
        /// </summary>
        private static void DeletaLog()
        {
            try
            {
                File.Delete(caminhoArquivo);
            }
            catch { }
        }

        private static void DeleteLogPing()
        {
            try
            {
                File.Delete(caminhoArquivoPing);
            }
            catch { }
        }

        private static string FormataMensagem(string mensagem)
        {
            // Uses the current culture's short date and time formats, so entries carry no seconds.
            return $"{DateTime.Now.ToShortDateString()} - {DateTime.Now.ToShortTimeString()} - {mensagem}";
        }

        private static string FormataMensagemPing(string mensagem)
        {
            // Fixed format with seconds, independent of culture, e.g. "05/03/2024 - 14:07:09 -
            // ok".
            return DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss") + " - " + mensagem;
        }

        /// <summary>
        /// Does nothing when the queue is empty or no server address is configured.
        /// </summary>
        public static async Task EnviaLogDalvitix7()
        {
            if (logsDALVITIX7.Count > 0 && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Endereco))
            {
                List<string> logs;
                // Takes a snapshot so messages queued during the upload are not sent now, and they
                // stay queued.
                lock (logsDALVITIX7) logs = logsDALVITIX7.ToList();

                await API.ApiCall.EnviaLogTotem(VariaveisShared.ConfiguracaoModel.Endereco,
                                     VariaveisShared.ConfiguracaoModel.Porta,
                                     VariaveisShared.ConfiguracaoModel.Guid,
                                     VariaveisShared.ConfiguracaoModel.NomeLoja,
                                     logs);

                // Removes only as many entries as were sent, from the front, which keeps messages
                // added meanwhile. If EnviaLogTotem throws, this line is skipped and the whole
                // batch is retried on the next call.
                lock (logsDALVITIX7) logsDALVITIX7.RemoveRange(0, logs.Count);
            }
        }
    }
}
