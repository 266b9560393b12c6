/*
 * A popup that runs in one of four modes chosen by constructor flags. It can scan the network for
 * devices on a background thread, show an empty success/failure panel that SetPopUpSucesso or
 * SetPopUpFalha fill in later, fetch a store list over HTTP on a background thread, or show a
 * plain message. The worker threads store their results in instance fields and change the label
 * through the UI dispatcher. On OK, those fields decide which event is raised, and with what
 * payload, before the popup pops itself off the Mopups stack. The store list is requested from a
 * V2 route first and falls back to a V1 route.
 */
using CommunityToolkit.Maui.Converters;
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using QrCodeGenerator.ConfiguracoesLayout;
using TBR.Componentes.Localizacao;
using QrCodeGenerator.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;

namespace QrCodeGenerator.MopupsTotem;

public partial class MopupsDalvitixMensagem : Mopups.Pages.PopupPage
{
    private Stopwatch swTempo = new Stopwatch();
    /// <summary>
    /// Filled by the scan thread and handed to OnScanDalvitixCompleted when OK is clicked.
    /// </summary>
    public List<TSCanInfo> MITsRede = new List<TSCanInfo>();
    public List<string> _listaLojas = new List<string>();
    private double widhtRequest;
    private double heightRequest;

    /// <summary>
    /// Set on the UI thread when a scan starts, so Button_Clicked raises the scan event instead of
    /// the store event.
    /// </summary>
    private bool DalvitixProcurado;
    private bool falhaProcurarDalvitix;

    private bool LojaProcurada;
    private bool LojaEncontrada;

    /// <summary>
    /// Static, so it is shared by every instance. A new source is created each time a popup opens
    /// in success/failure mode, and the OK button cancels whichever one is current.
    /// </summary>
    private static CancellationTokenSource? cancellationTokenSource;
    private static CancellationToken token;
    private string UrlServico = string.Empty;
    private bool _botaoOk;

    public event ScanDalvitixDelegate? OnScanDalvitixCompleted;
    public event LojaProcuradaDelegate? OnLojaProcuradaCompleted;

    /// <summary>
    /// Flags are checked in order. procurarDalvitixRede beats mostrarPopUpSucessoFalha, which beats
    /// obtemListaLoja, which beats texto. With none of them set, Close runs at once.
    /// </summary>
    public MopupsDalvitixMensagem(string? texto, double? widht = null, double? height = null, bool mostrarPopUpSucessoFalha = false, bool procurarDalvitixRede = false, bool obtemListaLoja = false, string urlLoja = "", bool botaoOk = true)
    {
        this.InitializeComponent();
        MITsRede = new List<TSCanInfo>();

        // Falls back to the global "Primary" resource color when the settings give none, and
        // TrocarCorDeFundo then darkens whichever color was applied.
        this.layoutPrincipal.BackgroundColor = AppSettings.Current.BackgroundColor ?? Helpers.Ferramentas.EncontrarCorGobal("Primary");
        TrocarCorDeFundo();
        this.lbMensagem.TextColor = AppSettings.Current.LabelTextColor;

        // Size is overridden only when both width and height are given. A single value is ignored.
        if (widht != null && height != null)
        {
            this.layoutPrincipal.WidthRequest = widht.Value;
            widhtRequest = widht.Value;
            this.layoutPrincipal.HeightRequest = height.Value;
            heightRequest = height.Value;
        }

        this.btnOk.TextColor = AppSettings.Current.LabelTextColor;
        this.btnOk.BorderColor = AppSettings.Current.LabelTextColor;
        _botaoOk = botaoOk;

        if (procurarDalvitixRede)
        {
            this.lbMensagem.IsVisible = false;
            this.btnOk.IsVisible = false;
            // The scan blocks, so it runs on its own thread. That lets the constructor return and
            // the popup appear while searching.
            Thread t = new Thread(ProcuraDALVITIXManagersNaRede);
            t.Start();
        }
        else if (mostrarPopUpSucessoFalha)
        {
            PopUpSucessoFalha();
        }
        else if (obtemListaLoja)
        {
            UrlServico = urlLoja;
            new Thread(ObtemListaLojas).Start();
        }
        else if (texto != null)
        {
            PopUpComum(texto);
        }
        else
        {
            // Close pops the topmost popup only if the stack is not empty.
            Close();
        }
    }

    private void TrocarCorDeFundo()
    {
        try
        {
            Color backgroundColor = layoutPrincipal.BackgroundColor;
            // Lowers lightness by 0.05 on the 0–1 scale, so a color at 0.50 becomes 0.45.
            var newBackgroundColor = backgroundColor.AddLuminosity(-0.05f);
            layoutPrincipal.BackgroundColor = newBackgroundColor;
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Erro ao trocar a cor do fundo do PopUP - StackTrace: {ex.StackTrace}");
        }
    }

    /// <summary>
    /// Configurar Popup de falha do imprimir
    /// </summary>
    public void SetPopUpFalha()
    {
        this.Imagesucesso.IsVisible = false;
        this.lbMensagem.IsVisible = true;
        this.lbMensagem.Text = "Configurações de endereçamento inválidas ou vazias!";
        // The failure image takes 60% of the display height and 70% of its width, the same
        // proportions SetPopUpSucesso uses.
        this.Imagefalha.HeightRequest = DalvitixSizeHelper.CalculaAlturaDisplay() * 0.6;
        this.Imagefalha.WidthRequest = DalvitixSizeHelper.CalculaLarguraDisplay() * 0.7;
        this.Imagefalha.IsVisible = true;
    }

    /// <summary>
    /// Configurar Popup de sucesso do imprimir
    /// </summary>
    public void SetPopUpSucesso()
    {
        this.Imagesucesso.HeightRequest = DalvitixSizeHelper.CalculaAlturaDisplay() * 0.6;
        this.Imagesucesso.WidthRequest = DalvitixSizeHelper.CalculaLarguraDisplay() * 0.7;
        this.Imagesucesso.IsVisible = true;
        this.Imagefalha.IsVisible = false;
    }
    public void Close()
    {
        // The count check avoids popping an empty stack. PopAsync is not awaited, so Close returns
        // before the popup is gone.
        if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
        {
            Mopups.Services.MopupService.Instance.PopAsync();
        }
    }

    private void FormatImagePopUp(Image imagemQueVaiSerMostrada, Image ImagemNaoVaiSerMostrada)
    {
        imagemQueVaiSerMostrada.IsVisible = true;
        imagemQueVaiSerMostrada.BackgroundColor = Colors.Transparent;
        ImagemNaoVaiSerMostrada.IsVisible = false;
    }

    private void PopUpSucessoFalha()
    {
        this.lbMensagem.IsVisible = false;
        this.Imagesucesso.IsVisible = false;
        this.Imagefalha.IsVisible = false;
        this.btnOk.IsVisible = false;
        cancellationTokenSource = new CancellationTokenSource();
        token = cancellationTokenSource.Token;
    }

    private void PopUpComum(string texto)
    {
        this.lbMensagem.Text = texto;
        this.btnOk.IsVisible = _botaoOk;
    }

    /// <summary>
    /// The scan outcome is checked first. If neither a scan nor a store search happened, the popup
    /// just closes. Otherwise the store outcome picks the payload: the list when LojaEncontrada is
    /// true, or null when it is false.
    /// </summary>
    private void Button_Clicked(object sender, EventArgs e)
    {
        if (cancellationTokenSource != null)
        {
            cancellationTokenSource.Cancel();
        }

        if (DalvitixProcurado)
        {
            if (falhaProcurarDalvitix)
            {
                // A null argument tells subscribers the scan found nothing or failed.
                OnScanDalvitixCompleted?.Invoke(null);
                Close();
            }
            else
            {
                OnScanDalvitixCompleted?.Invoke(new ScanDalvitixEventArgs(MITsRede));
                Close();
            }
        }
        else if (!LojaProcurada)
        {
            Close();
        }

        if (LojaProcurada)
        {
            if (LojaEncontrada)
            {
                OnLojaProcuradaCompleted?.Invoke(new LojaProcuradaEventArgs(_listaLojas));
                Close();
            }
            else
            {
                // The event still fires, with a null list, so callers learn the search ended
                // without stores.
                OnLojaProcuradaCompleted?.Invoke(new LojaProcuradaEventArgs(null));
                Close();
            }
        }
    }

    private void ObtemListaLojas()
    {
        // The failure text is shown up front and only replaced by later messages. If the request
        // returns null or an empty object, or throws, this text stays on screen.
        ExibirMensagem("Nenhuma loja encontrada, verifique as configurações e/ou conexão com a rede!");
        string mensagem = string.Empty;
        _listaLojas = new List<string>();

        try
        {
            // Set before the request, so OK raises the store event even when the request throws.
            LojaProcurada = true;
            DadosRede.UrlSite = UrlServico;

            // An empty URL goes through AtualizarLojas with no items, which sets LojaEncontrada
            // false and shows the "no store" text.
            if (string.IsNullOrEmpty(DadosRede.UrlSite))
            {
                AtualizarLojas(new JsonArray(), false);
                return;
            }

            JsonNode? resultado = RetornaResultadoRequisicaoAtualizaLoja();
            if (resultado != null && resultado.AsObject().Count > 0)
            {
                if (resultado.AsObject().ContainsKey("sucesso"))
                {
                    // "sucesso" is read as text and converted. A false value shows the server's
                    // "erro" field and leaves LojaEncontrada false.
                    if (Convert.ToBoolean(resultado["sucesso"]!.ToString()) == false)
                    {
                        LojaEncontrada = false;
                        ExibirMensagem(resultado["erro"]!.ToString());
                        return;
                    }
                    else
                    {
                        // Expects a boolean "jaCadastrado" and an array "lojas". A missing or
                        // mistyped value throws and is caught below, leaving the initial message.
                        bool jaCadastrado = (bool)resultado["jaCadastrado"]!;
                        JsonArray lojas = (JsonArray)resultado["lojas"]!;
                        AtualizarLojas(lojas, jaCadastrado);
                    }
                }
                else
                {
                    mensagem = "Erro nos dados retornados.";
                }
                return;
            }
        }
        catch (Exception ex)
        {
            mensagem = ex.Message;
            LoggerHelper.GeraLog($"Erro ao obter lista de lojas - StackTrace: {ex.StackTrace}");
        }
    }

    /// <summary>
    /// Runs on the UI thread. Without a wait value the OK button is shown. With one, the button
    /// stays hidden and the dispatched action sleeps that many milliseconds.
    /// </summary>
    private void ExibirMensagem(string text, int? tempoEmEspera = null)
    {
        Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
        {
            lbMensagem.Text = text;
            lbMensagem.IsVisible = true;
            btnOk.IsVisible = false;
            if (tempoEmEspera == null)
            {
                btnOk.IsVisible = true;
                return;
            }
            Thread.Sleep(tempoEmEspera.Value);
        });
    }

    /// <summary>
    /// Converts the JSON array into _listaLojas and picks the message. An empty array marks the
    /// search as failed.
    /// </summary>
    private void AtualizarLojas(JsonArray lojas, bool jaCadastrado)
    {
        if (lojas.Count == 0)
        {
            LojaEncontrada = false;
            ExibirMensagem("Nenhuma loja encontrada. Endereço está correto? Servidor está online?");
            return;
        }

        this._listaLojas = new List<string>();
        string[] _lojasQueFicarao = new string[0];

        if (lojas.Count > 0)
        {
            _lojasQueFicarao = new string[lojas.Count];

            for (int i = 0; i < _lojasQueFicarao.Length; i++)
            {
                // Each item is turned into text and surrounding double quotes are stripped. For
                // example, an item whose text is "\"Loja A\"" becomes Loja A.
                _lojasQueFicarao[i] = lojas[i]!.ToString().Trim('"');
            }

            _listaLojas = _lojasQueFicarao.ToList();
        }

        LojaEncontrada = true;

        // This flag only changes the message. The list passed to subscribers is still every item
        // returned.
        if (jaCadastrado)
        {
            ExibirMensagem("Este DALVITIX já esta cadastrado na loja listada, demais lojas não serão listadas.");
            return;
        }

        // With three items, for example, the text reads "Existem 3 Lojas(s) cadastradas neste
        // servidor."
        ExibirMensagem($"Existem {lojas.Count.ToString()} Lojas(s) cadastradas neste servidor.");
        return;
    }

    private void ProcuraDALVITIXManagersNaRede()
    {
        int numeroDeTentativas = 0;
        try
        {
            Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
            {
                lbMensagem.Text = "Procurando Mits na rede...";
                lbMensagem.IsVisible = true;
                btnOk.IsVisible = false;
                DalvitixProcurado = true;
            });

            // At most two attempts, each with a fresh reader, with a 100 ms pause after a failed
            // one. The loop stops early as soon as a non-empty list comes back.
            while (numeroDeTentativas < 2)
            {
                TSCanReaderDalvitix tSCAN = new TSCanReaderDalvitix(CONSTANTES.QUANTIDADE_VERIFICACOES_TSCAN);
                MITsRede = tSCAN.ObtemProdutosPeloNome(CONSTANTES.NOME_PRODUTO_DALVITIX_MANAGER);
                if (MITsRede != null && MITsRede.Count > 0)
                    break;

                numeroDeTentativas++;
                Thread.Sleep(100);
            }

            // Failure means a null list, or an empty one after both attempts. For example, zero
            // results and then two results break out with a count of 2, which counts as success.
            if (MITsRede == null || (MITsRede.Count == 0 && numeroDeTentativas == 2))
            {
                Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
                {
                    lbMensagem.Text = $"Nenhum DALVITIX 7 foi encontrado na rede.{Environment.NewLine}Certifique-se que exista ao menos um DALVITIX 7 configurado como 'responsável pela integração' na rede.";
                    btnOk.IsVisible = true;
                    falhaProcurarDalvitix = true;
                });
            }
            else
            {
                Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
                {
                    falhaProcurarDalvitix = false;
                    lbMensagem.Text = "DALVITIX(s) encontrado(s)!";
                    btnOk.IsVisible = true;
                });
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Erro ao obter MITs na rede - StackTrace: {ex.StackTrace}");
            // Set directly on the worker thread so OK reports failure. The exception text replaces
            // the label and the OK button is shown.
            falhaProcurarDalvitix = true;
            ExibirMensagem(ex.Message);
        }
    }

    /// <summary>
    /// Tries the V2 route with the configured GUID, using a 5-second timeout. Any exception or
    /// empty object there falls through to the V1 route. V1 errors are not caught here and reach
    /// ObtemListaLojas.
    /// </summary>
    private JsonNode? RetornaResultadoRequisicaoAtualizaLoja()
    {
        DadosRede.ObtemDadosSessaoInfinita();
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(DadosRede.ObtemURLListaLojasV2() + "?guid=" + VariaveisShared.ConfiguracaoModel.Guid));
        request.ContentType = "application/json";
        request.Method = "GET";
        request.Timeout = 5000;

        try
        {
            using (WebResponse response = request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                JsonNode? retorno = JsonNode.Parse(responseStream);
                if (retorno != null && retorno.AsObject().Count > 0)
                {
                    return retorno;
                }
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Não foi possível obter as lojas pela rota mais atual. Tentando na rota V1.");
        }

        // Fallback to old API
        HttpWebRequest request2 = (HttpWebRequest)WebRequest.Create(new Uri(DadosRede.ObtemURLListaLojas() + "?macAddress="));
        request2.ContentType = "application/json";
        request2.Method = "GET";
        request2.Timeout = 5000;

        using (WebResponse response = request2.GetResponse())
        using (Stream responseStream = response.GetResponseStream())
        {
            JsonNode? retorno = JsonNode.Parse(responseStream);
            if (retorno != null && retorno.AsObject().Count > 0)
            {
                return retorno;
            }
        }
        return null;
    }

    /// <summary>
    /// The product name used to filter scan results, and the check count passed to each reader.
    /// </summary>
    private struct CONSTANTES
    {
        public const string NOME_PRODUTO_DALVITIX_MANAGER = "MITMANAGER";
        public const int QUANTIDADE_VERIFICACOES_TSCAN = 3;
    }
}
