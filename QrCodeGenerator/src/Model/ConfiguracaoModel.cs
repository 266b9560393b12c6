/*
 * SQLite-mapped settings record (table tbConfiguracao) holding connection, proxy, printer,
 * ticket-layout, QR code and ping options. Most strings start empty rather than null, and several
 * numeric fields start with non-zero defaults, so a freshly created instance already has usable
 * printer and timing values. No property carries a key attribute, and the record has no methods;
 * reading and writing it is done by other code.
 */
using SQLite;
using QrCodeGenerator.Enumerates;

namespace QrCodeGenerator.Model
{
    [Table("tbConfiguracao")]
    public class ConfiguracaoModel
    {
        /// <summary>
        /// Starts as an empty string; no attribute on it marks it as the table key.
        /// </summary>
        public string Guid { get; set; } = "";

        public bool ICMP { get; set; }
        public string Endereco { get; set; } = "";
        public int PortaTCP { get; set; }
        public int CodigoAssociado { get; set; }
        public string ChaveCriptogradia { get; set; } = String.Empty;
        public string PalavraChave { get; set; } = String.Empty;
        public string Proxy { get; set; } = String.Empty;
        public string ProxyPort { get; set; } = String.Empty;
        public string NomeLoja { get; set; } = String.Empty;
        /// <summary>
        /// Kept as a string, unlike the integer PortaTCP.
        /// </summary>
        public string Porta { get; set; } = "";
        public bool BtnPreferencialHabilitado { get; set; }
        public bool BtnPreferencialMaisHabilitado { get; set; }
        public string TextoAtendimentoNormal { get; set; } = String.Empty;
        public string TextoAtendimentoPreferencial { get; set; } = String.Empty;
        public string TextoAtendimentoPreferencialMais { get; set; } = String.Empty;
        public bool HabilitaSenhaAcesso { get; set; }
        public string SenhaConfig { get; set; } = String.Empty;
        public EnumTipoImpressora TipoImpressora { get; set; }
        public bool ImpressaoHabilitada { get; set; }
        public bool ExibicaoQrCodeHabilitada { get; set; }
        public EnumTamanhosQrCode TamanhoQrCode { get; set; }
        public EnumTamanhoFontes TamanhoFonteSenha { get; set; }
        public EnumTamanhoFontes TamanhoFonteCabecalho1 { get; set; }
        public EnumTamanhoFontes TamanhoFonteCabecalho2 { get; set; }
        public EnumTamanhoFontes TamanhoFonteTipoSenha { get; set; }
        public bool Cabecalho1Habilitado { get; set; }
        public bool Cabecalho2Habilitado { get; set; }
        public bool QrCodeHabilitado { get; set; }
        /// <summary>
        /// Declared nullable even though it is initialised to empty, so callers must still handle
        /// null after a load.
        /// </summary>
        public string? Cabecalho1Texto { get; set; } = String.Empty;
        public string? Cabecalho2Texto { get; set; } = String.Empty;
        public bool DataHoraHabilitado { get; set; }
        public string NomeImpressoraBluetooth { get; set; } = String.Empty;
        public bool ImprimirQrCodeClienteHabilitado { get; set; }
        public bool ImprimirLogotipo { get; set; }
        public string CaminhoImagemLogotipo { get; set; } = String.Empty;
        public bool ProxyHabilitado { get; set; }
        public EnumModoQrCode OpcaoPopup { get; set; }
        public bool MultidepartamentoHabilitado { get; set; }
        /// <summary>
        /// A new record defaults to a fixed printer name, so printing by name works before the user
        /// configures anything.
        /// </summary>
        public string NomeImpressoraEscPos { get; set; } = "EPSON TM-T20 Receipt";
        public EnumTipoConexaoESCPOS TipoConexaoESCPOS { get; set; }
        /// <summary>
        /// Network printer port defaults to 9100.
        /// </summary>
        public int PortaRedeESCPOS { get; set; } = 9100;
        /// <summary>
        /// Has no initializer, so it is null until assigned or loaded.
        /// </summary>
        public string IPRedeESCPOS { get; set; }
        /// <summary>
        /// Serial port name defaults to "COM5"; used together with BaudRateESCPOS, which defaults
        /// to 9600.
        /// </summary>
        public string NomePortaCOMESCPOS { get; set; } = "COM5";
        public EnumTipoTemporizacaoQRCode TipoTemporizacaoQrCode { get; set; }
        /// <summary>
        /// Starts at 8; its unit is not fixed by this class.
        /// </summary>
        public int TempoQrCode { get; set; } = 8;
        public bool ExibeTipoAtendimentoHabilitado { get; set; }
        public int BaudRateESCPOS { get; set; } = 9600;
        public bool ExibeSeta { get; set; }
        public EnumExibicaoSeta OpcaoExibicaoSeta { get; set; }
        public bool HabilitaPing { get; set; }
        /// <summary>
        /// Starts at 3; it applies together with HabilitaPing.
        /// </summary>
        public int TempoPing { get; set; } = 3;
        public DateTime UltimaAlteracao { get; set; }
    }
}
