/*
 * Builds the ticket-choice area of a totem screen: a prompt label above three image buttons
 * (normal, preferencial, preferencial mais), and handles a tap on any of them through to a ticket
 * request. MontaSenhaPreferencial must run first, because it creates the buttons and stores the
 * caller's grids, labels, department code and menu popup in fields that every later handler reads.
 * A tap disables the buttons, records the chosen type in VariaveisShared.TipoAtendimento, may ask
 * the client whether to print, and then calls the ticket API on a background task. On success a
 * QRCodeSeqHelper runs the QR sequence, and its static OnQrCodeFinalizado event re-enables the
 * buttons. On failure a message popup or the failure grid is shown and the buttons are re-enabled
 * at once.
 */
using System;
using System.Linq;
using CommunityToolkit.Maui.Behaviors;
using QrCodeGenerator.API;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using QrCodeGenerator.MopupsTotem;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Mopups.Services;
using Button = Microsoft.Maui.Controls.Button;

namespace QrCodeGenerator.GradesTotem
{
    /// <summary>
    /// One shared instance is reached through Instancia. Each call to MontaSenhaPreferencial
    /// replaces the button and grid fields, so enabling, disabling and tinting act on the buttons
    /// built most recently.
    /// </summary>
    public class GridPreferencialDefault
    {
        /// <summary>
        /// Set only by MontaSenhaPreferencial. HabilitaBotoes, DesabilitaBotoes and TrataCorBotoes
        /// dereference these fields, so they fail if they run before the grid has been built.
        /// </summary>
        private ImageButton _btnAtendimentoNormal;
        private ImageButton _btnAtendimentoPreferencial;
        private ImageButton _btnAtendimentoPreferencialMais;

        /// <summary>
        /// References owned by the calling page, stored by ConfiguraVariaveisGrid. They are either
        /// toggled visible here or handed to QRCodeSeqHelper.
        /// </summary>
        private Grid _gridPrincipal;
        private Grid _gridQrCode;
        private Grid _gridImprimeQrCode;
        private Grid _gridEspera;
        private Grid _gridFalha;

        private Image _imagemQrCode;
        private Label _lbMensagemQrCode;
        private Label _lbMensagemSenha;

        private MopupsMenuSenha _popMenuSenha;
        /// <summary>
        /// When null, the ticket is requested with the configured CodigoAssociado. Otherwise this
        /// text is parsed with int.Parse, and non-numeric text throws inside ObtemDadosSenha, whose
        /// outer catch logs the error and re-enables the buttons.
        /// </summary>
        private string _codigoDepartamento;
        /// <summary>
        /// Its only effect here is to darken the button tint in TrataCorBotoes.
        /// </summary>
        private bool _popUpMultiDepartamentos;

        private static GridPreferencialDefault _Instancia;

        /// <summary>
        /// Created on first read and reused for every later read.
        /// </summary>
        public static GridPreferencialDefault Instancia
        {
            get
            {
                if (_Instancia == null)
                {
                    _Instancia = new GridPreferencialDefault();
                }
                return _Instancia;
            }
        }


        /// <summary>
        /// Returns a new two-row grid: row 0 holds the prompt and row 1 holds the three button
        /// stacks. popUpMultiDepartamento is read with .Value, so an explicit null argument throws
        /// InvalidOperationException. The default false is safe.
        /// </summary>
        public Grid MontaSenhaPreferencial(Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode, Grid gridEspera, Grid gridFalha, 
                                         Image imagemQrCode, Label lbMensagemQrCode, Label lbMensagemSenha, HorizontalStackLayout layoutMeio, 
                                         bool? popUpMultiDepartamento = false, string? codigoDepartamento = null, MopupsMenuSenha popMenuSenha = null)
        {

            Grid gridSenhas = new Grid();

            // With no menu popup supplied, the buttons sit directly in the main layout, so the
            // child tagged gridMultiDepartamento is taken out of layoutMeio.
            if (popMenuSenha == null)
            {
                RemoveGridMultiDepartamento(ref layoutMeio);
            }

            gridSenhas.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridSenhas.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // lado is the shorter display side and sets the label font size. For example, 1920
            // wide by 1080 high gives 1080.
            float largura = DalvitixSizeHelper.CalculaLarguraDisplay();
            float altura = DalvitixSizeHelper.CalculaAlturaDisplay();
            double lado;
            if (largura > altura)
                lado = altura;
            else
                lado = largura;

            string mensagemSenha = "ESCOLHA O TIPO DE ATENDIMENTO";

            Label lbSenha = new Label
            {
                Text = mensagemSenha,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = AppSettings.Current.LabelTextColor,
                FontFamily = "Open Sans",
                Margin = new Thickness(10, 0, 10, 60),
                IsVisible = true
            };
            gridSenhas.SetRow(lbSenha, 0);
            gridSenhas.Add(lbSenha);


            HorizontalStackLayout layoutDosBotoes = new HorizontalStackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 100, 0, 0)
            };

            VerticalStackLayout vsClienteNormal = new VerticalStackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
            };

            // The normal option's label is always visible, and its text falls back to "Normal"
            // when the configured text is null. The other two options follow their enabled flags.
            var lbAtendimentoNormal = MontaLabelAtendimento(VariaveisShared.ConfiguracaoModel.TextoAtendimentoNormal is not null ? VariaveisShared.ConfiguracaoModel.TextoAtendimentoNormal : "Normal", true, lado);

            // Pressed only plays the shrink animation, Released does nothing, and Clicked starts
            // the ticket flow.
            _btnAtendimentoNormal = MontaBotaoSenhas("normal.png");
            _btnAtendimentoNormal.Pressed -= atendimentoNormal_Pressed;
            _btnAtendimentoNormal.Pressed += atendimentoNormal_Pressed;
            _btnAtendimentoNormal.Released -= atendimentoNormal_Released;
            _btnAtendimentoNormal.Released += atendimentoNormal_Released;
            _btnAtendimentoNormal.Clicked -= OnImageButtonNormal_Clicked;
            _btnAtendimentoNormal.Clicked += OnImageButtonNormal_Clicked;

            vsClienteNormal.Children.Add(lbAtendimentoNormal);
            vsClienteNormal.Children.Add(_btnAtendimentoNormal);


            VerticalStackLayout vsClientePreferencial = new VerticalStackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
            };

            var lbAtendimentoPreferencial = MontaLabelAtendimento(VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencial is not null ? VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencial : "Preferencial",
                                                                  VariaveisShared.ConfiguracaoModel.BtnPreferencialHabilitado, lado);

            _btnAtendimentoPreferencial = MontaBotaoSenhas("preferencial.png");
            // The label and the button share the same flag, so a disabled option disappears
            // entirely from the row.
            _btnAtendimentoPreferencial.IsVisible = VariaveisShared.ConfiguracaoModel.BtnPreferencialHabilitado;
            _btnAtendimentoPreferencial.Pressed -= atendimentoPreferencial_Pressed;
            _btnAtendimentoPreferencial.Pressed += atendimentoPreferencial_Pressed;
            _btnAtendimentoPreferencial.Released -= atendimentoPreferencial_Released;
            _btnAtendimentoPreferencial.Released += atendimentoPreferencial_Released;
            _btnAtendimentoPreferencial.Clicked -= OnImageButtonPreferencial_Click;
            _btnAtendimentoPreferencial.Clicked += OnImageButtonPreferencial_Click;

            vsClientePreferencial.Children.Add(lbAtendimentoPreferencial);
            vsClientePreferencial.Children.Add(_btnAtendimentoPreferencial);

            VerticalStackLayout vsClientePreferencialMais = new VerticalStackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
            };

            var lbAtendimentoPreferencialMais = MontaLabelAtendimento(VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencialMais is not null ? VariaveisShared.ConfiguracaoModel.TextoAtendimentoPreferencialMais : "Preferencial+", 
                                                                      VariaveisShared.ConfiguracaoModel.BtnPreferencialMaisHabilitado, lado);

            _btnAtendimentoPreferencialMais = MontaBotaoSenhas("preferencialmais.png");
            _btnAtendimentoPreferencialMais.IsVisible = VariaveisShared.ConfiguracaoModel.BtnPreferencialMaisHabilitado;
            _btnAtendimentoPreferencialMais.Pressed -= atendimentoPreferencialMais_Pressed;
            _btnAtendimentoPreferencialMais.Pressed += atendimentoPreferencialMais_Pressed;
            _btnAtendimentoPreferencialMais.Released -= atendimentoPreferencialMais_Released;
            _btnAtendimentoPreferencialMais.Released += atendimentoPreferencialMais_Released;
            _btnAtendimentoPreferencialMais.Clicked -= OnImageButtonPreferencialMais_Click;
            _btnAtendimentoPreferencialMais.Clicked += OnImageButtonPreferencialMais_Click;

            vsClientePreferencialMais.Children.Add(lbAtendimentoPreferencialMais);
            vsClientePreferencialMais.Children.Add(_btnAtendimentoPreferencialMais);

            layoutDosBotoes.Children.Add(vsClienteNormal);
            layoutDosBotoes.Children.Add(vsClientePreferencial);
            layoutDosBotoes.Children.Add(vsClientePreferencialMais);


            // The button row goes below the prompt in row 1.
            gridSenhas.SetRow(layoutDosBotoes, 1);

            gridSenhas.Children.Add(layoutDosBotoes);


            // This order is required: TrataCorBotoes reads the button fields created above and the
            // _popUpMultiDepartamentos flag that ConfiguraVariaveisGrid has just stored.
            ConfiguraVariaveisGrid(gridPrincipal, gridQrCode, gridImprimeQrCode, gridEspera, gridFalha, imagemQrCode, lbMensagemQrCode, lbMensagemSenha, popUpMultiDepartamento.Value, codigoDepartamento, popMenuSenha);
            TrataCorBotoes();

            
            // Eventos
            QRCodeSeqHelper.OnQrCodeFinalizado -= QRCodeSeqHelper_OnQrCodeFinalizado;
            // The event is static. Removing the handler before adding it keeps this instance
            // subscribed exactly once, however many times the grid is rebuilt.
            QRCodeSeqHelper.OnQrCodeFinalizado += QRCodeSeqHelper_OnQrCodeFinalizado;

            return gridSenhas;
        }

        /// <summary>
        /// Removes only the first child whose AutomationId is "gridMultiDepartamento". When there
        /// is no such child, the layout is left unchanged.
        /// </summary>
        protected void RemoveGridMultiDepartamento(ref HorizontalStackLayout layoutMeio)
        {
            var grid = layoutMeio.Children.Where(x => x.AutomationId == "gridMultiDepartamento").FirstOrDefault();
            if (grid is not null)
            {
                layoutMeio.Children.Remove(grid);
            }
        }

        /// <summary>
        /// Builds a square button. The base side is 30% of the shorter display dimension, then
        /// reduced by 10%, or by 20% when the width is exactly 1366. Example: at 1920x1080 the base
        /// is 324 and the side is 291.6. At 1366x768 the base is 230.4 and the side is 184.32.
        /// </summary>
        private ImageButton MontaBotaoSenhas(string imagem)
        {
            float largura = DalvitixSizeHelper.CalculaLarguraDisplay();
            float altura = DalvitixSizeHelper.CalculaAlturaDisplay();
            double lado;
            float propLado = 0.1f;
            if (largura > altura)
                lado = (altura * 0.3);
            else
                lado = (largura * 0.3);

            if (largura == 1366)
            {
                propLado = 0.2f;
            }

            // The background uses the label text colour, and the icon colour itself is applied
            // later by TrataCorBotoes.
            var imagemBotao = new ImageButton
            {
                BackgroundColor = AppSettings.Current.LabelTextColor,
                Source = imagem,
                Aspect = Aspect.Fill,
                IsVisible = true,
                WidthRequest = lado - (lado * propLado),
                HeightRequest = lado - (lado * propLado),
                IsEnabled = true
            };

            return imagemBotao;
        }

        /// <summary>
        /// Font size comes from Ferramentas.CalculaTamanhoFonte applied to the shorter display
        /// side, and visibility follows the option's enabled flag.
        /// </summary>
        private Label MontaLabelAtendimento(string texto, bool habilitado, double proporcao)
        {
            var labelAtendimento = new Label
            {
                Text = texto,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = AppSettings.Current.LabelTextColor,
                FontSize = Ferramentas.CalculaTamanhoFonte(proporcao),
                IsVisible = habilitado
            };

            return labelAtendimento;
        }

        /// <summary>
        /// Runs on a background task. A thrown API call is only logged, and a reply with sucesso
        /// false is logged and then treated like no reply. Both cases fall through to the failure
        /// branch. On success the buttons stay disabled until the QR sequence raises
        /// OnQrCodeFinalizado. On every failure path they are re-enabled here.
        /// </summary>
        private async void ObtemDadosSenha(EnumTipoAtendimento tipo)
        {
            try
            {
                int codigoAssociado = _codigoDepartamento is null ? VariaveisShared.ConfiguracaoModel.CodigoAssociado : int.Parse(_codigoDepartamento);
                ReturnApi result = null;
                try { result = await ApiCall.ObtemSenhasV2(VariaveisShared.ConfiguracaoModel.Endereco, VariaveisShared.ConfiguracaoModel.Porta, VariaveisShared.ConfiguracaoModel.PalavraChave, codigoAssociado, VariaveisShared.ConfiguracaoModel.NomeLoja, (int)tipo); }
                catch (Exception ex) { LoggerHelper.GeraLog($"Erro ao obter dados da senha - {ex.Message}"); }
                if (result is { sucesso: false })
                {
                    LoggerHelper.GeraLog(result.erro);
                    result = null;
                }
                if (result is not null)
                {
                    // In a multi-department totem the log line also records the department code
                    // that was actually used.
                    if (!await MetodosShared.TotemEhMultiDepartamento())
                    {
                        LoggerHelper.GeraLog("Senha: " + result.senha);
                    }
                    else
                    {
                        LoggerHelper.GeraLog("Senha: " + result.senha + " - Código Departamento: " + codigoAssociado);
                    }
                    var tipoImpressora = await DbConfiguracaoDAO.ObtemTipoImpressora();
                    // The printer blocks the ticket only when printing is enabled, a printer type
                    // is configured, and either no printer object exists or its connection check
                    // returns false.
                    if (VariaveisShared.ConfiguracaoModel.ImpressaoHabilitada && tipoImpressora != EnumTipoImpressora.None && (VariaveisShared.Printer == null || VariaveisShared.Printer != null && await VariaveisShared.Printer?.VerifyConnection() == false))
                    {
                        MetodosShared.AvisoImpressoraNaoConectada($"A impressora {tipoImpressora} não está conectada!");

                        // Marks the printer as unverified and starts a background recheck. The
                        // buttons are re-enabled and no QR code is shown, so the client can try
                        // again.
                        VariaveisShared.PrinterVerificada = false;
                        _ = System.Threading.Tasks.Task.Factory.StartNew(MetodosShared.VerificarImpressor);

                        HabilitaBotoes();
                        return;
                    }

                    // The helper takes the caller's grids and labels, the print choice and the
                    // last known screen size. It then runs its sequence on a long-running task so
                    // this thread is not held.
                    var exibirQrCode = new QRCodeSeqHelper(_gridPrincipal, _gridEspera, _gridQrCode, _imagemQrCode,
                                          _lbMensagemQrCode, _lbMensagemSenha, VariaveisShared.Printer, VariaveisShared.ImprimirSenhaCliente, result.senha,
                                          VariaveisShared.DALVITIXSizeHelper.LastWidht, VariaveisShared.DALVITIXSizeHelper.LastHeight,
                                          VariaveisShared.ConfiguracaoModel.TipoTemporizacaoQrCode, VariaveisShared.ConfiguracaoModel.TempoQrCode,
                                          result.dataHora);
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() => exibirQrCode.IniciaSequenciaQrCode(result),
                                          System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);

                    return;
                }

                // Caso não exibe o qrCode exibe essa mensagem
                if (VariaveisShared.ConfiguracaoModel.OpcaoPopup != EnumModoQrCode.Tela_Unica)
                {
                    // In popup modes the message popup uses 90% of the last width and a third of
                    // the last height. For example, 1920x1080 gives 1728 by 360.
                    var mensagem = "Não foi possivel obter a senha! \n Servidor de DALVITIX 7 inalcançável.";
                    var largura = VariaveisShared.DALVITIXSizeHelper.LastWidht * 0.9;
                    var altura = VariaveisShared.DALVITIXSizeHelper.LastHeight / 3;
                    var popup = new MopupsDalvitixMensagem(mensagem, largura, altura);
                    if (popup.GetParentWindow() == null)
                        _ = MopupService.Instance.PushAsync(popup);
                }
                else
                {
                    // This code runs off the UI thread, so the failure grid is shown through the
                    // main thread.
                    MainThread.BeginInvokeOnMainThread(new Action(() =>
                    {
                        _gridFalha.IsVisible = true;
                    }));
                }

                // Re-enabling here lets the client tap again after any failure branch above.
                LoggerHelper.GeraLog("Não foi possivel obter o retorno da API de Senha Preferencial.");
                HabilitaBotoes();
            }
            catch (Exception ex)
            {
                // Reached by unexpected errors, such as an unparsable department code. It still
                // re-enables the buttons so the screen never stays locked.
                LoggerHelper.GeraLog($"Erro ao obter dados da senha  - StackTrace:{ex.StackTrace}");
                HabilitaBotoes();
            }
        }

        /// <summary>
        /// The lambda reads VariaveisShared.TipoAtendimento when the task runs, which picks up the
        /// value the click handler set just before. ObtemDadosSenha is async void, so this catch
        /// only sees scheduling errors, and errors inside the request are handled by that method
        /// itself.
        /// </summary>
        public void RequisitarSenha()
        {
            try
            {
                _ = System.Threading.Tasks.Task.Factory.StartNew(() => ObtemDadosSenha(VariaveisShared.TipoAtendimento),
                        System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Erro ao clicar em Senha Normal - StackTrace:{ex.StackTrace}");
            }
        }

        /// <summary>
        /// The Pressed handlers for all three buttons only animate, and the matching Released
        /// handlers are empty.
        /// </summary>
        private void atendimentoNormal_Pressed(object sender, EventArgs e)
        {
            AnimacaoBotaoClicked(sender, e);
        }

        private void atendimentoNormal_Released(object sender, EventArgs e)
        {
        }

        private void atendimentoPreferencial_Pressed(object sender, EventArgs e)
        {
            AnimacaoBotaoClicked(sender, e);
        }

        private void atendimentoPreferencial_Released(object sender, EventArgs e)
        {
        }
        private void atendimentoPreferencialMais_Pressed(object sender, EventArgs e)
        {
            AnimacaoBotaoClicked(sender, e);
        }

        private void atendimentoPreferencialMais_Released(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Raised when any QR sequence finishes, which is the point where the buttons disabled by a
        /// tap become usable again.
        /// </summary>
        private void QRCodeSeqHelper_OnQrCodeFinalizado(object? sender, EventArgs e)
        {
            HabilitaBotoes();
        }

        /// <summary>
        /// Disabling the buttons first stops a second tap from starting another request while one
        /// is in flight. The shared type must be set before the request task reads it.
        /// </summary>
        private void OnImageButtonPreferencialMais_Click(object? sender, EventArgs e)
        {
            DesabilitaBotoes();
            VariaveisShared.TipoAtendimento = EnumTipoAtendimento.Preferencial_Mais;

            IniciaSequenciaSenhaPreferencial();
        }

        private void OnImageButtonNormal_Clicked(object? sender, EventArgs e)
        {
            DesabilitaBotoes();
            VariaveisShared.TipoAtendimento = EnumTipoAtendimento.Normal;

            IniciaSequenciaSenhaPreferencial();
        }
        private void OnImageButtonPreferencial_Click(object? sender, EventArgs e)
        {
            DesabilitaBotoes();
            VariaveisShared.TipoAtendimento = EnumTipoAtendimento.Preferencial;

            IniciaSequenciaSenhaPreferencial();
        }

        /// <summary>
        /// Closes the multi-department menu popup if one was supplied. The buttons stay disabled
        /// along both branches.
        /// </summary>
        private void IniciaSequenciaSenhaPreferencial() 
        {
            _popMenuSenha?.Close();

            if (VariaveisShared.ConfiguracaoModel.ImpressaoHabilitada && VariaveisShared.ConfiguracaoModel.ImprimirQrCodeClienteHabilitado)
            {
                ClienteEscolheImprimirSenha();
            }
            else
            {
                // When the client is not asked, the ticket is always marked for printing.
                VariaveisShared.ImprimirSenhaCliente = true;
                RequisitarSenha();
            }
        }

        /// <summary>
        /// Resets the background-tap flag before asking. In Tela_Unica mode this only swaps the
        /// main grid for the print-choice grid and requests no ticket itself. In popup mode it
        /// waits for the popup to close and requests a ticket unless the client tapped outside it.
        /// </summary>
        private async void ClienteEscolheImprimirSenha()
        {
            VariaveisShared.ImprimirSenhaClienteBackgroundClicked = false;
            if (VariaveisShared.ConfiguracaoModel.OpcaoPopup == EnumModoQrCode.Tela_Unica)
            {
                _gridPrincipal.IsVisible = false;
                _gridImprimeQrCode.IsVisible = true;
            }
            else
            {
                float w = DalvitixSizeHelper.CalculaLarguraDisplay();
                float h = DalvitixSizeHelper.CalculaAlturaDisplay();
                // The popup is 60% of the display width. Its height is 40% of the display height
                // in portrait and 55% in landscape, so 1080x1920 gives 648 by 768.
                h = h > w ? (float)(h * 0.4) : (float)(h * 0.55);
                var popup = new MopupsImprimirQrCode(w * 0.6, h);
                if (popup.GetParentWindow() == null)
                {
                    popup.BackgroundClicked -= MopupImprimirQrCode_BackgroundClicked;
                    popup.BackgroundClicked += MopupImprimirQrCode_BackgroundClicked;

                    await MopupService.Instance.PushAsync(popup);

                    // The popup's dismissal result becomes the client's print choice that
                    // QRCodeSeqHelper receives.
                    VariaveisShared.ImprimirSenhaCliente = await popup.PopupDismissedTask;

                    if (!VariaveisShared.ImprimirSenhaClienteBackgroundClicked)
                        RequisitarSenha();
                }
            }
        }

        /// <summary>
        /// Tapping outside the popup cancels the flow: the flag stops the request after dismissal,
        /// and the buttons are re-enabled.
        /// </summary>
        private void MopupImprimirQrCode_BackgroundClicked(object? sender, EventArgs e)
        {
            VariaveisShared.ImprimirSenhaClienteBackgroundClicked = true;
            HabilitaBotoes();
        }

        /// <summary>
        /// The sender must be an ImageButton, because the cast throws otherwise. The button shrinks
        /// to 80% over 100 ms and returns to full size over another 100 ms, without blocking the
        /// Clicked handling.
        /// </summary>
        private async void AnimacaoBotaoClicked(object sender, EventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            await button.ScaleTo(0.8, 100);
            await button.ScaleTo(1, 100);
        }

        /// <summary>
        /// Marshalled to the main thread because it is called from background tasks and from the
        /// static finish event.
        /// </summary>
        private void HabilitaBotoes()
        {
            MainThread.BeginInvokeOnMainThread(new Action(() =>
            {
                _btnAtendimentoNormal!.IsEnabled = true;
                _btnAtendimentoPreferencial!.IsEnabled = true;
                _btnAtendimentoPreferencialMais!.IsEnabled = true;
            }));
        }
        /// <summary>
        /// Marshalled to the main thread like HabilitaBotoes, so the change lands asynchronously
        /// after the click handler returns.
        /// </summary>
        private void DesabilitaBotoes()
        {
            MainThread.BeginInvokeOnMainThread(new Action(() =>
            {
                _btnAtendimentoNormal!.IsEnabled = false;
                _btnAtendimentoPreferencial!.IsEnabled = false;
                _btnAtendimentoPreferencialMais!.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Only stores the references. Later handlers rely on these values, so it must run before
        /// any button can be tapped.
        /// </summary>
        private void ConfiguraVariaveisGrid(Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode, Grid gridEspera, Grid gridFalha, 
                                            Image imagemQrCode, Label lbMensagemQrCode, Label lbMensagemSenha, bool popUpMultiDepartamento, string codigoDepartamento, MopupsMenuSenha popMenuSenha)
        {
            _gridPrincipal = gridPrincipal;
            _gridQrCode = gridQrCode;
            _gridImprimeQrCode = gridImprimeQrCode;
            _gridEspera = gridEspera;
            _gridFalha = gridFalha;

            _imagemQrCode = imagemQrCode;

            _lbMensagemQrCode = lbMensagemQrCode;
            _lbMensagemSenha = lbMensagemSenha;

            _popUpMultiDepartamentos = popUpMultiDepartamento;
            _codigoDepartamento = codigoDepartamento;
            _popMenuSenha = popMenuSenha;
        }

        /// <summary>
        /// The tint is the app background colour, or the global "Primary" colour when that is null.
        /// Inside the multi-department popup it is darkened by 0.05 luminosity. Existing behaviours
        /// are cleared first, so rebuilding never stacks several tints on a button.
        /// </summary>
        private void TrataCorBotoes()
        {
            var Corprincipal = AppSettings.Current.BackgroundColor is not null ? AppSettings.Current.BackgroundColor : Ferramentas.EncontrarCorGobal("Primary");
            if (_popUpMultiDepartamentos)
            {
                Corprincipal = Corprincipal.AddLuminosity(-0.05f);
            }
            IconTintColorBehavior iconBehavior = new IconTintColorBehavior
            {
                TintColor = Corprincipal
            };
            _btnAtendimentoNormal!.Behaviors.Clear();
            _btnAtendimentoNormal.Behaviors.Add(iconBehavior);
            _btnAtendimentoPreferencial!.Behaviors.Clear();
            _btnAtendimentoPreferencial.Behaviors.Add(iconBehavior);
            _btnAtendimentoPreferencialMais!.Behaviors.Clear();
            _btnAtendimentoPreferencialMais.Behaviors.Add(iconBehavior);
            
        }
    }
}
