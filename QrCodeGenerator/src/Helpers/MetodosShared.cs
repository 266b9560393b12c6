/*
 * Shared static helpers for the totem: printer setup and warning popups, saving and reading
 * multi-department data, downloading media files, and building the arrow-and-label view and the QR
 * code size. VerificarImpressor rebuilds VariaveisShared.Printer only when no check has succeeded
 * yet or the enabled flag or printer type has changed, and it sends Bluetooth "not found" and "not
 * connected" events to popups on the main thread. SalvaDadosMultiDepartamento saves the totem,
 * grid and content rows through their DAOs and collects the entries whose files must be fetched.
 * ObtemESalvaMidiasFromDALVITIX then downloads each one and hands the bytes to MidiaHelper to
 * write into the app data folder. Most methods read VariaveisShared.ConfiguracaoModel, so it must
 * be loaded before they run.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using Mopups.Services;
using QrCodeGenerator.API;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.DAO;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Model;
using QrCodeGenerator.MopupsTotem;
using QrCodeGenerator.Printer;
using QrCodeGenerator.VO;
using System.Security.Cryptography;
using Color = Microsoft.Maui.Graphics.Color;
using Path = System.IO.Path;

namespace QrCodeGenerator.Helpers
{
    public static class MetodosShared
    {
        public static void AvisoImpressoraNaoConectada(string texto)
        {
            // The popup is built and pushed on the main thread, so this can be called from printer
            // callbacks on any thread; a null text is shown as an empty message, sized at 90% of
            // the last width and one third of the last height.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var popup = new MopupsDalvitixMensagem(texto ?? "",
                    VariaveisShared.DALVITIXSizeHelper.LastWidht * 0.9,
                    VariaveisShared.DALVITIXSizeHelper.LastHeight / 3);

                if(popup.GetParentWindow() == null)
                    MopupService.Instance.PushAsync(popup);
            });
        }

        /// <summary>
        /// Being async void, callers cannot await it or see its exceptions; failures are only
        /// logged in the catch, and PrinterVerificada is reset so the next call tries again.
        /// </summary>
        public static async void VerificarImpressor()
        {
            try
            {
                bool verificaimpressora = false;
                // The DAO is given the current configuration before it is asked for the printer
                // type.
                DbConfiguracaoDAO.Configuracao = VariaveisShared.ConfiguracaoModel;
                var tipoImpressora = await DbConfiguracaoDAO.ObtemTipoImpressora();
                // Example: the type changes from a Bluetooth printer to None, so the check reruns,
                // the old printer is disposed, Printer becomes null and the method returns early.
                if (!VariaveisShared.PrinterVerificada || (VariaveisShared.ConfiguracaoModel.ImpressaoHabilitada != VariaveisShared.OldHabilitaImpressao) || (tipoImpressora != VariaveisShared.OldTipoImpressao))
                {
                    verificaimpressora = true;
                }

                if (verificaimpressora)
                {
                    // These recorded values are what the next call compares against, so repeated
                    // calls do nothing until the configuration changes.
                    VariaveisShared.OldHabilitaImpressao = VariaveisShared.ConfiguracaoModel.ImpressaoHabilitada;
                    VariaveisShared.OldTipoImpressao = tipoImpressora;

                    if (VariaveisShared.Printer != null)
                    {
                        // The previous printer is disposed before the reference is replaced, so it
                        // does not linger.
                        VariaveisShared.Printer.Dispose();
                    }

                    // The check is marked done before connecting. With type None it stays done
                    // with Printer null, so later calls skip all work until the settings change.
                    VariaveisShared.PrinterVerificada = true;
                    VariaveisShared.Printer = null;

                    if (tipoImpressora == EnumTipoImpressora.None)
                    {
                        return;
                    }

                    // Removing before adding keeps exactly one subscription of the handler on the
                    // static event, however many times this runs.
                    PrinterSelector.OnImpressoraBluetoothNaoEncontrada -= OnImpressoraBluetoothNaoEncontrada;
                    PrinterSelector.OnImpressoraBluetoothNaoEncontrada += OnImpressoraBluetoothNaoEncontrada;
                    VariaveisShared.Printer = await PrinterSelector.GetPrinter(tipoImpressora, habilitaImpressao: true);

                    if (VariaveisShared.Printer != null)
                    {
                        // Bluetooth printers also raise these events on the instance, so both
                        // handlers are attached there the same way.
                        if (PrinterSelector.VerifyPrinterBluetooth(tipoImpressora))
                        {
                            (VariaveisShared.Printer as TotemPrinterBluetooth).OnImpressoraBluetoothNaoEncontrada -= OnImpressoraBluetoothNaoEncontrada;
                            (VariaveisShared.Printer as TotemPrinterBluetooth).OnImpressoraBluetoothNaoEncontrada += OnImpressoraBluetoothNaoEncontrada;
                            (VariaveisShared.Printer as TotemPrinterBluetooth).OnImpressoraBluetoothNaoConectada -= OnImpressoraBluetoothNaoConectada;
                            (VariaveisShared.Printer as TotemPrinterBluetooth).OnImpressoraBluetoothNaoConectada += OnImpressoraBluetoothNaoConectada;
                        }

                        // Connection errors thrown here fall into the catch, which clears
                        // PrinterVerificada so the next call retries.
                        await VariaveisShared.Printer.Connect();
                    }
                    else
                    {
                        // No printer was obtained, so the next call tries again even if the
                        // configuration is unchanged.
                        VariaveisShared.PrinterVerificada = false;
                    }
                }
            }
            catch (Exception ex)
            {
                VariaveisShared.PrinterVerificada = false;
                LoggerHelper.GeraLog($"Não foi possivel obter a Classe de Controle do Impressor - Erro {ex.Message} - StackTrace:{ex.StackTrace}");
            }
        }

        private static void OnImpressoraBluetoothNaoConectada(ImpressoraNaoEncontradaEventArgs _args)
        {
            // The event text is shown unchanged, unlike the not-found handler below, which adds an
            // instruction.
            AvisoImpressoraNaoConectada(_args.ImpressoraNaoEncontrada);
        }

        private static void OnImpressoraBluetoothNaoEncontrada(ImpressoraNaoEncontradaEventArgs _args)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Adds a request to pick a device on the configuration screen.
                var popup = new MopupsDalvitixMensagem($"{_args.ImpressoraNaoEncontrada}, favor configurar um dispositivo na tela de configuração!",
                    VariaveisShared.DALVITIXSizeHelper.LastWidht * 0.9,
                    VariaveisShared.DALVITIXSizeHelper.LastHeight / 3);

                if (popup.GetParentWindow() == null)
                    MopupService.Instance.PushAsync(popup);
            });
        }


        /// <summary>
        /// The totem row is always saved. Grid and content rows, and any media downloads, happen
        /// only when MultiDepartamento is set and GridTotem is not null.
        /// </summary>
        public static async Task SalvaDadosMultiDepartamento(TotemSenhaVO dados)
        {

            using (TotemMultiDepDAO totemMultiCtx = new TotemMultiDepDAO())
            {

                var totemModel = new TotemModel();
                totemModel.ConvertFromTO(dados);
                await totemMultiCtx.SaveTotemAsync(totemModel);

            }

            if (dados.MultiDepartamento && dados.GridTotem != null)
            {
                // Keyed by media id, or by _Sequencial for native images, this dictionary decides
                // which files are downloaded once all rows are saved.
                Dictionary<int, ConteudoTotemModel> listaConteudos = new Dictionary<int, ConteudoTotemModel>();

                using (GridMultiDepDAO gridCtx = new GridMultiDepDAO())
                {

                    var gridModel = new GridModel();
                    gridModel.ConvertFromTO(dados.GridTotem);
                    await gridCtx.SaveGridAsync(gridModel);

                }

                using (ConteudoTotemDAO conteudoCtx = new ConteudoTotemDAO())
                {

                    foreach (var item in dados.GridTotem.Conteudos)
                    {
                        var conteudo = new ConteudoTotemModel();
                        conteudo.ConvertFromTO(item);
                        // The first item with a given media id is queued; a later item with the
                        // same id is not queued again, so its file is fetched once. Example: two
                        // items with IdMidia 7 lead to one download.
                        if (item.IdMidia.HasValue && !listaConteudos.ContainsKey(item.IdMidia.Value))
                        {

                            listaConteudos.Add(item.IdMidia.Value, conteudo);

                        }
                        else
                        {
                            // Native images have no media id, so they are queued by sequence
                            // number instead.
                            if (item.TipoConteudo == TipoConteudoTotem.ImagemNativa)
                            {
                                if (!listaConteudos.ContainsKey(item._Sequencial))
                                {
                                    // The file name comes from the custom text, for example
                                    // "Padaria Central" becomes "Padaria_Central.jpeg". This
                                    // matches the name ObtemESalvaMidiasNativas writes, and it is
                                    // set before the save so the stored row points to that file.
                                    conteudo.NomeMidia = conteudo.ConteudoCustomizado.Replace(" ", "_") + ".jpeg";
                                    listaConteudos.Add(item._Sequencial, conteudo);
                                }
                            }
                        }
                        // Every content item is saved, whether or not it was queued for download.
                        await conteudoCtx.SaveConteudoAsync(conteudo);

                    }


                }

                // Chama Api para Obter e Salvar as Imagens/Vídeos
                await ObtemESalvaMidiasFromDALVITIX(listaConteudos);

            }

        }

        /// <summary>
        /// Verifica se o Totem é Multi Departamento
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> TotemEhMultiDepartamento()
        {

            // Returns false when no totem row has been saved yet.
            using (TotemMultiDepDAO totemMultiCtx = new TotemMultiDepDAO())
            {

                var totemMulti = await totemMultiCtx.ObtemTotemAsync();

                return (totemMulti != null && totemMulti.MultiDepartamento);

            }
        }

        public static async Task<bool> TotemExibeSetaDepto()
        {

            using (TotemMultiDepDAO totemMultiCtx = new TotemMultiDepDAO())
            {

                var totemMulti = await totemMultiCtx.ObtemTotemAsync();

                // Returns false when no totem row is saved.
                return (totemMulti != null && totemMulti.ExibeSeta);

            }
        }

        /// <summary>
        /// Obtém o horario atual no dalvitix pois o horario do DALVITIX e o horario do servidor da winthor podem estar dessinconizados
        /// Caso o horario esta dessinconizado os pv emitem um horario errado na proxima fila de atendimento.
        /// Isso pode ocorrer principalmente em ambientes de test, em produçao nao chegamos a ver ocorrencia
        /// </summary>
        /// <returns></returns>
        public static async Task<DateTime> ObtemDataHoraAtualServidor()
        {

            // Returns the date stored with the totem row at its last save, not a live query to the
            // server; falls back to the device's current UTC time when no row exists.
            using (TotemMultiDepDAO totemMultiCtx = new TotemMultiDepDAO())
            {

                var totemMulti = await totemMultiCtx.ObtemTotemAsync();

                return totemMulti != null ? totemMulti.Data : DateTime.UtcNow;

            }
        }

        public static async Task ObtemESalvaMidiasFromDALVITIX(Dictionary<int, ConteudoTotemModel> listaMidias)
        {
            foreach (var item in listaMidias)
            {
                // Native images are fetched by their custom text; every other type is fetched by
                // media id.
                if (item.Value.TipoConteudo == TipoConteudoTotem.ImagemNativa)
                {
                    await ObtemESalvaMidiasNativas(item);

                }
                else
                {
                    await ObtemESalvaMidiasPadrao(item);

                }

            }
        }

        /// <summary>
        /// Returns the full path in the app data folder, or an empty string when there is no row,
        /// no file name, no file on disk, or any exception, so callers only need to test for empty.
        /// </summary>
        public static async Task<string> ObtemCaminhoConteudo(int idConteudo)
        {

            try
            {

                using (ConteudoTotemDAO conteudoCtx = new ConteudoTotemDAO())
                {

                    var cont = await conteudoCtx.ObtemConteudoAsync(idConteudo);

                    if (cont == null || string.IsNullOrEmpty(cont.NomeMidia) || !File.Exists(Path.Combine(FileSystem.AppDataDirectory, cont.NomeMidia)))
                    {
                        return string.Empty;
                    }

                    return Path.Combine(FileSystem.AppDataDirectory, cont.NomeMidia);

                }

            }
            catch (Exception)
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Obtém o modelo da grade salvo na base de dados
        /// </summary>
        /// <returns></returns>
        public static async Task<ModeloGrade> ObtemModelo()
        {

            using (GridMultiDepDAO gridCtx = new GridMultiDepDAO())
            {

                var gridModel = await gridCtx.ObtemGridAsync();

                // With no saved grid, ModeloT1 is the default layout.
                if (gridModel == null)
                {
                    return ModeloGrade.ModeloT1;
                }

                return gridModel.Modelo;

            }

        }

        /// <summary>
        /// Clears the totem, grid and grid content tables in that order; files already written to
        /// disk are not removed here.
        /// </summary>
        public static async Task ApagaDadosMultiDepartamento()
        {
            using (TotemMultiDepDAO totemCtx = new TotemMultiDepDAO())
            {
                await totemCtx.DeleteTotemAsync();
            }

            using (GridMultiDepDAO gridCtx = new GridMultiDepDAO())
            {
                await gridCtx.DeleteGridAsync();
            }

            using (ConteudoTotemDAO conteudoCtx = new ConteudoTotemDAO())
            {
                await conteudoCtx.DeleteConteudosGradeAsync();
            }

        }

        public static async Task<List<ConteudoTotemModel>> ObtemListaDepartamentosSalva()
        {
            using (ConteudoTotemDAO conteudoCtx = new ConteudoTotemDAO())
            {
                return await conteudoCtx.ObtemDepartamentosAsync();
            }
        }

        public static async Task<List<ConteudoTotemModel>> ObtemListaConteudoPublicitarioSalva()
        {
            using (ConteudoTotemDAO conteudoCtx = new ConteudoTotemDAO())
            {
                return await conteudoCtx.ObtemConteudosPublicitariosAsync();
            }
        }

        /// <summary>
        /// Obtém a rotação da imagem da seta, dependendo da opção que está sendo usada
        /// </summary>
        /// <param name="enumExibicaoSeta"></param>
        /// <returns></returns>
        public static int ObtemRotacaoExibicaoSeta(EnumExibicaoSeta enumExibicaoSeta)
        {
            // Acima and any value not listed fall to the default 0, so the image is used
            // unrotated; Esquerda turns it -90 degrees, Direita 90 and Abaixo 180.
            switch (enumExibicaoSeta)
            {
                case EnumExibicaoSeta.Esquerda:
                    return -90;


                case EnumExibicaoSeta.Direita:
                    return 90;


                case EnumExibicaoSeta.Abaixo:
                    return 180;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Cria a imagem da seta para quando for multi departamento
        /// </summary>
        /// <param name="setaSize"></param>
        /// <param name="gridPai"></param>
        public static void CriaImgSeta(double setaSize, ref Microsoft.Maui.Controls.Grid gridPai)
        {

            // Two auto-height rows hold the label above the arrow, centered, with no padding or
            // margin, so they stay close together.
            Microsoft.Maui.Controls.Grid grdSetaeLabel = new()
            {
                RowDefinitions =
                    {
                        new Microsoft.Maui.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                        new Microsoft.Maui.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                    },

                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            Microsoft.Maui.Controls.Label label = new()
            {

                Text = "Retire sua senha",
                FontSize = ObtemTamanhoFonteLabelSeta(),
                TextColor = AppSettings.Current.LabelTextColor,
                FontFamily = "Open Sans",
                Padding = new Thickness(0), //USADO PARA TIRAR O ESPAÇO ENTRE O TEXTO E A IMAGEM POSICIONADA ABAIXO DELA
                Margin = new Thickness(0), //USADO PARA TIRAR O ESPAÇO ENTRE O TEXTO E A IMAGEM POSICIONADA ABAIXO DELA
            };

            Image imgSeta = new()
            {
                Source = ObtemCaminhoImagemSeta(),
                Rotation = ObtemRotacaoExibicaoSeta(VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta),
                Margin = new Thickness(0) //USADO PARA TIRAR O ESPAÇO ENTRE O TEXTO E A IMAGEM POSICIONADA ABAIXO DELA
            };

            // In landscape setaSize limits the arrow's height, in portrait its width.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                imgSeta.HeightRequest = setaSize;
            }
            else
            {
                imgSeta.WidthRequest = setaSize;
            }

            grdSetaeLabel.Children.Add(label);
            grdSetaeLabel.Children.Add(imgSeta);
            
            grdSetaeLabel.SetRow(label, 0);
            grdSetaeLabel.SetRow(imgSeta, 1);

            // Where the block goes in the parent grid depends on OpcaoExibicaoSeta.
            InsereSetaNoGridPai(ref grdSetaeLabel, ref gridPai);

        }

        private static string ObtemCaminhoImagemSeta()
        {

            var setaLightOuDark = "";

            // Only exact opaque white (every channel 1) selects the light arrow. Any other color,
            // such as white with alpha 0.99, gets the dark one.
            if (AppSettings.Current.LabelTextColor.Red == 1 && AppSettings.Current.LabelTextColor.Green == 1 && AppSettings.Current.LabelTextColor.Blue == 1 && AppSettings.Current.LabelTextColor.Alpha == 1)
            {
                setaLightOuDark = "seta_light.png";
            }
            else
            {
                setaLightOuDark = "seta_dark.png";
            }

            return setaLightOuDark;

        }

        private static void InsereSetaNoGridPai(ref Microsoft.Maui.Controls.Grid gridSeta, ref Microsoft.Maui.Controls.Grid gridPai)
        {

            // Acima and Abaixo place the block in rows 2 and 3 across columns 0 to 2; Esquerda
            // uses column 0 and Direita column 2, rows 1 and 2. The parent grid needs at least 4
            // rows and 3 columns. Any other value adds nothing.
            switch (VariaveisShared.ConfiguracaoModel.OpcaoExibicaoSeta)
            {
                case EnumExibicaoSeta.Acima:
                case EnumExibicaoSeta.Abaixo:
                    {
                        gridPai.SetRow(gridSeta, 2);
                        gridPai.SetRowSpan(gridSeta, 2);
                        gridPai.SetColumn(gridSeta, 0);
                        gridPai.SetColumnSpan(gridSeta, 3);

                        gridPai.Children.Add(gridSeta);

                        break;
                    }

                case EnumExibicaoSeta.Esquerda:
                    {
                        gridPai.SetRow(gridSeta, 1);
                        gridPai.SetRowSpan(gridSeta, 2);
                        gridPai.SetColumn(gridSeta, 0);
                        gridPai.SetColumnSpan(gridSeta, 1);

                        gridPai.Children.Add(gridSeta);

                        break;
                    }

                case EnumExibicaoSeta.Direita:
                    {
                        gridPai.SetRow(gridSeta, 1);
                        gridPai.SetRowSpan(gridSeta, 2);
                        gridPai.SetColumn(gridSeta, 2);
                        gridPai.SetColumnSpan(gridSeta, 1);

                        gridPai.Children.Add(gridSeta);

                        break;
                    }
            }

        }

        private static int ObtemTamanhoFonteLabelSeta()
        {
            int tamanhoFonte;
            double larguraDisplay = DalvitixSizeHelper.CalculaLarguraDisplay();
            double alturaDisplay = DalvitixSizeHelper.CalculaAlturaDisplay();
            double larguraTotalDisponivelParaFonte = 0;

            // The smaller display side bounds the text. Example: 1920 wide by 1080 high gives
            // 1080.
            if (larguraDisplay > alturaDisplay)
            {
                larguraTotalDisponivelParaFonte = alturaDisplay;
            }
            else
            {
                larguraTotalDisponivelParaFonte = larguraDisplay;
            }

            tamanhoFonte = Ferramentas.CalculaTamanhoFonte("Retire sua senha", larguraTotalDisponivelParaFonte);

            return tamanhoFonte;
        }

        /// <summary>
        /// Width and height always get the same value from the same call, so the QR code is square.
        /// </summary>
        public static void CalculaTamanhoLarguraAlturaQRCode(out double height, out double width, bool seta = false)
        {

            float alturaDisplay = DalvitixSizeHelper.CalculaAlturaDisplay();
            float larguraDisplay = DalvitixSizeHelper.CalculaLarguraDisplay();
            bool seEhRetrato = true;

            // When height is at least width, the width is passed with seEhRetrato false. Example:
            // 1080 wide by 1920 high gives AjustaTamanhoQrCodeTelaCheia(1080, TamanhoQrCode,
            // false).
            if (alturaDisplay >= larguraDisplay)
            {
                seEhRetrato = false;
                width = DalvitixSizeHelper.AjustaTamanhoQrCodeTelaCheia(larguraDisplay, VariaveisShared.ConfiguracaoModel.TamanhoQrCode, seEhRetrato);
                height = DalvitixSizeHelper.AjustaTamanhoQrCodeTelaCheia(larguraDisplay, VariaveisShared.ConfiguracaoModel.TamanhoQrCode, seEhRetrato);
                return;
            }

            // Otherwise the height is used and seEhRetrato follows seta. Example: 1920 by 1080
            // with seta true gives AjustaTamanhoQrCodeTelaCheia(1080, TamanhoQrCode, true).
            seEhRetrato = seta;
            width = DalvitixSizeHelper.AjustaTamanhoQrCodeTelaCheia(alturaDisplay, VariaveisShared.ConfiguracaoModel.TamanhoQrCode, seEhRetrato);
            height = DalvitixSizeHelper.AjustaTamanhoQrCodeTelaCheia(alturaDisplay, VariaveisShared.ConfiguracaoModel.TamanhoQrCode, seEhRetrato);

        }

        private static async Task ObtemESalvaMidiasPadrao(KeyValuePair<int, ConteudoTotemModel> midia)
        {
            // The file is requested by media id (the dictionary key). A null reply or Sucesso
            // false is logged and skipped, so one failed file does not stop the others in the
            // loop.
            string resultApi = await ApiCall.BuscaArquivosMidias(VariaveisShared.ConfiguracaoModel.Endereco, VariaveisShared.ConfiguracaoModel.Porta, VariaveisShared.ConfiguracaoModel.Guid, VariaveisShared.ConfiguracaoModel.NomeLoja, midia.Key);

            if (resultApi == null)
            {
                LoggerHelper.GeraLog("Erro ao obter imagem do DALVITIX: id:" + midia.Key.ToString());
                return;
            }

            var resultadoSucesso = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultApiGrade>(resultApi);

            if (!resultadoSucesso.Sucesso)
            {
                LoggerHelper.GeraLog("Erro ao obter imagem do DALVITIX: id:" + midia.Key.ToString());
                return;
            }

            // Retorno holds the file as Base64 and is written under the NomeMidia saved with the
            // content row, which ObtemCaminhoConteudo later looks up.
            byte[] bytes = Convert.FromBase64String(resultadoSucesso.Retorno.ToString());

            MidiaHelper.Instancia.SalvaArquivoFisico(bytes, midia.Value.NomeMidia);
        }

        private static async Task ObtemESalvaMidiasNativas(KeyValuePair<int, ConteudoTotemModel> midia)
        {

            // Native images are requested by their custom text rather than an id.
            string resultApi = await ApiCall.BuscaArquivosMidiasNativas(VariaveisShared.ConfiguracaoModel.Endereco, VariaveisShared.ConfiguracaoModel.Porta, VariaveisShared.ConfiguracaoModel.Guid, midia.Value.ConteudoCustomizado);

            if (resultApi == null)
            {
                LoggerHelper.GeraLog("Erro ao obter imagem do DALVITIX: id:" + midia.Key.ToString());
                return;

            }

            var resultadoSucesso = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultApiGrade>(resultApi);

            if (!resultadoSucesso.Sucesso)
            {
                LoggerHelper.GeraLog("Erro ao obter imagem do DALVITIX: id:" + midia.Key.ToString());
                return;
            }

            byte[] bytes = Convert.FromBase64String(resultadoSucesso.Retorno.ToString());

            // Rebuilds the same underscore-and-".jpeg" name set as NomeMidia during the save, so
            // the file and the stored row agree.
            MidiaHelper.Instancia.SalvaArquivoFisico(bytes, midia.Value.ConteudoCustomizado.Replace(" ", "_") + ".jpeg");
        }
    }
}
