/*
 * A popup that, depending on its constructor arguments, runs one of several modes: a message
 * closed by timer or button, a success or failure image, saving a configuration, searching the
 * network for manager devices, or fetching a store list from a web service. The network search and
 * store fetch run on their own threads and change the UI only through the dispatcher. The timed
 * modes start a task that polls a shared stopwatch and closes the popup on the UI thread. The OK
 * button chooses its close result from flags set by that background work.
 */
using CommunityToolkit.Maui.Views;
using ESCPOS_NET.Emitters;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using SQLite;
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using TBR.Componentes.Localizacao;
using NewtonJson = Newtonsoft.Json;

namespace QrCodeGenerator.Views
{
    public partial class PopUpDalvitix : Popup
    {
        /// <summary>
        /// Wait time in seconds before auto-close; MonitoraTempoFecharPopup multiplies it by 1000
        /// to compare with the stopwatch.
        /// </summary>
        int tempoEsperado;
        Stopwatch swTempo = new Stopwatch();
        /// <summary>
        /// These four flags are written by the background search methods and read by Button_Clicked
        /// to decide what the popup returns.
        /// </summary>
        bool DalvitixProcurado;
        bool falhaProcurarDalvitix;
        bool LojaProcurada;
        bool LojaEncontrada;
        double widhtRequest;
        double heightRequest;
        /// <summary>
        /// Static, so every popup instance shares it; each timed mode replaces it with a new source
        /// before starting its close task.
        /// </summary>
        static CancellationTokenSource cancellationTokenSource;
        static CancellationToken token;
        /// <summary>
        /// Holds the discovery result; it is the value returned on OK after a successful search.
        /// </summary>
        List<TSCanInfo> MITsRede = new();
        List<string> _listaLojas = new();
        string UrlServico;
        struct CONSTANTES
        {
            public const string NOME_PRODUTO_DALVITIX_MANAGER = "MITMANAGER";
            public const int QUANTIDADE_VERIFICACOES_TSCAN = 3;
        }

        /// <summary>
        /// Only one mode runs, checked in this order: network search, configuration save, success
        /// or failure image, store list (only with a non-empty URL), then plain text. With none of
        /// these, the popup closes at once with false. When both image flags are true, the failure
        /// image is shown.
        /// </summary>
        public PopUpDalvitix(string texto, int? tempoEsperado, double? widht = null, double? height = null, ConfiguracaoModel config = null, bool mostrarImagemSucesso = false, bool mostrarImagemFalha = false, bool procurarDalvitixRede = false, bool obtemListaLoja = false, string urlLoja = "")
        {
            InitializeComponent();

            MITsRede = new();

            var cor = AppSettings.Current.BackgroundColor ?? Ferramentas.EncontrarCorGobal("Primary");

            btnOk.TextColor = AppSettings.Current.LabelTextColor;
            btnOk.BorderColor = AppSettings.Current.LabelTextColor;
            lbMensagem.TextColor = AppSettings.Current.LabelTextColor;
            GridPrincipal.BackgroundColor = cor;
            // The size is applied only when both width and height are given; otherwise the layout
            // keeps its default size.
            if (!widht.Equals(null) && !height.Equals(null))
            {
                GridPrincipal.WidthRequest = (double)widht;
                widhtRequest = (double)widht;
                GridPrincipal.HeightRequest = (double)height;
                heightRequest = (double)height;
            }

            if (procurarDalvitixRede)
            {
                // The label and button stay hidden until the search thread posts its result.
                lbMensagem.IsVisible = false;
                btnOk.IsVisible = false;
                Thread thread = new Thread(ProcuraDALVITIXManagersNaRede);
                thread.Start();
            }
            else if (config != null)
            {
                PopUpSalvarInformacoes(config);
            }
            else if (mostrarImagemSucesso | mostrarImagemFalha)
                PopUpSucessoFalha(mostrarImagemSucesso && !mostrarImagemFalha);
            else if (obtemListaLoja && !string.IsNullOrEmpty(urlLoja))
            {
                UrlServico = urlLoja;
                // Runs on a separate thread because the HTTP request and the message pauses block.
                new Thread(ObtemListaLojasV2).Start();
            }
            else if (texto != null)
                PopUpComum(texto, tempoEsperado);
            else
                Close(false);

        }

        private void FormatImagePopUp(Microsoft.Maui.Controls.Image imagemQueVaiSerMostrada, Microsoft.Maui.Controls.Image ImagemNaoVaiSerMostrada)
        {
            imagemQueVaiSerMostrada.IsVisible = true;
            imagemQueVaiSerMostrada.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            ImagemNaoVaiSerMostrada.IsVisible = false;
        }

        /// <summary>
        /// Shows a single image sized to 60% of the display height and 70% of its width. The popup
        /// closes itself after a fixed 2 seconds with no OK button.
        /// </summary>
        private void PopUpSucessoFalha(bool sucesso)
        {
            lbMensagem.IsVisible = false;
            Imagesucesso.IsVisible = false;
            Imagefalha.IsVisible = false;
            btnOk.IsVisible = false;
            GridPrincipal.BackgroundColor = AppSettings.Current.BackgroundColor ?? Ferramentas.EncontrarCorGobal("Primary");
            this.tempoEsperado = 2;
            cancellationTokenSource = new();
            token = cancellationTokenSource.Token;
            Task task = new Task(() => { MonitoraTempoFecharPopup(); }, token);
            task.Start();

            if (sucesso)
            {
                Imagesucesso.HeightRequest = DalvitixSizeHelper.CalculaAlturaDisplay() * 0.6;
                Imagesucesso.WidthRequest = DalvitixSizeHelper.CalculaLarguraDisplay() * 0.7;
                FormatImagePopUp(Imagesucesso, Imagefalha);
            }
            else
            {
                lbMensagem.Text = "Configurações de endereçamento inválidas ou vazias!";
                lbMensagem.IsVisible = true;
                Imagefalha.HeightRequest = DalvitixSizeHelper.CalculaAlturaDisplay() * 0.6;
                Imagefalha.WidthRequest = DalvitixSizeHelper.CalculaLarguraDisplay() * 0.7;
                FormatImagePopUp(Imagefalha, Imagesucesso);
            }
        }

        /// <summary>
        /// Awaits the save before starting the 2-second close timer, so the countdown begins only
        /// after the save completes.
        /// </summary>
        private async void PopUpSalvarInformacoes(ConfiguracaoModel config)
        {
            lbMensagem.Text = "Salvando informações....";
            lbMensagem.IsVisible = true;
            btnOk.IsVisible = false;
            Imagesucesso.IsVisible = false;
            Imagefalha.IsVisible = false;
            await ConfigPage.SalvaConfiguracao(config);
            this.tempoEsperado = 2;
            cancellationTokenSource = new();
            token = cancellationTokenSource.Token;
            Task task = new Task(() => { MonitoraTempoFecharPopup(); }, token);
            task.Start();
        }

        /// <summary>
        /// With a time, the popup hides OK and closes on its own. For example, 3 closes it once the
        /// stopwatch passes 3000 ms. Without a time, only the OK button closes it.
        /// </summary>
        private void PopUpComum(string texto, int? _tempo)
        {
            lbMensagem.Text = texto;
            if (_tempo.HasValue)
            {
                this.tempoEsperado = (int)_tempo;
                cancellationTokenSource = new();
                token = cancellationTokenSource.Token;
                Task task = new Task(() => { MonitoraTempoFecharPopup(); }, token);
                task.Start();
                btnOk.IsVisible = false;
            }
            else
                btnOk.IsVisible = true;
        }

        /// <summary>
        /// Runs off the UI thread and checks the stopwatch every 100 ms, so the close can come up
        /// to about 100 ms after the deadline. The close is then posted to the dispatcher because
        /// it touches the UI.
        /// </summary>
        private void MonitoraTempoFecharPopup()
        {
            swTempo.Start();
            while (swTempo.ElapsedMilliseconds < (tempoEsperado * 1000))
            {
                Thread.Sleep(100);
            }

            swTempo.Stop();
            Dispatcher.Dispatch(() =>
            {
                Close(null);
                cancellationTokenSource.Cancel();
            });
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Cancels any pending close task before closing by hand.
            if (cancellationTokenSource != null)
                cancellationTokenSource.Cancel();

            // After a device search the result is the found list, or null if it failed. After a
            // store fetch it is the store list if stores were found, else null. Any other mode
            // returns null.
            if (DalvitixProcurado)
            {
                if (falhaProcurarDalvitix)
                    Close(null);

                else
                    Close(MITsRede);
            }
            else if (!LojaProcurada)
                Close(null);

            // When a store fetch was done, the preceding else-if is skipped, so Close is called
            // once here.
            if (LojaProcurada)
            {
                if (LojaEncontrada)
                    Close(_listaLojas);
                else
                    Close(null);
            }
        }

        /// <summary>
        /// Runs on a worker thread. The default failure message is shown first and stays unless a
        /// later step replaces it.
        /// </summary>
        private void ObtemListaLojasV2()
        {

            ExibirMensagem("Nenhuma loja encontrada, verifique as configurações e/ou conexão com a rede!");

            _listaLojas = new List<string>();

            try
            {
                // Set before the request, so if anything below throws, OK still takes the store
                // branch and returns null because LojaEncontrada is false.
                LojaProcurada = true;

                DadosRede.UrlSite = UrlServico;

                // An empty URL goes through AtualizarLojas with an empty array, which shows the
                // "no store" message.
                if (string.IsNullOrEmpty(DadosRede.UrlSite))
                {
                    AtualizarLojas(new JsonArray());
                    return;
                }

                var resultado = RetornaResultadoRequisicaoAtualizaLoja();

                // The response must be a non-empty JSON object containing "sucesso"; otherwise
                // nothing changes and the default message remains.
                if (resultado != null &&
                resultado.AsObject().Count > 0 &&
                resultado.AsObject().ContainsKey("sucesso")
                )
                {
                    // When the server reports failure, its "erro" text replaces the message and no
                    // stores are kept.
                    if (!Convert.ToBoolean(resultado["sucesso"].ToString()))
                    {
                        _listaLojas = new List<string>();
                        LojaEncontrada = false;
                        ExibirMensagem(resultado["erro"].ToString());
                        return;
                    }

                    // A successful response is expected to carry the boolean "jaCadastrado" and
                    // the "lojas" array.
                    bool jaCadastrado = (bool)resultado["jaCadastrado"];
                    JsonArray lojas = (JsonArray)resultado["lojas"];

                    if (jaCadastrado)
                    {
                        // This notice stays for 1500 ms, blocking this thread, before the store
                        // count message replaces it.
                        ExibirMensagem("Este DALVITIX já esta cadastrado na loja listada, demais lojas não serão listadas.", 1500);
                    }

                    AtualizarLojas(lojas);
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged; the UI keeps whatever message was last shown.
                LoggerHelper.GeraLog($"Erro ao obter MITs na rede - StackTrace: {e.StackTrace}");
            }
        }

        /// <summary>
        /// Callable from any thread, since the label update is posted to the UI dispatcher. Without
        /// a wait time the OK button is shown. With one, OK stays hidden and the calling thread
        /// sleeps that many milliseconds so the message stays visible before the next update.
        /// </summary>
        void ExibirMensagem(string text, int? tempoEmEspera = null)
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(new Action(() =>
            {
                lbMensagem.Text = text;
                lbMensagem.IsVisible = true;
                btnOk.IsVisible = false;

                if (tempoEmEspera == null)
                    btnOk.IsVisible = true;
            }));

            if (tempoEmEspera != null)
                Thread.Sleep((int)tempoEmEspera);
        }

        void AtualizarLojas(JsonArray lojas)
        {

            // An empty array marks the fetch as unsuccessful, so OK returns null.
            if (lojas.Count == 0)
            {
                LojaEncontrada = false;
                ExibirMensagem("Nenhuma loja encontrada. Endereço está correto? Servidor está online?");
                return;
            }

            _listaLojas = new();
            string[] lojaMontandoParaWeb = { };
            if (lojas.Count > 0)
            {
                lojaMontandoParaWeb = new string[lojas.Count];
                for (int i = 0; i < lojaMontandoParaWeb.Length; i++)
                {
                    // Each element is turned into text with any surrounding double quotes trimmed,
                    // so "\"Centro\"" becomes Centro.
                    lojaMontandoParaWeb[i] = lojas[i].ToString().Trim('"');
                }

                _listaLojas = lojaMontandoParaWeb.ToList();
            }
            LojaEncontrada = true;

            ExibirMensagem($"Existem {lojas.Count.ToString()} Lojas(s) cadastradas neste servidor.");
        }

        /// <summary>
        /// Runs on its own thread. It makes at most two lookups, each with a reader built for three
        /// checks, and stops at the first non-empty result, waiting 100 ms between tries.
        /// </summary>
        void ProcuraDALVITIXManagersNaRede()
        {
            int qtdverificacoes = 0;
            try
            {
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(new Action(() =>
                {
                    lbMensagem.Text = "Procurando Mits na rede...";
                    lbMensagem.IsVisible = true;
                    btnOk.IsVisible = false;
                    // Set inside the dispatched action, so Button_Clicked takes the device branch
                    // once the UI has updated.
                    DalvitixProcurado = true;
                }));

                while (qtdverificacoes < 2)
                {
                    TSCanReaderDalvitix dalvitixReader = new TSCanReaderDalvitix(CONSTANTES.QUANTIDADE_VERIFICACOES_TSCAN);
                    MITsRede = dalvitixReader.ObtemProdutosPeloNome(CONSTANTES.NOME_PRODUTO_DALVITIX_MANAGER);
                    if (MITsRede != null && MITsRede.Count > 0)
                        break;

                    qtdverificacoes++;
                    Thread.Sleep(100);
                }

                // The loop exits early only with a non-empty list, so an empty list here means
                // both tries failed.
                if (MITsRede == null || (MITsRede.Count == 0 && qtdverificacoes == 2))
                    Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(new Action(() =>
                    {
                        lbMensagem.Text = $"Nenhum DALVITIX 7 foi encontrado na rede.{Environment.NewLine}Certifique-se que exista ao menos um DALVITIX 7 configurado como 'responsável pela integração' na rede.";
                        btnOk.IsVisible = true;
                        falhaProcurarDalvitix = true;
                        btnOk.BackgroundColor = AppSettings.Current.BackgroundColor;
                    }));
                else
                {
                    Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(new Action(() =>
                    {
                        falhaProcurarDalvitix = false;
                        lbMensagem.Text = "DALVITIX(s) encontrado(s)!";
                        btnOk.IsVisible = true;
                        btnOk.BackgroundColor = AppSettings.Current.BackgroundColor;
                    }));
                }

            }
            catch (Exception e)
            {
                LoggerHelper.GeraLog($"Erro ao obter MITs na rede - StackTrace: {e.StackTrace}");
                // An exception counts as a failed search, so OK returns null; its message is shown
                // with the OK button.
                falhaProcurarDalvitix = true;
                ExibirMensagem(e.Message);
            }
        }

        /// <summary>
        /// Tries the newer route first, with the configured guid in the query and a 5-second
        /// timeout. Any exception there, including a root that is not a JSON object, is logged and
        /// the older route is tried instead. An empty object also falls through to the older route.
        /// </summary>
        private JsonNode RetornaResultadoRequisicaoAtualizaLoja()
        {
            DadosRede.ObtemDadosSessaoInfinita();

            HttpWebRequest request = (HttpWebRequest)
                         WebRequest.Create(new Uri($"{DadosRede.ObtemURLListaLojasV2()}?guid={VariaveisShared.ConfiguracaoModel.Guid}"));

            request.ContentType = "application/json";
            request.Method = "GET";

            request.Timeout = 5000;

            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream strReader = response.GetResponseStream())
                    {
                        var json = JsonNode.Parse(strReader);
                        if (json != null && json.AsObject().Count > 0)
                        {
                            return json;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                LoggerHelper.GeraLog($"Não foi possível obter as lojas pela rota mais atual. Tentando na rota V1.");
            }

            // The older route is called with an empty macAddress. Exceptions from it are not
            // caught here and reach the caller's catch.
            request = (HttpWebRequest)
                         WebRequest.Create(new Uri($"{DadosRede.ObtemURLListaLojas()}?macAddress={string.Empty}"));

            request.ContentType = "application/json";
            request.Method = "GET";

            request.Timeout = 5000;

            using (WebResponse response = request.GetResponse())
            {
                using (Stream strReader = response.GetResponseStream())
                {
                    var json = JsonNode.Parse(strReader);
                    if (json != null && json.AsObject().Count > 0)
                    {
                        return json;
                    }
                }

            }
            // Reached when the older route returns an empty JSON object.
            return null;
        }
    }
}
