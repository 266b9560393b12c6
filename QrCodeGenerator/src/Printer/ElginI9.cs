/*
 * Drives an Elgin i9 over USB through P/Invoke calls into the native E1_Impressora01.dll. The
 * constructor loads the x64 or x86 copy of that library from the lib folder under the application
 * base directory. Connect opens the connection and, when no poller is running, starts a background
 * task that reads cover and paper status and records it in mutually exclusive boolean flags.
 * Printing issues one native call per element and keeps each return code in _termica, so only the
 * final cut call decides success. _Conectado is shared between the print path and the poller: null
 * means not yet checked, and the poller stops once it becomes false or Dispose clears
 * _threadGetMensagem.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using System.Runtime.InteropServices;

namespace QrCodeGenerator.Printer
{
    internal class ElginI9 : TotemPrinter
    {
        /// <summary>
        /// Tri-state connection flag. Starting at null guarantees that the first result from
        /// Connect or VerifyConnection is logged and stored.
        /// </summary>
        protected bool? _Conectado = null;
        protected bool _PrinterNormal = false;
        protected bool _PrinterTampaAberta = false;
        protected bool _SemPapel = false;
        protected bool _PapelAcabando = false;
        protected bool _OutrosErros = false;
        /// <summary>
        /// Set before the poller task starts and cleared when it ends, so only one poller runs at a
        /// time. Clearing it from outside also stops the loop.
        /// </summary>
        protected bool _threadGetMensagem = false;
        /// <summary>
        /// Return code of the most recent native call. Each call overwrites it, and 0 is treated as
        /// success.
        /// </summary>
        protected int _termica = 0;

        /// <summary>
        /// Resolved by file name. The constructor loads the architecture-specific copy before any
        /// of these declarations are called.
        /// </summary>
        [DllImport("E1_Impressora01.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int AbreConexaoImpressora(int tipo, string modelo, string conexao, int parametro);

        [DllImport("E1_Impressora01.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int InicializaImpressora();

        [DllImport("E1_Impressora01.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int AvancaPapel(int linhas);

        [DllImport("E1_Impressora01.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int StatusImpressora(int param);

        [DllImport("E1_Impressora01.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ImpressaoTexto(string dados, int posicao, int stilo, int tamanho);

        [DllImport("E1_Impressora01.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ImpressaoQRCode(string dados, int tamanho, int nivelCorrecao);

        [DllImport("E1_Impressora01.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int FechaConexaoImpressora();

        [DllImport("E1_Impressora01.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int Corte(int avanco);

        /// <summary>
        /// -1 until the poller's first read. They hold the raw return values of StatusImpressora.
        /// </summary>
        protected int _printerStatusPapel = -1;
        protected int _printerStatusTampa = -1;
        protected int _printerStatus = -1;

        #region Construtor

        /// <summary>
        /// A 32-bit process cannot load a 64-bit DLL, so the folder is chosen from the process
        /// bitness. Setting _getStatus enables the status poller that Connect starts.
        /// </summary>
        public ElginI9()
        {
            if (Environment.Is64BitProcess)
            {
                NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "lib", "x64", "E1_Impressora01.dll"));
            }
            else
            {
                NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "lib", "x86", "E1_Impressora01.dll"));
            }

            _getStatus = true;
        }
        #endregion

        /// <summary>
        /// Opens a USB connection for model "i9", and a native return of 0 counts as connected. The
        /// poller may start before _Conectado is set. While _Conectado is still null the poller
        /// only sleeps, and if the connection failed it exits once _Conectado becomes false.
        /// </summary>
        public override Task<bool> Connect()
        {
            try
            {
                bool boConnected = false;
                var response = AbreConexaoImpressora(1, "i9", "USB", 0);
                _termica = InicializaImpressora();

                if (!_threadGetMensagem)
                {
                    _threadGetMensagem = true;
                    if (_getStatus)
                    {
                        Task.Factory.StartNew(GetStatusFromPrinter, new System.Threading.CancellationToken(), TaskCreationOptions.None, TaskScheduler.Default);
                    }
                }

                if (response == 0)
                {
                    boConnected = true;
                }

                // Logs only when the state changes, or on the very first check. The unconditional
                // log below runs on every call.
                if(_Conectado == null || boConnected != _Conectado)
                {
                    _Conectado = boConnected;

                    LoggerHelper.GeraLog($"Impressora ElginI9 status da conexão: {_Conectado}");
                }

                LoggerHelper.GeraLog($"Impressora ElginI9 conectada: {boConnected}");
                return Task.FromResult(boConnected);
            }
            catch (Exception ex)
            {
                // Any native or task-start failure surfaces as a new Exception whose message
                // carries the original stack trace.
                throw new Exception($"Não foi possivel se conectar ao impressor -  StackTrace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// The first read happens as soon as _Conectado is true, because dtUltimaLeitura starts at
        /// DateTime.MinValue. Until then the loop sleeps 50 ms per pass, and after the first read
        /// it sleeps 350 ms. Reads then need 1500 ms to have elapsed: four sleeps give 1400 ms,
        /// which is not enough, so the next read comes after five sleeps, about 1750 ms later plus
        /// call time.
        /// </summary>
        protected virtual void GetStatusFromPrinter()
        {
            try
            {
                int timeout = 50;
                DateTime dtUltimaLeitura = DateTime.MinValue;

                while (_Conectado != false && _threadGetMensagem)
                {
                    #region Status da impressora

                    if (_Conectado == true)
                    {
                        if (DateTime.Now.Subtract(dtUltimaLeitura).TotalMilliseconds >= 1500)
                        {
                            dtUltimaLeitura = DateTime.Now;
                            // Paper status is applied after cover status is read, and the cover
                            // result is applied last. Each PreencherStatus call clears the other
                            // flags, so when both values map to known states, the cover state is
                            // what remains.
                            _printerStatusTampa = StatusImpressora(2);
                            _printerStatusPapel = StatusImpressora(3);

                            try
                            {
                                PreencherStatus(_printerStatusPapel, (ElginI9Status)_printerStatusPapel);
                                PreencherStatus(_printerStatusTampa, (ElginI9Status)_printerStatusTampa);
                            }
                            catch (Exception ex)
                            {
                                // A failure in one status update is only logged. Polling continues
                                // on the next pass.
                                LoggerHelper.GeraLog($"ElginI9 erro em preencher status, status recebido: {_printerStatus}. Erro {ex.StackTrace}");
                            }

                            timeout = 350;
                        }
                    }
                    #endregion

                    Thread.Sleep(timeout);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Não foi possivel se conectar ao impressor -  StackTrace: {ex.StackTrace}");
            }

            // Runs after any exit from the loop, whether through the condition or an exception.
            // This lets a later Connect start a fresh poller.
            _threadGetMensagem = false;
            LoggerHelper.GeraLog($"Fechando ElginI9");
        }

        /// <summary>
        /// Logs only on a false-to-true transition, so a repeated status stays silent. Because
        /// PreencherStatus clears the other flags, returning to an earlier state logs it again.
        /// </summary>
        protected void AnalisaMudancaStatusEGeralog(ref bool variavel, string nome)
        {
            if (variavel == false)
            {
                LoggerHelper.GeraLog($"Elgin sinalizou: {nome}");
                variavel = true;
            }
        }

        /// <summary>
        /// A known status sets its own flag and clears the other four, leaving at most one set.
        /// Values that match no case change nothing.
        /// </summary>
        protected void PreencherStatus(int dado, ElginI9Status status)
        {
            switch (status)
            {
                case ElginI9Status.PrinterNormal:
                    AnalisaMudancaStatusEGeralog(ref _PrinterNormal, nameof(ElginI9Status.PrinterNormal));
                    _PrinterTampaAberta = false;
                    _SemPapel = false;
                    _PapelAcabando = false;
                    _OutrosErros = false;

                    break;
                case ElginI9Status.PrintHeadOpen:
                    AnalisaMudancaStatusEGeralog(ref _PrinterTampaAberta, nameof(ElginI9Status.PrintHeadOpen));
                    _PrinterNormal = false;
                    _SemPapel = false;
                    _PapelAcabando = false;
                    _OutrosErros = false;

                    break;
                case ElginI9Status.NoPaperFeed:
                    AnalisaMudancaStatusEGeralog(ref _SemPapel, nameof(ElginI9Status.NoPaperFeed));
                    _PrinterNormal = false;
                    _PrinterTampaAberta = false;
                    _PapelAcabando = false;
                    _OutrosErros = false;

                    break;
                case ElginI9Status.PaperRunningOut:
                    AnalisaMudancaStatusEGeralog(ref _PapelAcabando, nameof(ElginI9Status.PaperRunningOut));
                    _PrinterNormal = false;
                    _PrinterTampaAberta = false;
                    _SemPapel = false;
                    _OutrosErros = false;
                    break;
                case ElginI9Status.OthersErros:
                    AnalisaMudancaStatusEGeralog(ref _OutrosErros, nameof(ElginI9Status.OthersErros));
                    _PrinterNormal = false;
                    _PrinterTampaAberta = false;
                    _SemPapel = false;
                    _PapelAcabando = false;
                    break;
            }
        }

        /// <summary>
        /// Status comes from the polling thread instead, so these byte-command overrides are not
        /// supported and throw.
        /// </summary>
        public override byte[] ComandoStatus()
        {
            throw new NotImplementedException();
        }

        public override void InterpretaComandoStatus(byte[] resposta)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The native close and the poller stop happen only when the last known state is true. When
        /// the state is null or false, only the log line runs.
        /// </summary>
        public override void Dispose()
        {
            LoggerHelper.GeraLog("Fechando ElginI9");

            if (_Conectado == true)
            {
                _termica = FechaConexaoImpressora();
                _threadGetMensagem = false;
            }
        }

        /// <summary>
        /// VerifyConnection already calls Connect when its probe fails, so a false result leads to
        /// a second Connect attempt. Printing continues whether or not that attempt succeeds.
        /// </summary>
        public async override Task<bool> PrintSenhaAlnolorBrasil(string senha, string conteudoQrCode, string dateTimeSenha)
        {
            if (await VerifyConnection() == false)
            {
                await Connect();
            }

            _termica = InicializaImpressora();

            // Each text call uses 1 and 8 for position and style, with the size taken from
            // ConfigFonte. A one-line feed follows each optional section.
            if (VariaveisShared.ConfiguracaoModel.Cabecalho1Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto))
            {
                _termica = ImpressaoTexto(VariaveisShared.ConfiguracaoModel.Cabecalho1Texto, 1, 8, ConfigFonte.ElginFonteCabecalho1());
                _termica = AvancaPapel(1);
            }

            if (VariaveisShared.ConfiguracaoModel.Cabecalho2Habilitado && !string.IsNullOrEmpty(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto))
            {
                _termica = ImpressaoTexto(VariaveisShared.ConfiguracaoModel.Cabecalho2Texto, 1, 8, ConfigFonte.ElginFonteCabecalho2());
                _termica = AvancaPapel(1);
            }

            if (VariaveisShared.ConfiguracaoModel.DataHoraHabilitado && !string.IsNullOrEmpty(dateTimeSenha))
            {
                _termica = ImpressaoTexto(dateTimeSenha, 1, 8, ConfigFonte.ElginFonteSenha());
                _termica = AvancaPapel(1);
            }

            _termica = ImpressaoTexto("Senha: " + senha, 1, 8, ConfigFonte.ElginFonteSenha());
            _termica = AvancaPapel(1);

            // Unlike the other sections, the service-type line gets no one-line feed of its own.
            // The two-line feed below follows it either way.
            if (VariaveisShared.ConfiguracaoModel.ExibeTipoAtendimentoHabilitado)
            {
                _termica = ImpressaoTexto(ObtemDescricaoPorTipoSenha(), 1, 8, ConfigFonte.ElginFonteTipoSenha());
            }

            _termica = AvancaPapel(2);

            if (VariaveisShared.ConfiguracaoModel.QrCodeHabilitado)
            {
                // QR size 4 and correction level 2 go straight to the native call. Without a QR
                // code, the cut is given a larger advance argument (5 instead of 2).
                _termica = ImpressaoQRCode(conteudoQrCode, 4, 2);
                _termica = Corte(2);
            }
            else
            {
                _termica = Corte(5);
            }

            // Only the last cut's return code is checked. A failure in an earlier text or QR call
            // does not change the result.
            return _termica == 0;
        }


        /// <summary>
        /// Same mapping as the Bluetooth printer: a type other than the three listed yields an
        /// empty string.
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
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses InicializaImpressora returning 0 as a cheap probe, and falls back to Connect only
        /// when the probe fails. Connect logs its own state change, so _Conectado may already match
        /// by the time the check below runs.
        /// </summary>
        public async override Task<bool> VerifyConnection()
        {
            bool conectado = false;

            if (InicializaImpressora() == 0)
            {
                conectado = true;
            }

            if (!conectado)
            {
                conectado = await Connect();
            }

            if (_Conectado == null || conectado != _Conectado)
            {
                _Conectado = conectado;

                LoggerHelper.GeraLog($"Impressora ElginI9 status da conexão: {_Conectado}");
            }

            return conectado;
        }
    }
}
