/*
 * Static HTTP client for a remote server. Each public method fills an APIS URL template with host,
 * port and query values, then passes it to a private Exec helper. The helper builds a new client
 * for that one call, sends a GET or a JSON POST, and reads the body. It then returns the body as
 * text or turns it into a response model with Newtonsoft.Json. No state is shared between calls
 * except the constant templates, and every helper disposes its client when the request ends.
 * Exceptions reach the caller from every path except AtualizaDescricaoSenha and its helper, which
 * return a ReturnApi with sucesso false.
 */
using Newtonsoft.Json;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using QrCodeGenerator.Views;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace QrCodeGenerator.API
{
    public class ApiCall
    {
        /// <summary>
        /// Format templates for string.Format: {0} is always the host and {1} the port, and higher
        /// indexes are query values in the order the callers pass them. Callers run store names,
        /// keywords, media names, department lists and joined logs through Uri.EscapeDataString,
        /// but they insert guid, numbers, enum names and the version unescaped.
        /// </summary>
        struct APIS
        {
            public const string URL_PRE_CADASTRO = "http://{0}:{1}/IntegracaoTotem/PreCadastraTotemSenha?guid={2}&sistemaOperacional={3}&versao={4}&nomeLoja={5}";
            public const string URL_OBTEM_SENHA_V2 = "http://{0}:{1}/IntegracaoTotem/ObtemSenhasV2/?palavraChave={2}&codigoAssociado={3}&nomeLoja={4}&tipoAtendimento={5}";
            public const string URL_OBTEM_CONFIGURACAO_V2 = "http://{0}:{1}/IntegracaoTotem/ObtemConfiguracaoMITV2/?palavraChave={2}&nomeLoja={3}";
            public const string URL_OBTEM_GRADE_TOTEM_V1 = "http://{0}:{1}/IntegracaoTotem/ObtemDadosGradeTotemV1?guid={2}&nomeLoja={3}";
            public const string URL_BUSCA_ARQUIVO_MIDIA = "http://{0}:{1}/IntegracaoTotem/BuscaArquivosMidiasV1?guid={2}&nomeLoja={3}&idArquivo={4}";
            public const string URL_OBTEM_DEPARTAMENTOS = "http://{0}:{1}/IntegracaoTotem/ObtemDeptosTotemV1?guid={2}&nomeLoja={3}&listaDeptos={4}";
            public const string URL_OBTEM_ULTIMA_ATUALIZACAO_TOTEM = "http://{0}:{1}/IntegracaoTotem/ObtemUltimaAtualizacaoTotemV1?guid={2}&nomeLoja={3}";
            public const string URL_BUSCA_ARQUIVO_MIDIAS_NATIVAS = "http://{0}:{1}/IntegracaoTotem/BuscaArquivosMidiasNativasV1?guid={2}&nomeMidia={3}";
            public const string URL_ENVIA_LOG_DALVITIX7 =  "http://{0}:{1}/IntegracaoTotem/RecebeLogTotem?guid={2}&nomeLoja={3}&logs={4}";
            /// <summary>
            /// These two templates end at the path with no query, because their data travels as a
            /// JSON body sent by PostAsync.
            /// </summary>
            public const string URL_ENVIA_CONFIGURACAO_TOTEM = "http://{0}:{1}/IntegracaoTotem/ConfiguraTotem/";
            public const string URL_ATUALIZA_DESCRICAO_SENHA = "http://{0}:{1}/IntegracaoTotem/AtualizaDescricaoSenha";
        }

        /// <summary>
        /// Envia os logs da ultima sessao do Dalvitix Player para a API.
        /// </summary>
        /// <param name="endereco"></param>
        /// <param name="porta"></param>
        /// <param name="nomeLoja"></param>
        /// <param name="logs"></param>
        /// <returns></returns>
        public static async Task<string> EnviaLogTotem(string endereco, string porta, string guid, string nomeLoja, List<string> logs)
        {
            // Joins the entries with a pipe into one value for the logs query field, e.g.
            // ["a","b"] becomes "a|b", which escaping sends as "a%7Cb". An empty list gives an
            // empty value.
            string logsString = string.Join("|", logs);

            // The whole log text goes in the URL of a GET request, so its length grows with every
            // entry joined above.
            var url = string.Format(APIS.URL_ENVIA_LOG_DALVITIX7, endereco, porta, guid, Uri.EscapeDataString(nomeLoja), Uri.EscapeDataString(logsString));

            return await ExecAPIGet(url);
        }

        /// <summary>
        /// Envia dados de configuração do Dalvitix Player para a API.
        /// </summary>
        /// <param name="endereco"></param>
        /// <param name="porta"></param>
        /// <param name="guid"></param>
        /// <param name="nomeLoja"></param>
        /// <param name="ip"></param>
        /// <param name="ultimaAlteracao"></param>
        /// <param name="configuracao"></param>
        /// <returns></returns>
        public static async Task<ReturnApiConfiguraTotem> ConfiguraTotem(string endereco, string porta, string guidT, string nomeLojaT, string ipT, DateTime ultimaAlteracaoT, ConfiguracaoModel configuracaoT)
        {
            // The configuration is serialized here on its own, so the body below carries it as a
            // JSON string inside the configuracao field, not as a nested object.
            string configuracaoJson = JsonConvert.SerializeObject(configuracaoT);

            // The anonymous object's member names become the JSON field names, so renaming them
            // changes what the server receives.
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                guid = guidT,
                nomeLoja = nomeLojaT,
                ip = ipT,
                ultimaAlteracao = ultimaAlteracaoT,
                configuracao = configuracaoJson
            }), Encoding.UTF8, "application/json");

            var url = string.Format(APIS.URL_ENVIA_CONFIGURACAO_TOTEM, endereco, porta);

            return await ExecReturnConfiguraTotem(url, content);
        }

        public static async Task<ReturnApiTotem> ObtemConfiguracaoV2(string endereco, string porta, string palavraChave, string nomeLoja)
        {
            try
            {
                // Blank or whitespace-only hosts stop here before any request is made. A null host
                // throws from Trim, and the catch below rethrows that exception.
                if (string.IsNullOrEmpty(endereco.Trim()))
                {
                    LoggerHelper.GeraLog($"Hostname inválido: {endereco}");
                    // Returns an empty model, not null, so callers get an object with default
                    // fields when the host is blank.
                    return new ReturnApiTotem();
                }

                var url = string.Format(APIS.URL_OBTEM_CONFIGURACAO_V2, endereco, porta, Uri.EscapeDataString(palavraChave), Uri.EscapeDataString(nomeLoja));

                return await ExecReturnApiTotem(url);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task<ReturnApi> ObtemSenhasV2(string endereco, string porta, string palavraChave, int codigoAssociado, string nomeLoja, int tipoAtendimento)
        {
            try
            {
                // The ints codigoAssociado and tipoAtendimento are formatted straight into the
                // query, while the keyword and store name are escaped.
                var url = string.Format(APIS.URL_OBTEM_SENHA_V2, endereco, porta, Uri.EscapeDataString(palavraChave), codigoAssociado, Uri.EscapeDataString(nomeLoja), tipoAtendimento);

                return await ExecReturnApi(url);
            }
            catch (Exception)
            {
                throw;
            }
        }


        public static async Task<string> BuscaArquivosMidias(string endereco, string porta, string guid, string nomeLoja, int idArquivo)
        {
            try
            {
                var url = string.Format(APIS.URL_BUSCA_ARQUIVO_MIDIA, endereco, porta, guid, Uri.EscapeDataString(nomeLoja), idArquivo);

                return await ExecAPIGet(url);
            }
            catch (Exception)
            {
                throw;
            }
        }


        public static async Task<string> BuscaArquivosMidiasNativas(string endereco, string porta, string guid, string nomeMidia)
        {
            try
            {
                var url = string.Format(APIS.URL_BUSCA_ARQUIVO_MIDIAS_NATIVAS, endereco, porta, guid, Uri.EscapeDataString(nomeMidia));

                return await ExecAPIGet(url);
            }
            catch (Exception) { throw; }
        }
        public static async Task<ReturnApiPreCadastro> PreCadastraTotem(string endereco, string porta, string guid, EnumSistemaOperacional sistemaOperacional, string nomeLoja)
        {
            try
            {
                // string.Format writes the enum member's name for sistemaOperacional, and it takes
                // the version from InfoVersao.Versao instead of a parameter.
                var url = string.Format(APIS.URL_PRE_CADASTRO, endereco, porta, guid, sistemaOperacional, InfoVersao.Versao, Uri.EscapeDataString(nomeLoja));

                return await ExecReturnPreCadastro(url);
            }
            catch (Exception)
            {
                throw;
            }
        }


        public static async Task<string> ObtemGradesTotem(string endereco, string porta, string guid, string nomeLoja)
        {
            try
            {
                if (string.IsNullOrEmpty(endereco.Trim()))
                {
                    LoggerHelper.GeraLog($"Hostname inválido: {endereco}");
                    // Unlike ObtemConfiguracaoV2, a blank host gives null here, the same value
                    // ExecAPIGet returns for an empty body, so callers cannot tell the two cases
                    // apart.
                    return null;
                }

                var url = string.Format(APIS.URL_OBTEM_GRADE_TOTEM_V1, endereco, porta, guid, Uri.EscapeDataString(nomeLoja));

                return await ExecAPIGet(url);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task<string> ObtemUltimaAtualizacaoTotem(string endereco, string porta, string guid, string nomeLoja)
        {
            try
            {
                var url = string.Format(APIS.URL_OBTEM_ULTIMA_ATUALIZACAO_TOTEM, endereco, porta, guid, Uri.EscapeDataString(nomeLoja));

                return await ExecAPIGet(url);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task<ReturnApiDepartamentos> ObtemCodDepartamentos(string endereco, string porta, string guid, string nomeLoja, string departamentos)
        {
            try
            {
                var url = string.Format(APIS.URL_OBTEM_DEPARTAMENTOS, endereco, porta, guid, Uri.EscapeDataString(nomeLoja), Uri.EscapeDataString(departamentos));

                return await ExecReturnDepartamentos(url);
            }
            catch (Exception)
            {
                throw;
            }
        }


        private static async Task<string> ExecAPIGet(string url)
        {
            try
            {
                // Each call builds its own client from the value
                // ConfigPage.GetUsuarioConfiguraoProxyAsync returns for this URL, and the using
                // declaration disposes it when the method ends.
                using var client = HttpClientHelper.Fabrica(await ConfigPage.GetUsuarioConfiguraoProxyAsync(url));

                // TimeSpan(0, 0, 100) is 0 hours, 0 minutes and 100 seconds. A request still
                // running after that throws, and the catch rethrows it to the caller.
                client.Timeout = new TimeSpan(0, 0, 100);

                var response = await client.GetAsync(url);
                // The body is read without checking the HTTP status code, so any non-empty body,
                // including one sent with an error status, is returned as it is.
                var contents = await response.Content.ReadAsStringAsync();

                // Empty bodies are logged and turned into null, so callers of the string-returning
                // methods must handle null.
                if (string.IsNullOrEmpty(contents))
                {
                    LoggerHelper.GeraLog("Erro ao conectar ao DALVITIX 7");
                    return null;
                }

                return contents;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static async Task<ReturnApi> ExecReturnApi(string url)
        {
            try
            {
                using var client = HttpClientHelper.Fabrica(await ConfigPage.GetUsuarioConfiguraoProxyAsync(url));

                client.Timeout = new TimeSpan(0, 0, 100);

                var response = await client.GetAsync(url);
                var contents = await response.Content.ReadAsStringAsync();
                // GetLeftPart(UriPartial.Path) keeps scheme, host, port and path but drops the
                // query, so the logged line shows the endpoint and full response without the
                // keyword or store name.
                LoggerHelper.GeraLog($"Resposta recebida de {new Uri(url).GetLeftPart(UriPartial.Path)}: {contents}");

                return JsonConvert.DeserializeObject<ReturnApi>(contents);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static async Task<ReturnApiTotem> ExecReturnApiTotem(string url)
        {
            try
            {
                using var client = HttpClientHelper.Fabrica(await ConfigPage.GetUsuarioConfiguraoProxyAsync(url));

                client.Timeout = new TimeSpan(0, 0, 100);

                var response = await client.GetAsync(url);
                var contents = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ReturnApiTotem>(contents);
            }
            catch (Exception)
            {
                throw;
            }
        }


        private static async Task<ReturnApiConfiguraTotem> ExecReturnConfiguraTotem(string url, StringContent content)
        {
            try
            {
                using var client = HttpClientHelper.Fabrica(await ConfigPage.GetUsuarioConfiguraoProxyAsync(url));

                client.Timeout = new TimeSpan(0, 0, 100);

                // The only two POST senders are this helper and ExecReturnAtualizaDescricaoSenha.
                // Both send the UTF-8 JSON content built by their callers.
                var response = await client.PostAsync(url, content);
                var contents = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrEmpty(contents))
                {
                    LoggerHelper.GeraLog("Erro ao conectar ao DALVITIX 7");
                    return null;
                }

                return JsonConvert.DeserializeObject<ReturnApiConfiguraTotem>(contents);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static async Task<ReturnApiPreCadastro> ExecReturnPreCadastro(string url)
        {
            try
            {
                using var client = HttpClientHelper.Fabrica(await ConfigPage.GetUsuarioConfiguraoProxyAsync(url));

                client.Timeout = new TimeSpan(0, 0, 100);

                var response = await client.GetAsync(url);
                var contents = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ReturnApiPreCadastro>(contents);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static async Task<ReturnApiDepartamentos> ExecReturnDepartamentos(string url)
        {
            try
            {
                using var client = HttpClientHelper.Fabrica(await ConfigPage.GetUsuarioConfiguraoProxyAsync(url));

                client.Timeout = new TimeSpan(0, 0, 100);

                var response = await client.GetAsync(url);
                var contents = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ReturnApiDepartamentos>(contents);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static async Task<ReturnApi> AtualizaDescricaoSenha(string endereco, string porta, string guid, string nomeLoja, string ipTotem, DateTime ultimaAlteracao, string descricaoSenhaJson)
        {
            try
            {
                // Field names here (iptotem, ultimaalteracao, descricaoSenha) differ in case from
                // those ConfiguraTotem sends, and descricaoSenhaJson is embedded as a string as
                // given.
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    guid = guid,
                    nomeLoja = nomeLoja,
                    iptotem = ipTotem,
                    ultimaalteracao = ultimaAlteracao,
                    descricaoSenha = descricaoSenhaJson
                }), Encoding.UTF8, "application/json");

                var url = string.Format(APIS.URL_ATUALIZA_DESCRICAO_SENHA, endereco, porta);

                return await ExecReturnAtualizaDescricaoSenha(url, content);
            }
            catch (Exception ex)
            {
                // The helper already catches its own failures, so this catch only sees exceptions
                // raised while building the body or the URL. It reports them in the same sucesso
                // false shape.
                return new ReturnApi { sucesso = false, erro = ex.Message };
            }
        }

        private static async Task<ReturnApi> ExecReturnAtualizaDescricaoSenha(string url, StringContent content)
        {
            try
            {
                using var client = HttpClientHelper.Fabrica(await ConfigPage.GetUsuarioConfiguraoProxyAsync(url));

                client.Timeout = TimeSpan.FromSeconds(100);

                var response = await client.PostAsync(url, content);
                var contents = await response.Content.ReadAsStringAsync();

                // An empty body becomes a failed ReturnApi with an explanatory message instead of
                // null, so this method's callers always get an object except when deserialization
                // itself yields null.
                if (string.IsNullOrEmpty(contents))
                {
                    return new ReturnApi { sucesso = false, erro = "Resposta vazia do servidor." };
                }

                return JsonConvert.DeserializeObject<ReturnApi>(contents);
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace, then returns them to the caller as a failed
                // result instead of rethrowing.
                LoggerHelper.GeraLog($"[ExecReturnAtualizaDescricaoSenha] Exceção: {ex.Message} - StackTrace: {ex.StackTrace}");
                return new ReturnApi { sucesso = false, erro = ex.Message };
            }
        }
    }
}
