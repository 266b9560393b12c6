/*
 * Drives the settings screen. On its first display it fills every control from the shared
 * configuration and, when no server address is saved, starts a network scan for devices. Saving
 * reads the controls into a new model seeded from the shared one and registers the totem with the
 * server when an address is set. It then shows the result popup, clears the printer-verified flag,
 * refreshes the connection and closes the page. Network scans and store lists run in popups whose
 * completion events fill the device and store pickers. Enum pickers list the enum names and are
 * read back by parsing the selected name.
 */
using CommunityToolkit.Maui.Views;
using InTheHand.Net.Sockets;
using Newtonsoft.Json;
using QrCodeGenerator.API;
using QrCodeGenerator.Attributes;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Controller;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using QrCodeGenerator.MopupsTotem;
using QrCodeGenerator.Views.Help;
using Mopups.Services;
using System.Net;
using System.Net.Sockets;

namespace QrCodeGenerator.Views;

public partial class ConfigPage : ContentPage
{
    #region Variaveis

    /// <summary>
    /// Printer types usable on this platform, in enum order; its indexes match pkTipoImpressora's
    /// items, which is how CarregaCampos and LeCampos map between picker position and enum value.
    /// </summary>
    private List<EnumTipoImpressora> _impressoras;
    /// <summary>
    /// Devices from the last scan that found any; its indexes match pkDalvitix's items, so a picker
    /// index can be used directly on this list.
    /// </summary>
    private List<TSCanInfo> _dalvitixRede = new List<TSCanInfo>();
    /// <summary>
    /// Makes OnAppearing load the fields only once, so returning from the upload or help pages does
    /// not overwrite unsaved edits with the stored configuration.
    /// </summary>
    private bool _primeiraExibicao = true;

    #endregion Variaveis

    #region Construtor

    public ConfigPage()
    {
        InitializeComponent();

        // Filters by the Windows or the Android compatibility attribute depending on the running
        // OS, so the picker never offers a type the other platform alone supports.
        _impressoras = Enum.GetValues<EnumTipoImpressora>().Where(t => OperatingSystem.IsWindows() ? Compativel_WindowsAttribute.RecuperaAtributo(t) : Compativel_AndroidAttribute.RecuperaAtributo(t)).ToList();
        pkTipoImpressora.ItemsSource = _impressoras.Select(t => t.GetDescription()).ToList();
        // The MopUps option exists only off Windows; CarregaCampos clamps the saved mode to this
        // list's length, and LeCampos casts the chosen index straight to the enum.
        pkOpcaoPopup.ItemsSource = OperatingSystem.IsWindows() ? new List<string> { "Tela Unica" } : new List<string> { "Tela Unica", "PopUps_MopUps" };
    }

    #endregion Construtor

    #region Eventos

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, ahead of the first-display check, so the background follows
        // the current setting each time the page is shown.
        BackgroundColor = AppSettings.Current.BackgroundColor ?? Ferramentas.EncontrarCorGobal("Primary");

        if (!_primeiraExibicao)
            return;

        _primeiraExibicao = false;
        CarregaCampos(VariaveisShared.ConfiguracaoModel);

        // Ao abrir a tela de configurações procura os DALVITIX 7 presentes na rede (HelpConexao)
        if (string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Endereco))
            btnProcurarDalvitix_Clicked(this, EventArgs.Empty);
    }

    private async void btnProcurarDalvitix_Clicked(object sender, EventArgs e)
    {
        // The popup scans the network and reports through OnScanDalvitixCompleted; its size comes
        // from LarguraPopup and AlturaPopup.
        var popup = new MopupsDalvitixMensagem(null, LarguraPopup(), AlturaPopup(), procurarDalvitixRede: true);
        popup.OnScanDalvitixCompleted += OnScanDalvitixCompleted;
        await MopupService.Instance.PushAsync(popup);
    }

    private void OnScanDalvitixCompleted(ScanDalvitixEventArgs args)
    {
        // A null or empty scan result leaves the previous device list, picker and address
        // untouched.
        if (args?.ScanDalvitix == null || args.ScanDalvitix.Count == 0)
            return;

        _dalvitixRede = args.ScanDalvitix;
        pkDalvitix.ItemsSource = _dalvitixRede.Select(d => $"{d.IP} - {d.Nome} {d.Versao}").ToList();
        pkDalvitix.IsVisible = true;
        // Selecting the first device lets pkDalvitix_SelectedIndexChanged copy its IP into
        // tbEndereco.
        pkDalvitix.SelectedIndex = 0;
    }

    private void pkDalvitix_SelectedIndexChanged(object sender, EventArgs e)
    {
        // An index of -1 means nothing is selected; any other index is valid because the picker
        // items were built from _dalvitixRede in the same order.
        if (pkDalvitix.SelectedIndex >= 0)
            tbEndereco.Text = _dalvitixRede[pkDalvitix.SelectedIndex].IP.ToString();
    }

    private async void btnAtualizarLojas_Clicked(object sender, EventArgs e)
    {
        var popup = new MopupsDalvitixMensagem(null, LarguraPopup(), AlturaPopup(), obtemListaLoja: true, urlLoja: $"http://{tbEndereco.Text}:{tbPorta.Text}");
        popup.OnLojaProcuradaCompleted += args => PreencheLojas(args?.Lojas);
        await MopupService.Instance.PushAsync(popup);
    }

    private async void btnLogotipo_Clicked(object sender, EventArgs e)
    {
        // A cancelled pick gives null and the current logo path is kept.
        var file = await FilePicker.PickAsync();
        if (file == null)
            return;

        using var stream = await file.OpenReadAsync();
        using var memoria = new MemoryStream();
        await stream.CopyToAsync(memoria);
        // The whole file is buffered in memory and handed to MidiaHelper with its name; the label
        // shows the path it returns, and LeCampos saves that label text as CaminhoImagemLogotipo.
        lbLogotipo.Text = MidiaHelper.Instancia.SalvaArquivoFisicoLogotipo(memoria.ToArray(), file.FileName);
    }

    private async void btnPlanoDeFundo_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new UploadImagePage());

    private async void btnHelp_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new HelpTelaWindows());

    private async void btnLog_Clicked(object sender, EventArgs e)
    {
        // The ping button shows the ping log and any other sender the general log, one entry per
        // line.
        var logs = sender == btnLogPing ? (await LoggerHelper.ObtemListaLogPing(false)).Select(l => l.LogPing) : (await LoggerHelper.ObtemListaLog(false)).Select(l => l.Log);
        lbLog.Text = string.Join(Environment.NewLine, logs);
    }

    private async void btnVoltar_Clicked(object sender, EventArgs e) => await Navigation.PopAsync();

    private async void btnSalvar_Clicked(object sender, EventArgs e)
    {
        // The button stays disabled until the whole save sequence ends, so a second tap cannot
        // start a parallel registration; finally re-enables it even after an error.
        btnSalvar.IsEnabled = false;
        try
        {
            var config = LeCampos();
            // RegistraTotem may fill PortaTCP, ICMP and the encryption key on config from the
            // server reply before the popup receives it.
            await RegistraTotem(config);
            // The connection refresh and page close wait until this popup is dismissed.
            await this.ShowPopupAsync(new PopUpDalvitix(null, null, config: config));

            VariaveisShared.PrinterVerificada = false;
            ComunicacaoController.Instancia.RefreshConexao();
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            // Any failure is only logged; the page stays open with the user's edits still in the
            // controls.
            LoggerHelper.GeraLog($"Erro ao salvar as configurações: {ex.Message} - StackTrace: {ex.StackTrace}");
        }
        finally
        {
            btnSalvar.IsEnabled = true;
        }
    }

    #endregion Eventos

    #region Metodos

    /// <summary>
    /// 90 % of the last recorded width, e.g. 1000 gives 900; the height below is half the last
    /// height, e.g. 800 gives 400.
    /// </summary>
    private static double? LarguraPopup() => VariaveisShared.DALVITIXSizeHelper.LastWidht * 0.9;

    private static double? AlturaPopup() => VariaveisShared.DALVITIXSizeHelper.LastHeight / 2;

    private void PreencheLojas(List<string> lojas)
    {
        if (lojas == null || lojas.Count == 0)
            return;

        // Keeps the current store selected when it is in the new list; otherwise IndexOf gives -1
        // and Math.Max selects the first store.
        var atual = pkLoja.SelectedItem as string;
        pkLoja.ItemsSource = lojas;
        pkLoja.SelectedIndex = Math.Max(0, lojas.IndexOf(atual));
    }

    private void CarregaCampos(ConfiguracaoModel cm)
    {
        tbEndereco.Text = cm.Endereco;
        tbPorta.Text = cm.Porta;
        // Only the saved store is listed until btnAtualizarLojas fetches the server's list, so
        // saving without a refresh keeps the same store name.
        pkLoja.ItemsSource = new List<string> { cm.NomeLoja };
        pkLoja.SelectedIndex = 0;
        tbPalavraChave.Text = cm.PalavraChave;
        // Numbers are shown as text here and parsed back by LeInteiro, with a fallback default
        // when the text is not a valid number.
        tbCodigoAssociado.Text = cm.CodigoAssociado.ToString();

        swHabilitaSenhaAcesso.IsToggled = cm.HabilitaSenhaAcesso;
        tbSenhaConfig.Text = cm.SenhaConfig;

        swImpressaoHabilitada.IsToggled = cm.ImpressaoHabilitada;
        // A saved type not offered on this platform gives -1, and Math.Max then shows the first
        // compatible type.
        pkTipoImpressora.SelectedIndex = Math.Max(0, _impressoras.IndexOf(cm.TipoImpressora));
        swCabecalho1Habilitado.IsToggled = cm.Cabecalho1Habilitado;
        tbCabecalho1Texto.Text = cm.Cabecalho1Texto;
        swCabecalho2Habilitado.IsToggled = cm.Cabecalho2Habilitado;
        tbCabecalho2Texto.Text = cm.Cabecalho2Texto;
        swQrCodeHabilitado.IsToggled = cm.QrCodeHabilitado;
        PreenchePicker(pkTamanhoFonteSenha, cm.TamanhoFonteSenha);
        PreenchePicker(pkTamanhoFonteCabecalho1, cm.TamanhoFonteCabecalho1);
        PreenchePicker(pkTamanhoFonteCabecalho2, cm.TamanhoFonteCabecalho2);
        PreenchePicker(pkTamanhoFonteTipoSenha, cm.TamanhoFonteTipoSenha);
        swDataHoraHabilitado.IsToggled = cm.DataHoraHabilitado;
        swExibeTipoAtendimentoHabilitado.IsToggled = cm.ExibeTipoAtendimentoHabilitado;
        swImprimirQrCodeClienteHabilitado.IsToggled = cm.ImprimirQrCodeClienteHabilitado;
        swImprimirLogotipo.IsToggled = cm.ImprimirLogotipo;
        lbLogotipo.Text = cm.CaminhoImagemLogotipo;
        using (var bluetooth = new BluetoothClient())
            pkImpressoraBluetooth.ItemsSource = bluetooth.PairedDevices.Select(d => d.DeviceName).Prepend(cm.NomeImpressoraBluetooth).Distinct().ToList();
        pkImpressoraBluetooth.SelectedIndex = 0;
        PreenchePicker(pkTipoConexaoESCPOS, cm.TipoConexaoESCPOS);
        tbNomeImpressoraEscPos.Text = cm.NomeImpressoraEscPos;
        tbIPRedeESCPOS.Text = cm.IPRedeESCPOS;
        tbPortaRedeESCPOS.Text = cm.PortaRedeESCPOS.ToString();
        tbNomePortaCOMESCPOS.Text = cm.NomePortaCOMESCPOS;
        tbBaudRateESCPOS.Text = cm.BaudRateESCPOS.ToString();

        tbTextoAtendimentoNormal.Text = cm.TextoAtendimentoNormal;
        tbTextoAtendimentoPreferencial.Text = cm.TextoAtendimentoPreferencial;
        tbTextoAtendimentoPreferencialMais.Text = cm.TextoAtendimentoPreferencialMais;
        swBtnPreferencialHabilitado.IsToggled = cm.BtnPreferencialHabilitado;
        swBtnPreferencialMaisHabilitado.IsToggled = cm.BtnPreferencialMaisHabilitado;
        swExibicaoQrCodeHabilitada.IsToggled = cm.ExibicaoQrCodeHabilitada;
        PreenchePicker(pkTamanhoQrCode, cm.TamanhoQrCode);
        PreenchePicker(pkTipoTemporizacaoQrCode, cm.TipoTemporizacaoQrCode);
        tbTempoQrCode.Text = cm.TempoQrCode.ToString();
        swExibeSeta.IsToggled = cm.ExibeSeta;
        PreenchePicker(pkOpcaoExibicaoSeta, cm.OpcaoExibicaoSeta);
        // The saved mode is clamped to the last option; on Windows, with a single option, a saved
        // mode of 1 gives min(1, 0) = 0, Tela Unica.
        pkOpcaoPopup.SelectedIndex = Math.Min((int)cm.OpcaoPopup, pkOpcaoPopup.ItemsSource.Count - 1);
        swHabilitaPing.IsToggled = cm.HabilitaPing;
        tbTempoPing.Text = cm.TempoPing.ToString();
        swProxyHabilitado.IsToggled = cm.ProxyHabilitado;
        tbProxy.Text = cm.Proxy;
        tbProxyPort.Text = cm.ProxyPort;
    }

    private ConfiguracaoModel LeCampos()
    {
        var cm = new ConfiguracaoModel();
        // cm is seeded from the shared configuration before the page's fields are written over it,
        // so values the page does not edit, such as Guid or PortaTCP, come from that seed.
        Ferramentas.CopiaPropriedades(VariaveisShared.ConfiguracaoModel, cm);

        // A totem without an identity gets a new Guid here; it is then sent in every registration
        // call.
        if (string.IsNullOrEmpty(cm.Guid))
            cm.Guid = System.Guid.NewGuid().ToString();

        cm.Endereco = tbEndereco.Text?.Trim() ?? string.Empty;
        cm.Porta = tbPorta.Text?.Trim() ?? string.Empty;
        cm.NomeLoja = pkLoja.SelectedItem as string ?? string.Empty;
        cm.PalavraChave = tbPalavraChave.Text ?? string.Empty;
        // Text that is not a number falls back to a default: 0 here, 9100 for the ESC/POS network
        // port, 9600 for the baud rate, 8 for the QR code time and 3 for the ping time.
        cm.CodigoAssociado = LeInteiro(tbCodigoAssociado, 0);

        cm.HabilitaSenhaAcesso = swHabilitaSenhaAcesso.IsToggled;
        cm.SenhaConfig = tbSenhaConfig.Text ?? string.Empty;

        cm.ImpressaoHabilitada = swImpressaoHabilitada.IsToggled;
        // With nothing selected (-1), the first compatible printer type is used.
        cm.TipoImpressora = _impressoras[Math.Max(0, pkTipoImpressora.SelectedIndex)];
        cm.Cabecalho1Habilitado = swCabecalho1Habilitado.IsToggled;
        cm.Cabecalho1Texto = tbCabecalho1Texto.Text;
        cm.Cabecalho2Habilitado = swCabecalho2Habilitado.IsToggled;
        cm.Cabecalho2Texto = tbCabecalho2Texto.Text;
        cm.QrCodeHabilitado = swQrCodeHabilitado.IsToggled;
        cm.TamanhoFonteSenha = LePicker<EnumTamanhoFontes>(pkTamanhoFonteSenha);
        cm.TamanhoFonteCabecalho1 = LePicker<EnumTamanhoFontes>(pkTamanhoFonteCabecalho1);
        cm.TamanhoFonteCabecalho2 = LePicker<EnumTamanhoFontes>(pkTamanhoFonteCabecalho2);
        cm.TamanhoFonteTipoSenha = LePicker<EnumTamanhoFontes>(pkTamanhoFonteTipoSenha);
        cm.DataHoraHabilitado = swDataHoraHabilitado.IsToggled;
        cm.ExibeTipoAtendimentoHabilitado = swExibeTipoAtendimentoHabilitado.IsToggled;
        cm.ImprimirQrCodeClienteHabilitado = swImprimirQrCodeClienteHabilitado.IsToggled;
        cm.ImprimirLogotipo = swImprimirLogotipo.IsToggled;
        cm.CaminhoImagemLogotipo = lbLogotipo.Text ?? string.Empty;
        cm.NomeImpressoraBluetooth = pkImpressoraBluetooth.SelectedItem as string ?? string.Empty;
        cm.TipoConexaoESCPOS = LePicker<EnumTipoConexaoESCPOS>(pkTipoConexaoESCPOS);
        cm.NomeImpressoraEscPos = tbNomeImpressoraEscPos.Text;
        cm.IPRedeESCPOS = tbIPRedeESCPOS.Text;
        cm.PortaRedeESCPOS = LeInteiro(tbPortaRedeESCPOS, 9100);
        cm.NomePortaCOMESCPOS = tbNomePortaCOMESCPOS.Text;
        cm.BaudRateESCPOS = LeInteiro(tbBaudRateESCPOS, 9600);

        cm.TextoAtendimentoNormal = tbTextoAtendimentoNormal.Text;
        cm.TextoAtendimentoPreferencial = tbTextoAtendimentoPreferencial.Text;
        cm.TextoAtendimentoPreferencialMais = tbTextoAtendimentoPreferencialMais.Text;
        cm.BtnPreferencialHabilitado = swBtnPreferencialHabilitado.IsToggled;
        cm.BtnPreferencialMaisHabilitado = swBtnPreferencialMaisHabilitado.IsToggled;
        cm.ExibicaoQrCodeHabilitada = swExibicaoQrCodeHabilitada.IsToggled;
        cm.TamanhoQrCode = LePicker<EnumTamanhosQrCode>(pkTamanhoQrCode);
        cm.TipoTemporizacaoQrCode = LePicker<EnumTipoTemporizacaoQRCode>(pkTipoTemporizacaoQrCode);
        cm.TempoQrCode = LeInteiro(tbTempoQrCode, 8);
        cm.ExibeSeta = swExibeSeta.IsToggled;
        cm.OpcaoExibicaoSeta = LePicker<EnumExibicaoSeta>(pkOpcaoExibicaoSeta);
        // The picker index is cast straight to EnumModoQrCode, so the option order set in the
        // constructor must follow the enum's numbering; no selection (-1) becomes 0.
        cm.OpcaoPopup = (EnumModoQrCode)Math.Max(0, pkOpcaoPopup.SelectedIndex);
        cm.HabilitaPing = swHabilitaPing.IsToggled;
        cm.TempoPing = LeInteiro(tbTempoPing, 3);
        cm.ProxyHabilitado = swProxyHabilitado.IsToggled;
        cm.Proxy = tbProxy.Text ?? string.Empty;
        cm.ProxyPort = tbProxyPort.Text ?? string.Empty;
        // Stamped when the fields are read; RegistraTotem sends it to the server as the totem's
        // last change.
        cm.UltimaAlteracao = DateTime.Now;

        return cm;
    }

    // Cadastra e configura o totem no DALVITIX 7; a resposta traz a porta TCP, o ICMP e a chave de criptografia.
    private static async Task RegistraTotem(ConfiguracaoModel cm)
    {
        // Without an address there is no server to register with; the rest of the save still runs.
        if (string.IsNullOrEmpty(cm.Endereco))
            return;

        try
        {
            var sistema = OperatingSystem.IsWindows() ? EnumSistemaOperacional.Windows : EnumSistemaOperacional.Android;
            // Each step below whose reply reports failure is logged and the next step still runs;
            // an exception from any call skips all remaining steps.
            await ApiCall.PreCadastraTotem(cm.Endereco, cm.Porta, cm.Guid, sistema, cm.NomeLoja);

            // The local address the server sees is sent with the configuration and the service
            // texts; it is empty when it cannot be found.
            string ip = ObtemIpLocal(cm.Endereco);
            var rede = await ApiCall.ConfiguraTotem(cm.Endereco, cm.Porta, cm.Guid, cm.NomeLoja, ip, cm.UltimaAlteracao, cm);
            // A reply with sucesso false is logged, a null reply is skipped, and otherwise the
            // network settings from the reply are copied onto cm.
            if (rede?.sucesso == false)
                LoggerHelper.GeraLog($"Erro ao configurar o totem no DALVITIX 7: {rede.erro}");
            else if (rede != null)
            {
                cm.PortaTCP = rede.portaTCP;
                cm.ICMP = rede.protocoloICMP;
                cm.ChaveCriptogradia = rede.chaveCriptografia;
            }

            // The three service texts travel as one JSON object, e.g.
            // {"TextoAtendimentoNormal":"Normal","TextoAtendimentoPreferencial":"Preferencial","TextoAtendimentoPreferencialMais":"Mais"}.
            var descricao = JsonConvert.SerializeObject(new { cm.TextoAtendimentoNormal, cm.TextoAtendimentoPreferencial, cm.TextoAtendimentoPreferencialMais });
            var resultado = await ApiCall.AtualizaDescricaoSenha(cm.Endereco, cm.Porta, cm.Guid, cm.NomeLoja, ip, cm.UltimaAlteracao, descricao);
            if (!resultado.sucesso)
                LoggerHelper.GeraLog($"Erro ao atualizar a descrição das senhas: {resultado.erro}");

            LoggerHelper.GeraLog($"Última atualização do totem no DALVITIX 7: {await ApiCall.ObtemUltimaAtualizacaoTotem(cm.Endereco, cm.Porta, cm.Guid, cm.NomeLoja)}");
        }
        catch (Exception ex)
        {
            // Exceptions stop here, so btnSalvar_Clicked still shows the popup and closes the page
            // after a failed registration.
            LoggerHelper.GeraLog($"Erro ao cadastrar o totem no DALVITIX 7: {ex.Message} - StackTrace: {ex.StackTrace}");
        }
    }

    private static string ObtemIpLocal(string endereco)
    {
        try
        {
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Connecting a UDP socket sends no packet; it only makes the OS choose the local
            // interface that routes to the server, and that interface's IPv4 address is returned.
            // The port only has to be valid.
            socket.Connect(endereco, 65530);
            return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
        }
        catch
        {
            // A name that does not resolve, an IPv6-only result or no route gives an empty string
            // instead of an exception.
            return string.Empty;
        }
    }

    private static void PreenchePicker<T>(Picker picker, T valor) where T : struct, Enum
    {
        picker.ItemsSource = Enum.GetNames<T>();
        // Items are the enum's names; a saved value with no name gives its number as text, which
        // matches no item and leaves nothing selected.
        picker.SelectedItem = valor.ToString();
    }

    /// <summary>
    /// With nothing selected the cast gives null, TryParse fails and the enum's zero value is
    /// returned.
    /// </summary>
    private static T LePicker<T>(Picker picker) where T : struct, Enum => Enum.TryParse<T>(picker.SelectedItem as string, out var valor) ? valor : default;

    /// <summary>
    /// For example "12" gives 12, while "", null or "12a" give padrao.
    /// </summary>
    private static int LeInteiro(Entry entry, int padrao) => int.TryParse(entry.Text, out var valor) ? valor : padrao;

    #endregion Metodos
}
