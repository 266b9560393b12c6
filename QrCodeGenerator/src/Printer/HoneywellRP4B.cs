/*
 * Builds byte commands for a Bluetooth label printer and decodes its status replies. The printing
 * override first calls GetContinuousPaperSize, which picks a layout from the shared configuration
 * and stores row positions in the _pos fields. It then appends commands to SendCommands in a fixed
 * order: paper length, label start, dot size, justification, text lines, an optional QR code and
 * the end-of-label command. Text and QR commands clamp row and column to four zero-padded digits
 * and encode their content as UTF-8. For status, ComandoStatus supplies the query bytes and
 * InterpretaComandoStatus walks the reply byte by byte, turning each position into a flag that is
 * logged when it changes.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using Microsoft.Maui.Platform;
using System;
using System.Text;
using System.Threading.Tasks;

namespace QrCodeGenerator.Printer
{
    public class HoneywellRP4B : TotemPrinterBluetooth
    {
        /// <summary>
        /// Positions of bytes in the status reply, numbered from 1 so that the reply's zero-based
        /// index i maps to value i+1; members with no case in PreencherStatus are read and ignored.
        /// </summary>
        protected enum HoneWellRP4ExtendedStatus
        {
            InterpreterBusy = 1,
            ParperOutOrFault,
            RibbonOutOrFault,
            PrintingBatch,
            BusyPrinting,
            PrinterPaused,
            LabelPresented,
            RewinderOutOrFault,
            DoisPontos,//Do Manual
            CutterFault,
            PaperOut,
            RibbonSaverFault,
            PrintHeadUp,
            TopOfFormFault,
            RibbonLow,
            NotUsed16,
            NotUsed17,
            DoisPontos18, //Do Manual Tambem
            Ready,
            WaitingForSignal,
            WaitingForData,
            Com1HasDataNotParsed,
            NotUsed23,
            NotUsed24,
            NotUsed25,
            NotUsed26,
        }

        /// <summary>
        /// Read-only views of the flags filled by InterpretaComandoStatus; each stays false until a
        /// complete reply sets it.
        /// </summary>
        public bool InterpreterBusy => _InterpreterBusy;
        public bool ParperOutOrFault => _ParperOutOrFault;
        public bool RibbonOutOrFautl => _RibbonOutOrFault;
        public bool PrintingBatch => _PrintingBatch;
        public bool BusyPrinting => _BusyPrinting;
        public bool PrinterPaused => _PrinterPaused;
        public bool LabelPresented => _LabelPresented;
        public bool RewinderOutOrFault => _RewinderOutOrFault;
        public bool CutterFault => _CutterFault;
        public bool PaperOut => _PaperOut;
        public bool RibbonSaverFault => _RibbonSaverFault;
        public bool PrintHeadUp => _PrintHeadUp;
        public bool TopOfFormFault => _TopOfFormFault;
        public bool RibbonLow => _RibbonLow;
        public bool Ready => _ready;
        public bool WaitingForSignal => _WaitingForSignal;
        public bool WaitingForData => _WaitingForData;
        public bool Com1HasDataNotParsed => _Com1HasDataNotParsed;

        /// <summary>
        /// Time the last incomplete-reply warning was logged; null until the first one, and used to
        /// limit that warning to one entry per 30 seconds.
        /// </summary>
        private DateTime? dataUltimoLogStatusIncompleto;

        /// <summary>
        /// Only sets the inherited _bluetoothNamePattern and _getStatus fields; no commands are
        /// queued here.
        /// </summary>
        public HoneywellRP4B()
        {
            _bluetoothNamePattern = "honeyWell";
            _getStatus = true;
        }

        /// <summary>
        /// Members hold character codes, so casting one to byte gives the letter sent after 0x4A,
        /// e.g. Center becomes 'C'.
        /// </summary>
        protected enum TextJustification //No honeyWell a justificaçã é alinhada com a letra
        {
            Left = 'L',
            Center = 'C',
            Right = 'R',
        }

        /// <summary>
        /// Casting to byte gives the digit '1' to '4' that PrintString places first in each text
        /// command.
        /// </summary>
        protected enum TextRotation
        {
            Grau_0 = '1',
            Grau_90 = '2',
            Grau_180 = '3',
            Grau_270 = '4',
        }

        /// <summary>
        /// Two-byte prefix: 0x01 followed by 'L'.
        /// </summary>
        protected byte[] GetLabelFormatingCommandHeader()
        {
            return new byte[] { 0x01, (byte)'L' };
        }

        /// <summary>
        /// Three bytes: 0x4A, the enum's letter and a carriage return (0x0D), the terminator that
        /// ends every command built in this class.
        /// </summary>
        protected void JustifyText(TextJustification justification)
        {
            byte[] comandojustificacao = new byte[] { 0x4A, (byte)justification, 0x0D };
            SendCommands.Add(comandojustificacao);
        }

        /// <summary>
        /// The print method queues this after the paper length and before dot size, justification
        /// and any text command.
        /// </summary>
        protected void IniciaComandoLabel()
        {
            byte[] command = new byte[] { 0x02, (byte)'L', 0x0D };
            SendCommands.Add(command);
        }

        /// <summary>
        /// Clamps size to 0..9999 and sends it as four ASCII digits, e.g. 130 gives "0130" and the
        /// bytes 0x02 'c' '0' '1' '3' '0' 0x0D, while 12345 is cut to 9999.
        /// </summary>
        protected void SetContinuousPaperSize(int size)
        {
            if (size > 9999)
            {
                size = 9999;
            }
            else if (size < 0)
            {
                size = 0;
            }
            // The "0000" format keeps the command at exactly seven bytes; the clamp above ensures
            // no fifth digit or minus sign can appear.
            string tamanhoText = size.ToString("0000");
            byte[] comandotamanho = new byte[] { 0x02, (byte)'c', (byte)tamanhoText[0], (byte)tamanhoText[1], (byte)tamanhoText[2], (byte)tamanhoText[3], 0x0D };
            SendCommands.Add(comandotamanho);
        }

        /// <summary>
        /// Queued last, after every text and QR command of the label: 'E' (0x45) and a carriage
        /// return.
        /// </summary>
        protected void FinalizaComandoLabel()
        {
            byte[] command = new byte[] { 0x45, 0x0D };
            SendCommands.Add(command);
        }

        /// <summary>
        /// Width accepts only 1 or 2 and height only 1, 2 or 3; anything else falls back to 1, so
        /// each is one digit, e.g. (2, 2) gives 'D' '2' '2' 0x0D and (5, 0) gives 'D' '1' '1' 0x0D.
        /// </summary>
        protected void SetDotSize(int widhtMultiplier, int heightMultiplier) //1 ou 2
        {
            int widhtMultiplierTmp = widhtMultiplier;
            int heightMultiplierTmp = heightMultiplier;
            if (widhtMultiplier != 1 && widhtMultiplier != 2)
            {
                widhtMultiplierTmp = 1;
            }
            if (heightMultiplier != 1 && heightMultiplier != 2 && heightMultiplier != 3) //x3 Somente para linguagem PostScript
            {
                heightMultiplierTmp = 1;
            }
            byte[] comandoTamanho = new byte[] { 0x44, (byte)widhtMultiplierTmp.ToString()[0], (byte)heightMultiplierTmp.ToString()[0], 0x0D };
            SendCommands.Add(comandoTamanho);
        }

        /// <summary>
        /// Retorna o byte referente ao tamanho:
        /// 1 a 9 numericos, A a Z e a a z
        /// </summary>
        protected byte GetHoneyWellSizeMultiplier(int size)
        {
            // Clamps to 1..61 and maps to one ASCII character: 1–9 become '1'–'9', 10–35 become
            // 'A'–'Z' (10 + 55 = 65, 'A') and 36–61 become 'a'–'z' (36 + 61 = 97, 'a'); so 0 gives
            // '1' and 100 gives 'z'.
            int tamanho = size;
            if (size > 61)
            {
                tamanho = 61;
            }
            else if (size < 1)
            {
                tamanho = 1;
            }
            if (tamanho >= 1 && tamanho <= 9)
            {
                return (byte)tamanho.ToString()[0];
            }
            else
            {
                if (tamanho >= 10 && tamanho <= 35)
                {
                    return (byte)(tamanho + 55);
                }
                else if (tamanho >= 36 && tamanho <= 61)
                {
                    return (byte)(tamanho + 61);
                }
            }
            return 1;
        }

        ///Dependendo da fonte selecionada é necessario campos a mais, para isso criamos uma função.
        protected byte[] AnalisaCamposExtrasFonte(byte fontSelecionada, int tamanho)
        {
            // Height is clamped to 0..999 so it always fits the three-digit field built below.
            if (tamanho > 999)
            {
                tamanho = 999;
            }
            else if (tamanho < 0)
            {
                tamanho = 0;
            }
            // Every branch returns exactly three bytes, so the text command built by PrintString
            // keeps a fixed layout; here those three bytes are zeros.
            if ((fontSelecionada >= '0' && fontSelecionada <= '8') || fontSelecionada == 'X' || fontSelecionada == 'Y') //Sem campo extra
            {
                return new byte[3];
            }
            else if (fontSelecionada == '9') //Campo Extra Pré definido 
            {
                // Font '9' ignores tamanho and returns the fixed bytes 'A' '0' '8'; PrintString
                // always selects this font.
                return new byte[] { (byte)'A', (byte)'0', (byte)'8' };
            }
            else if ((fontSelecionada >= 'A' && fontSelecionada <= 'T') || (fontSelecionada >= 'a' && fontSelecionada <= 'z')) //Campo Extra para Altura da fonte
            {
                // Height as three digits, e.g. tamanho 10 gives "010", sent as '0' '1' '0'.
                string texto = tamanho.ToString("000");
                return new byte[] { (byte)texto[0], (byte)texto[1], (byte)texto[2] };
            }
            else
            {
                // Any font outside the listed ranges also gets three zero bytes.
                return new byte[3];
            }
        }

        /// <param name="size">Tamanho de 1 a 4</param>
        /// <param name="rowPosition">Rara posição extrema (0000 a 9999)</param>
        /// <param name="columPosition">Rara posição horizontal (0000 a 9999)</param>
        protected void PrintQRCode(string conteudo, int size, int rowPosition, int columPosition)
        {
            // Row and column are clamped to 0..9999 so ToString("0000") always yields exactly four
            // digits for the fixed-width position fields.
            if (rowPosition > 9999)
            {
                rowPosition = 9999;
            }
            else if (rowPosition < 0)
            {
                rowPosition = 0;
            }
            if (columPosition > 9999)
            {
                columPosition = 9999;
            }
            else if (columPosition < 0)
            {
                columPosition = 0;
            }
            string linha = rowPosition.ToString("0000");
            string coluna = columPosition.ToString("0000");
            byte sizeHoneywell = GetHoneyWellSizeMultiplier(size);
            //Padronizando como UTF 8 encode, resolve o problema de caracteres acentuados (diferente de tratar string por bytes, não é a string inteira, apenas cada caractere por byte)
            byte[] conteudoQrCodeBytes = Encoding.UTF8.GetBytes(conteudo);
            byte[] posicaoLinha = new byte[] { (byte)linha[0], (byte)linha[1], (byte)linha[2], (byte)linha[3] };
            byte[] posicaoColuna = new byte[] { (byte)coluna[0], (byte)coluna[1], (byte)coluna[2], (byte)coluna[3] };
            // Nine-byte prefix: "1W1d", the mapped size character, the first character of size and
            // "000"; with size 2 it reads "1W1d22000".
            byte[] comando = new byte[] { (byte)'1', (byte)'W', (byte)'1', (byte)'d', sizeHoneywell, (byte)size.ToString()[0], (byte)'0', (byte)'0', (byte)'0' };
            // Length is prefix 9 + row 4 + column 4 + UTF-8 byte count + 2 carriage returns, e.g.
            // content "ABC" gives 22 bytes; the byte count is used rather than string length
            // because accented characters take two bytes.
            byte[] comandoPrintString = new byte[comando.Length + posicaoLinha.Length + posicaoColuna.Length + conteudoQrCodeBytes.Length + 2];
            int index = 0;

            // index tracks the next free slot; each copy advances it by the piece's length so the
            // pieces sit back to back.
            Array.Copy(comando, 0, comandoPrintString, 0, comando.Length);
            index += comando.Length;
            Array.Copy(posicaoLinha, 0, comandoPrintString, index, posicaoLinha.Length);
            index += posicaoLinha.Length;
            Array.Copy(posicaoColuna, 0, comandoPrintString, index, posicaoColuna.Length);
            index += posicaoColuna.Length;
            Array.Copy(conteudoQrCodeBytes, 0, comandoPrintString, index, conteudoQrCodeBytes.Length);
            index += conteudoQrCodeBytes.Length;
            // The QR command ends with two carriage returns, where PrintString ends with one.
            comandoPrintString[index] = 0x0D;
            index++;
            comandoPrintString[index] = 0x0D;

            SendCommands.Add(comandoPrintString);
        }

        /// <param name="widhtMultiplier">Tamanho de 1 a 9, A a Z e a a z</param>
        /// <param name="heightMultiplier">O mesmo do de cima</param>
        /// <param name="rowPosition">Rara posição extrema (0000 a 9999)</param>
        /// <param name="columPosition">Rara posição horizontal (0000 a 9999)</param>
        /// <param name="barcodeHeight">Altura do código de barra (1 a 910)</param>
        protected void PrintString(string text, int widhtMultiplier, int heightMultiplier, int rowPosition, int columPosition, TextRotation rotacao = TextRotation.Grau_0, int barcodeHeight = 10)
        {
            // Same clamping as PrintQRCode, so a negative row such as _posSenha - 30 with
            // _posSenha 20 (-10) is sent as "0000".
            if (rowPosition > 9999)
            {
                rowPosition = 9999;
            }
            else if (rowPosition < 0)
            {
                rowPosition = 0;
            }
            if (columPosition > 9999)
            {
                columPosition = 9999;
            }
            else if (columPosition < 0)
            {
                columPosition = 0;
            }
            string linha = rowPosition.ToString("0000");
            string coluna = columPosition.ToString("0000");
            //Padronizando como UTF 8 encode, resolve o problema de caracteres acentuados (diferente de tratar string por bytes, não é a string inteira, apenas cada caractere por byte)
            byte[] conteudoTextoBytes = Encoding.UTF8.GetBytes(text);
            // Layout: rotation, font '9', width and height characters, three extra font bytes,
            // row, column, UTF-8 text and one carriage return; e.g. "Senha: 7" at row 170, column
            // 200, sizes 1 and 1 gives "1911A0801700200Senha: 7" plus CR, 24 bytes.
            byte rotacaoTexto = (byte)rotacao;
            byte fonte = (byte)'9';
            byte widhtMultiplierHoneyWell = GetHoneyWellSizeMultiplier(widhtMultiplier);
            byte heightMultiplierHoneyWell = GetHoneyWellSizeMultiplier(heightMultiplier);
            byte[] comandoGeralPrintString = new byte[] { rotacaoTexto, fonte, widhtMultiplierHoneyWell, heightMultiplierHoneyWell };
            byte[] extraFormatField = AnalisaCamposExtrasFonte(fonte, barcodeHeight);
            byte[] posicaoLinha = new byte[] { (byte)linha[0], (byte)linha[1], (byte)linha[2], (byte)linha[3] };
            byte[] posicaoColuna = new byte[] { (byte)coluna[0], (byte)coluna[1], (byte)coluna[2], (byte)coluna[3] };
            // Buffer is the sum of the pieces plus one byte for the final carriage return.
            byte[] comando = new byte[comandoGeralPrintString.Length + extraFormatField.Length + posicaoLinha.Length + posicaoColuna.Length + conteudoTextoBytes.Length + 1];
            int index = 0;

            Array.Copy(comandoGeralPrintString, 0, comando, 0, comandoGeralPrintString.Length);
            index += comandoGeralPrintString.Length;
            Array.Copy(extraFormatField, 0, comando, index, extraFormatField.Length);
            index += extraFormatField.Length;
            Array.Copy(posicaoLinha, 0, comando, index, posicaoLinha.Length);
            index += posicaoLinha.Length;
            Array.Copy(posicaoColuna, 0, comando, index, posicaoColuna.Length);
            index += posicaoColuna.Length;
            Array.Copy(conteudoTextoBytes, 0, comando, index, conteudoTextoBytes.Length);
            index += conteudoTextoBytes.Length;

            comando[index] = 0x0D;
            SendCommands.Add(comando);
        }

        /// <summary>
        /// Chooses a layout from which headers are enabled with non-empty text and whether the QR
        /// code is on, writes row positions into the _pos fields and returns the paper length: 130
        /// with the QR code, 60 without. It must run before the PrintString calls that read those
        /// fields.
        /// </summary>
        protected int GetContinuousPaperSize()
        {
            if (VariaveisShared.ConfiguracaoModel.Cabecalho1Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto))
            {
                // Header 2 only gets a row when header 1 is also present; the outer else branch
                // sets _posCabecalho2 to 0.
                if (VariaveisShared.ConfiguracaoModel.Cabecalho2Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto))
                {
                    //Print Senha - Com cabecalho1, cabecalho2 e qrCode
                    if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
                    {
                        // Three text rows 30 apart (230, 200, 170), with the QR code at row 40.
                        _posCabecalho1 = 230;
                        _posCabecalho2 = 200;
                        _posSenha = 170;
                        _posQrCode = 40;
                        return 130;
                    }
                    else
                    {//Print Senha - Com cabecalho1 e cabecalho2
                        _posCabecalho1 = 80;
                        _posCabecalho2 = 50;
                        _posSenha = 20;
                        _posQrCode = 0;
                        return 60;
                    }
                }
                else
                {
                    // Header 1 alone, without QR code: header at 60, ticket line at 30.
                    if (!VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
                    {
                        //Print Senha - Com cabecalho1
                        _posCabecalho1 = 60;
                        _posCabecalho2 = 0;
                        _posSenha = 30;
                        _posQrCode = 0;
                        return 60;
                    }
                    else
                    {
                        //Print Senha - Com senha, qrcode e cabecalho1
                        _posCabecalho1 = 200;
                        _posCabecalho2 = 0;
                        _posSenha = 170;
                        _posQrCode = 40;
                        return 130;
                    }
                }
            }
            else
            {
                //Print Senha - Com qrCode e apenas Senha
                if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
                {
                    // No header 1, so neither header is given a row even if header 2 is enabled.
                    _posCabecalho1 = 0;
                    _posCabecalho2 = 0;
                    _posSenha = 170;
                    _posQrCode = 40;
                    return 130;
                }
                else
                {
                    _posCabecalho1 = 0;
                    _posCabecalho2 = 0;
                    _posSenha = 50;
                    _posQrCode = 0;
                    return 60;
                }
            }
        }

        /// <summary>
        /// Row positions written by GetContinuousPaperSize and read by the print method; 0 is used
        /// for lines the chosen layout leaves out.
        /// </summary>
        protected int _posCabecalho1 = 0;
        protected int _posCabecalho2 = 0;
        protected int _posSenha = 0;
        protected int _posQrCode = 0;
        /// <summary>
        /// Returns false without queueing anything when VerificarConexao fails; otherwise queues
        /// the whole label into SendCommands and returns true. Header, ticket and service-type
        /// lines all go at column 200, the QR code at column 135.
        /// </summary>
        public override async Task<bool> PrintSenhaAlnolorBrasil(string senha, string conteudoQrCode, string dateTimeSenha)
        {
            if (!await VerificarConexao())
                return false;

            // Paper length goes first, and this call also sets the _pos fields used by every
            // PrintString below.
            SetContinuousPaperSize(GetContinuousPaperSize());

            IniciaComandoLabel();

            // Dot size and justification are queued once, before any text command of the label.
            SetDotSize(2, 2); //Multipliquei o tamanho da fonte (Tamanho e Altura) do título.
            JustifyText(TextJustification.Center);

            if (VariaveisShared.ConfiguracaoModel.Cabecalho1Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto))
            {
                PrintString(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto, 1, 1, _posCabecalho1, 200);
            }
            if (VariaveisShared.ConfiguracaoModel.Cabecalho2Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto))
            {
                PrintString(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto, 1, 1, _posCabecalho2, 200);
            }
            PrintString("Senha: " + senha, 1, 1, _posSenha, 200);
            if (VariaveisShared.ConfiguracaoModel.ExibeTipoAtendimentoHabilitado)
            {
                // Placed at _posSenha - 30, e.g. row 140 when _posSenha is 170.
                PrintString(ObtemDescricaoPorTipoSenha(), 1, 1, _posSenha - 30, 200);
            }
            if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
            {
                // Size 2 maps to '2' in both size bytes of the QR command.
                PrintQRCode(conteudoQrCode, 2, _posQrCode, 135);
            }
            // The end-of-label command must stay last so it follows every queued text and QR
            // command.
            FinalizaComandoLabel();
            return true;
        }

        #region Status
        /// <summary>
        /// Status query: 0x01, 'A' (0x41) and a carriage return.
        /// </summary>
        public override byte[] ComandoStatus()
        {
            return new byte[] { 0x01, 0x41, 0x0D };
        }

        /// <summary>
        /// A reply counts as complete only if it is non-null, non-empty and ends with a carriage
        /// return; anything else leaves every flag unchanged.
        /// </summary>
        public override void InterpretaComandoStatus(byte[] resposta)
        {
            if (resposta != null && resposta.Length > 0 && resposta[resposta.Length - 1] == 0x0D)
            {
                // Every byte, including the trailing carriage return, is passed on; positions with
                // no case in PreencherStatus, or beyond the enum, fall through the switch without
                // effect.
                for (int i = 0; i < resposta.Length; i++)
                {
                    PreencherStatus(resposta[i], (HoneWellRP4ExtendedStatus)(i + 1));
                    //O protocolo da resposta do Status, segue a ordem de acordo com a tabela contida no manual da Honeywell
                }
            }
            else
            {
                // Logs on the first incomplete reply, then at most once per 30000 ms however many
                // bad replies arrive.
                if (!dataUltimoLogStatusIncompleto.HasValue || (dataUltimoLogStatusIncompleto.HasValue && DateTime.Now.Subtract(dataUltimoLogStatusIncompleto.Value).TotalMilliseconds >= 30000))
                {
                    dataUltimoLogStatusIncompleto = DateTime.Now;
                    LoggerHelper.GeraLog(" HoneWellRP4 pacote de status recebido incompleto!");
                }
            }
        }

        /// <summary>
        /// The flag becomes true only when the byte is 0x59 ('Y'); any other byte makes it false.
        /// The old value is kept first to detect a change, e.g. false then 'Y' logs "mudou para
        /// True" when geraLog is set, while 'Y' then 'Y' logs nothing.
        /// </summary>
        protected void AnalisaMudancaStatusEGeralog(ref bool variavel, byte novoDado, string nome, bool geraLog = false)
        {
            bool mudancaDetectada = variavel;
            variavel = novoDado == 0x59;
            mudancaDetectada = !(mudancaDetectada == variavel);
            if (mudancaDetectada && geraLog)
            {
                LoggerHelper.GeraLog($" HoneWellRP4 {nome} mudou para {variavel}");
            }
        }

        /// <summary>
        /// Most flags log every change; InterpreterBusy, PrintingBatch, BusyPrinting,
        /// PrinterPaused, LabelPresented and Com1HasDataNotParsed log only while a debugger is
        /// attached.
        /// </summary>
        protected void PreencherStatus(byte dado, HoneWellRP4ExtendedStatus status)
        {
            switch (status)
            {
                case HoneWellRP4ExtendedStatus.InterpreterBusy:
                    AnalisaMudancaStatusEGeralog(ref _InterpreterBusy, dado, nameof(InterpreterBusy), System.Diagnostics.Debugger.IsAttached);
                    break;
                case HoneWellRP4ExtendedStatus.ParperOutOrFault:
                    AnalisaMudancaStatusEGeralog(ref _ParperOutOrFault, dado, "PaperOutOrFault", true);
                    break;
                case HoneWellRP4ExtendedStatus.RibbonOutOrFault:
                    AnalisaMudancaStatusEGeralog(ref _RibbonOutOrFault, dado, "RibbonOutOrFault", true);
                    break;
                case HoneWellRP4ExtendedStatus.PrintingBatch:
                    AnalisaMudancaStatusEGeralog(ref _PrintingBatch, dado, nameof(PrintingBatch), System.Diagnostics.Debugger.IsAttached);
                    break;
                case HoneWellRP4ExtendedStatus.BusyPrinting:
                    AnalisaMudancaStatusEGeralog(ref _BusyPrinting, dado, nameof(BusyPrinting), System.Diagnostics.Debugger.IsAttached);
                    break;
                case HoneWellRP4ExtendedStatus.PrinterPaused:
                    AnalisaMudancaStatusEGeralog(ref _PrinterPaused, dado, nameof(PrinterPaused), System.Diagnostics.Debugger.IsAttached);
                    break;
                case HoneWellRP4ExtendedStatus.LabelPresented:
                    AnalisaMudancaStatusEGeralog(ref _LabelPresented, dado, nameof(LabelPresented), System.Diagnostics.Debugger.IsAttached);
                    break;
                case HoneWellRP4ExtendedStatus.RewinderOutOrFault:
                    AnalisaMudancaStatusEGeralog(ref _RewinderOutOrFault, dado, nameof(RewinderOutOrFault), true);
                    break;
                case HoneWellRP4ExtendedStatus.CutterFault:
                    AnalisaMudancaStatusEGeralog(ref _CutterFault, dado, nameof(CutterFault), true);
                    break;
                case HoneWellRP4ExtendedStatus.PaperOut:
                    AnalisaMudancaStatusEGeralog(ref _PaperOut, dado, nameof(PaperOut), true);
                    break;
                case HoneWellRP4ExtendedStatus.RibbonSaverFault:
                    AnalisaMudancaStatusEGeralog(ref _RibbonSaverFault, dado, nameof(RibbonSaverFault), true);
                    break;
                case HoneWellRP4ExtendedStatus.PrintHeadUp:
                    AnalisaMudancaStatusEGeralog(ref _PrintHeadUp, dado, nameof(PrintHeadUp), true);
                    break;
                case HoneWellRP4ExtendedStatus.TopOfFormFault:
                    AnalisaMudancaStatusEGeralog(ref _TopOfFormFault, dado, nameof(TopOfFormFault), true);
                    break;
                case HoneWellRP4ExtendedStatus.RibbonLow:
                    AnalisaMudancaStatusEGeralog(ref _RibbonLow, dado, nameof(RibbonLow), true);
                    break;
                case HoneWellRP4ExtendedStatus.Ready:
                    AnalisaMudancaStatusEGeralog(ref _ready, dado, nameof(Ready), true);
                    break;
                case HoneWellRP4ExtendedStatus.WaitingForSignal:
                    AnalisaMudancaStatusEGeralog(ref _WaitingForSignal, dado, nameof(WaitingForSignal), true);
                    break;
                case HoneWellRP4ExtendedStatus.WaitingForData:
                    AnalisaMudancaStatusEGeralog(ref _WaitingForData, dado, nameof(WaitingForData), true);
                    break;
                case HoneWellRP4ExtendedStatus.Com1HasDataNotParsed:
                    AnalisaMudancaStatusEGeralog(ref _Com1HasDataNotParsed, dado, nameof(Com1HasDataNotParsed), System.Diagnostics.Debugger.IsAttached);
                    break;
            }
        }

        /// <summary>
        /// Backing flags, all false at construction and written only by ref through
        /// AnalisaMudancaStatusEGeralog.
        /// </summary>
        private bool _InterpreterBusy = false;
        private bool _ParperOutOrFault = false;
        private bool _RibbonOutOrFault = false;
        private bool _PrintingBatch = false;
        private bool _BusyPrinting = false;
        private bool _PrinterPaused = false;
        private bool _LabelPresented = false;
        private bool _RewinderOutOrFault = false;
        private bool _CutterFault = false;
        private bool _PaperOut = false;
        private bool _RibbonSaverFault = false;
        private bool _PrintHeadUp = false;
        private bool _TopOfFormFault = false;
        private bool _RibbonLow = false;
        private bool _ready = false;
        private bool _WaitingForSignal = false;
        private bool _WaitingForData = false;
        private bool _Com1HasDataNotParsed = false;



        #endregion



        #region SenhaAlnolor
        /// <summary>
        /// Picks the configured text for the current VariaveisShared.TipoAtendimento; any other
        /// value yields an empty string, which PrintString still queues as a line with no text.
        /// </summary>
        private string ObtemDescricaoPorTipoSenha()
        {
            switch (VariaveisShared.TipoAtendimento)
            {
                case EnumTipoAtendimento.Normal:
                    return VariaveisShared.ConfiguracaoModel.TextoAtendimentoNormal;
                case EnumTipoAtendimento.Preferencial:
                    return VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencial;
                case EnumTipoAtendimento.Preferencial_Mais:
                    return VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencialMais;
                default: return string.Empty;
            }
        }
        #endregion
    }
}
