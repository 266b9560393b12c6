/*
 * Builds a kiosk screen that lists departments and rotates advertising content, and turns a tap on
 * a department into a password popup. GetDepartamentos reads the saved departments and asks the
 * API which of them have codes. It keeps only those, prepares a 230x230 image for each in the app
 * data folder, and returns bound models that MontaListaDepartamentos feeds into a CollectionView
 * through its item template. Every button or frame in the list carries the department code, and
 * atendimento_Clicado reads it from there to open MopupsMenuSenha with the grids stored by
 * ConfiguraVariaveisGrid. MontaConteudosPublicidade fills the content dictionary that
 * IniciaRotacaoConteudoPublicitario later cycles through inside _framePublicitario.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics.Converters;
using Mopups.Services;
using QrCodeGenerator.API;
using QrCodeGenerator.ConfiguracoesLayout;
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using QrCodeGenerator.MopupsTotem;
using SkiaSharp;

namespace QrCodeGenerator.GradesTotem.Multidepartamento
{
    /// <summary>
    /// Holds the layout references and list state shared by the department screen, and offers
    /// virtual builders for the list items.
    /// </summary>
    public class ModeloMultiBase
    {
        /// <summary>
        /// Advertising views keyed by content Id, so Add throws if the same Id is loaded twice; the
        /// dictionary itself is created only inside the Instancia getter.
        /// </summary>
        protected Dictionary<int, ConteudoView> _conteudosPublicitarios;
        /// <summary>
        /// Frame whose Content is swapped by MostraConteudo; it must be assigned before any content
        /// is shown.
        /// </summary>
        protected Frame _framePublicitario;
        /// <summary>
        /// This and the following layout fields are copied in by ConfiguraVariaveisGrid and handed
        /// unchanged to every MopupsMenuSenha the click handler opens.
        /// </summary>
        protected Grid _gridPrincipal;
        protected Grid _gridQrCode;
        protected Grid _gridImprimeQrCode;
        protected Grid _gridEspera;
        protected Grid _gridFalha;
        protected Image _imagemQrCode;
        protected Label _lbMensagemQrCode;
        protected Label _lbMensagemSenha;
        protected HorizontalStackLayout _layoutMeio;
        /// <summary>
        /// Number of departments that passed the API filter in the last GetDepartamentos call; it
        /// is the wrap limit for AvancaLista and VoltaLista.
        /// </summary>
        protected int _quantidadeDepartamentos;
        /// <summary>
        /// Index of the item currently scrolled to; only AvancaLista and VoltaLista change it.
        /// </summary>
        protected int _posicaoLista;

        private static ModeloMultiBase? _Instancia;

        /// <summary>
        /// Lazily created shared instance; the getter has no lock, so the first access decides
        /// which object and dictionary everyone shares.
        /// </summary>
        public static ModeloMultiBase Instancia
        {
            get
            {
                if (_Instancia == null)
                {
                    _Instancia = new ModeloMultiBase();
                    _Instancia._conteudosPublicitarios = new Dictionary<int, ConteudoView>();
                }
                return _Instancia;
            }
        }

        #region [Layout Multi Departamento]
        /// <summary>
        /// Replaces the department grid inside layoutMeio: any child tagged "gridMultiDepartamento"
        /// is removed, and a fresh tagged grid is created and added. Because the parameter is ref,
        /// the caller's variable ends up pointing at the new grid.
        /// </summary>
        protected void InicializaMultiDepartamento(ref Grid gridMultiDepartamento, ref HorizontalStackLayout layoutMeio)
        {
            // The AutomationId tag is how a grid from an earlier call is found again, so the new
            // grid must keep the same tag.
            var gridASerRemovido = layoutMeio.Children.Where(x => x.AutomationId == "gridMultiDepartamento").FirstOrDefault();

            if (gridASerRemovido is not null)
            {
                layoutMeio.Children.Remove(gridASerRemovido);
            }

            // Clears the children of the grid the caller passed in before that variable is pointed
            // at the new instance.
            gridMultiDepartamento.Children.Clear();
            gridMultiDepartamento = new Microsoft.Maui.Controls.Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                AutomationId = "gridMultiDepartamento"
            };

            layoutMeio.Children.Add(gridMultiDepartamento);
        }

        /// <summary>
        /// Creates one hidden view per saved advertising item: an Image for the two image types and
        /// a MediaElement for video. Other types get no ViewAssociada but are still added to the
        /// dictionary.
        /// </summary>
        protected async Task MontaConteudosPublicidade()
        {
            var listaConteudos = await MetodosShared.ObtemListaConteudoPublicitarioSalva();

            foreach (var conteudo in listaConteudos)
            {
                var conteudoView = new ConteudoView();
                conteudoView.TipoConteudo = conteudo.TipoConteudo;
                conteudoView.TempoApresentacao = conteudo.TempoApresentacao;

                // Native and regular images are treated the same; both are loaded from the path
                // stored for the content Id.
                if (conteudo.TipoConteudo == TipoConteudoTotem.Imagem
                    || conteudo.TipoConteudo == TipoConteudoTotem.ImagemNativa)
                {
                    var imagem = new Image()
                    {
                        Aspect = Aspect.AspectFill,
                        IsVisible = false,
                        Source = await MetodosShared.ObtemCaminhoConteudo(conteudo.Id),
                    };

                    conteudoView.ViewAssociada = imagem;
                }
                else if (conteudo.TipoConteudo == TipoConteudoTotem.Video)
                {
                    // Video never autoplays and loops without controls; MostraConteudo starts it
                    // and EscondeView stops it.
                    var videoView = new CommunityToolkit.Maui.Views.MediaElement()
                    {
                        ShouldAutoPlay = false,
                        ShouldLoopPlayback = true,
                        ShouldShowPlaybackControls = false,
                        Aspect = Aspect.AspectFill,
                        IsVisible = false,
                        Source = MediaSource.FromFile(await MetodosShared.ObtemCaminhoConteudo(conteudo.Id)),
                    };

                    conteudoView.ViewAssociada = videoView;
                }

                // Content enters the rotation in the order the saved list returns it.
                _conteudosPublicitarios.Add(conteudo.Id, conteudoView);
            }
        }

        /// <summary>
        /// Must run before any department is tapped, because the click handler passes these
        /// references to the popup.
        /// </summary>
        protected void ConfiguraVariaveisGrid(Grid gridPrincipal, Grid gridQrCode, Grid gridImprimeQrCode,
                                              Grid gridEspera, Grid gridFalha, Image imagemQrCode,
                                              Label lbMensagemQrCode, Label lbMensagemSenha,
                                              HorizontalStackLayout layoutMeio)
        {
            _gridPrincipal = gridPrincipal;
            _gridQrCode = gridQrCode;
            _gridImprimeQrCode = gridImprimeQrCode;
            _gridEspera = gridEspera;
            _gridFalha = gridFalha;
            _imagemQrCode = imagemQrCode;
            _lbMensagemQrCode = lbMensagemQrCode;
            _lbMensagemSenha = lbMensagemSenha;
            _layoutMeio = layoutMeio;
        }

        #endregion [Layout Multi Departamento]

        #region [Funções Gerais]
        /// <summary>
        /// Arrow button sized at 3% of the given dimensions and turned by rotacao degrees; for
        /// example a height of 1920 gives a HeightRequest of 57.6.
        /// </summary>
        protected ImageButton CriaSeta(int rotacao, double height, double width)
        {
            ImageButton seta = new ImageButton
            {
                Source = "seta.png",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = height * 0.03,
                WidthRequest = width * 0.03,
                Rotation = rotacao,
                BackgroundColor = Colors.Transparent,
            };

            return seta;
        }

        /// <summary>
        /// Moves one item forward with wraparound: with 5 departments, position 4 becomes 5, which
        /// is not below 5, so it resets to 0. With 0 departments the position always resets to 0.
        /// </summary>
        protected void AvancaLista(CollectionView listaDepartamentos)
        {
            _posicaoLista++;

            if (_posicaoLista >= _quantidadeDepartamentos)
            {
                _posicaoLista = 0;
            }

            // Group index -1 means the list is not grouped; the item is scrolled to the start of
            // the view with animation.
            listaDepartamentos.ScrollTo(_posicaoLista, -1, ScrollToPosition.Start, true);
        }

        /// <summary>
        /// Moves one item back with wraparound: with 5 departments, position 0 becomes -1 and is
        /// set to 4.
        /// </summary>
        protected void VoltaLista(CollectionView listaDepartamentos)
        {
            _posicaoLista--;

            if (_posicaoLista < 0)
            {
                _posicaoLista = _quantidadeDepartamentos - 1;
            }

            listaDepartamentos.ScrollTo(_posicaoLista, -1, ScrollToPosition.Start, true);
        }

        /// <summary>
        /// Rounded frame whose background is the configured BackgroundColor, or the global
        /// "Primary" color when none is set, made 0.04 darker in luminosity.
        /// </summary>
        protected Frame MontaFrameDepartamento(double width, double height)
        {
            var backColor = AppSettings.Current.BackgroundColor is not null ? AppSettings.Current.BackgroundColor : Ferramentas.EncontrarCorGobal("Primary");

            Frame departamento = new Frame
            {
                BackgroundColor = backColor.AddLuminosity(-.04f),
                BorderColor = Colors.Transparent,
                CornerRadius = 40,
                WidthRequest = width,
                HeightRequest = height,
                Margin = height * 0.03,
                IsVisible = true,
            };

            return departamento;
        }

        /// <summary>
        /// Builds the department CollectionView. Horizontal lists get item spacing of 2% of width
        /// and wrap an image-and-label grid in a tappable white frame. Vertical lists use a grid
        /// that holds an image and a button directly.
        /// </summary>
        protected virtual async Task<CollectionView> MontaListaDepartamentos(double width, double height, LinearItemsLayout layout, bool horizontal)
        {
            if (horizontal)
            {
                layout.ItemSpacing = width * 0.02;
            }

            var listaDepartamentos = new CollectionView
            {
                ItemsLayout = layout,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // The template runs once per realized item, so every item gets its own frame, gesture
            // and controls; bindings resolve against each DepartamentoModel.
            listaDepartamentos.ItemTemplate = new DataTemplate(() =>
            {
                Frame departamento = new Frame
                {
                    BackgroundColor = Colors.White,
                    BorderColor = Colors.White,
                    CornerRadius = 10,
                    Margin = width * 0.05,
                    WidthRequest = width,
                    HeightRequest = height,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };

                AdicionaGestoAFrame(departamento);

                Grid content = new Grid();

                if (horizontal)
                {
                    content = MontaListaImageButton();
                }
                else
                {
                    content = MontaListaButton(width * .8, height * .7);
                    // In the vertical case the returned grid is the whole item view, so the frame
                    // built above and its tap gesture are not part of it; taps come through the
                    // button and image handlers instead.
                    return content;
                }

                departamento.Content = content; ;
                return departamento;
            });

            // Loading the items also resets and recounts _quantidadeDepartamentos, which the
            // navigation arrows rely on.
            listaDepartamentos.ItemsSource = await GetDepartamentos(width, height);

            return listaDepartamentos;
        }

        /// <summary>
        /// Two auto-height rows, with the department image above and its name below. The name's
        /// text and font size are bound to Nome and TamanhoFonte.
        /// </summary>
        protected virtual Grid MontaListaImageButton()
        {
            var grid = new Grid();

            var imageButton = new ImageButton();

            var label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10,
                LineBreakMode = LineBreakMode.NoWrap
            };

            label.SetBinding(Label.FontSizeProperty, "TamanhoFonte");
            label.SetBinding(Label.TextProperty, "Nome");

            label.Shadow = new Shadow()
            {
                Offset = new Point(5, 5),
                Radius = 7,
                Opacity = .6f
            };

            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            grid.SetRow(imageButton, 0);
            grid.SetRow(label, 1);

            // The button placed in the grid is the one created here, and it lands in row 0 by
            // default. Its height is 17.5% of display height and its width 1.75 times that, so a
            // height of 1920 gives 336 by 588.
            imageButton = MontaBotaoDepartamento(DalvitixSizeHelper.CalculaAlturaDisplay() * .175);

            grid.Children.Add(imageButton);
            grid.Children.Add(label);

            return grid;
        }

        /// <summary>
        /// Places a square image and a text button side by side. Both bind CommandParameter to Cod,
        /// so either one can give atendimento_Clicado the department code.
        /// </summary>
        protected virtual Grid MontaListaButton(double width, double height)
        {
            var grid = new Grid();
            var button = new Button
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10,
                BackgroundColor = Colors.White,
                CornerRadius = 10,
                WidthRequest = width,
                HeightRequest = height
            };

            // The image is a square 20% of the given width, so a width of 800 gives 160.
            var view = new ImageButton
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = width * 0.2,
                WidthRequest = width * 0.2,
            };

            button.SetBinding(Button.FontSizeProperty, "TamanhoFonte");
            button.SetBinding(Button.TextProperty, "Nome");
            button.SetBinding(Button.CommandParameterProperty, "Cod");
            // Removing a handler before adding it keeps each handler subscribed only once on this
            // control.
            button.Pressed -= AnimacaoBotaoClicked;
            button.Pressed += AnimacaoBotaoClicked;
            button.Clicked -= atendimento_Clicado;
            button.Clicked += atendimento_Clicado;

            view.SetBinding(Image.SourceProperty, "CaminhoImagem");
            view.SetBinding(ImageButton.CommandParameterProperty, "Cod");
            view.SetBinding(ImageButton.AspectProperty, "AspectoImagem");

            AdicionaGestoImagem(view);

            var stackLayout = new HorizontalStackLayout();
            stackLayout.Children.Add(view);
            stackLayout.Children.Add(button);
            stackLayout.HorizontalOptions = LayoutOptions.Center;

            grid.Children.Add(stackLayout);
            return grid;
        }

        /// <summary>
        /// Image button bound to the model's image path, aspect and code, with press animation and
        /// the click handler that opens the popup.
        /// </summary>
        protected virtual ImageButton MontaBotaoDepartamento(double width)
        {
            var departmentView = new ImageButton
            {
                HeightRequest = width,
                WidthRequest = width * 1.75,
                Aspect = Aspect.AspectFit,
            };

            departmentView.SetBinding(ImageButton.SourceProperty, "CaminhoImagem");
            departmentView.SetBinding(ImageButton.CommandParameterProperty, "Cod");
            departmentView.SetBinding(ImageButton.AspectProperty, "AspectoImagem");
            departmentView.Pressed -= AnimacaoBotaoClicked;
            departmentView.Pressed += AnimacaoBotaoClicked;
            departmentView.Clicked -= atendimento_Clicado;
            departmentView.Clicked += atendimento_Clicado;
            departmentView.Shadow = new Shadow()
            {
                Offset = new Point(10, 10),
                Radius = 25,
                Opacity = .5f
            };

            return departmentView;
        }

        /// <summary>
        /// Builds the models for the list. It keeps only departments whose custom name appears in
        /// the API reply and prepares an image file for each one. Font size comes from the larger
        /// of width and height.
        /// </summary>
        protected virtual async Task<List<DepartamentoModel>> GetDepartamentos(double width, double height)
        {
            var listaDepartamentos = await MetodosShared.ObtemListaDepartamentosSalva();

            List<DepartamentoModel> departamentos = new List<DepartamentoModel>();

            // The API receives a JSON array of the saved department names and replies with Deptos,
            // a dictionary whose values are those names and whose keys are their codes as strings.
            var departamentosJson = Newtonsoft.Json.JsonConvert.SerializeObject(listaDepartamentos.Select(x => x.ConteudoCustomizado).ToList());

            var respostaDepartamentos = await ApiCall.ObtemCodDepartamentos(VariaveisShared.ConfiguracaoModel.Endereco,
                                                                            VariaveisShared.ConfiguracaoModel.Porta,
                                                                            VariaveisShared.ConfiguracaoModel.Guid,
                                                                            VariaveisShared.ConfiguracaoModel.NomeLoja,
                                                                            departamentosJson);

            var caminho = string.Empty;
            var letraPrincipal = string.Empty;
            var nomeImg = string.Empty;
            var stringCaminho = string.Empty;
            // The count is reset here and raised only for departments that pass the filter below.
            _quantidadeDepartamentos = 0;

            foreach (var departamento in listaDepartamentos)
            {
                // Saved departments whose name the API did not return are dropped and not counted.
                if (!respostaDepartamentos.Deptos.ContainsValue(departamento.ConteudoCustomizado))
                    continue;

                bool imagemGerada = false;

                //Verifica se existe imagem carregada, caso contrario cria imagem da primeira letra
                if (string.IsNullOrEmpty(await MetodosShared.ObtemCaminhoConteudo(departamento.Id)))
                {
                    imagemGerada = true;
                    // Substring(0, 1) throws on an empty name, so every saved department is
                    // expected to have a non-empty ConteudoCustomizado.
                    letraPrincipal = departamento.ConteudoCustomizado.Substring(0, 1);
                    nomeImg = $"MIDIA_{letraPrincipal}.png";
                    stringCaminho = string.Format(Path.Combine(FileSystem.AppDataDirectory, nomeImg));


                    if (Path.Exists(stringCaminho))
                    {
                        caminho = stringCaminho;
                    }
                    else
                    {
                        caminho = CriaImagemPrimeiraLetraDepartamento(letraPrincipal, 100, SKColors.Black, nomeImg);
                    }
                }
                //Carrega imagens configuradas
                else
                {
                    // A configured image is decoded, resized to 230x230 and written as
                    // MIDIA_{Id}.png on every call, replacing any earlier copy.
                    caminho = await MetodosShared.ObtemCaminhoConteudo(departamento.Id);

                    using (var imagemOriginal = SKBitmap.Decode(caminho))
                    {
                        nomeImg = $"MIDIA_{departamento.Id}.png";
                        stringCaminho = string.Format(Path.Combine(FileSystem.AppDataDirectory, nomeImg));

                        caminho = RedimencionaImagem(imagemOriginal, 230, 230, stringCaminho);
                    }
                }

                _quantidadeDepartamentos++;
                int tamanhoFonte = 0;

                // Font size is computed against the larger dimension; for width 400 and height
                // 900, height is used.
                if (height > width)
                {
                    tamanhoFonte = Ferramentas.CalculaTamanhoFonte(departamento.ConteudoCustomizado, height);
                }
                else
                {
                    tamanhoFonte = Ferramentas.CalculaTamanhoFonte(departamento.ConteudoCustomizado, width);
                }

                departamentos.Add(new DepartamentoModel
                {
                    Cod = int.Parse(respostaDepartamentos.Deptos.FirstOrDefault(pair => pair.Value == departamento.ConteudoCustomizado).Key),
                    Nome = departamento.ConteudoCustomizado,
                    TamanhoFonte = tamanhoFonte,
                    CaminhoImagem = caminho,
                    AspectoImagem = imagemGerada ? Aspect.AspectFit : Aspect.AspectFill,
                });
            }

            return departamentos;
        }

        /// <summary>
        /// Scales the bitmap to exactly width by height without keeping the aspect ratio, encodes
        /// it as PNG and overwrites the file at caminhoImagem.
        /// </summary>
        private string RedimencionaImagem(SKBitmap imagem, int width, int height, string caminhoImagem)
        {
            using var imagemTamanhoReduzido = imagem.Resize(new SKImageInfo(width, height), SKFilterQuality.High);

            using (var image = SKImage.FromBitmap(imagemTamanhoReduzido))
            using (var data = image.Encode(SKEncodedImageFormat.Png, 80))
            using (var stream = File.Create(caminhoImagem))
            {
                data.SaveTo(stream);
            }

            return caminhoImagem;
        }

        /// <summary>
        /// Draws text, centered and in the given color and size, on a 230x230 light gray bitmap and
        /// saves it as a PNG under nomeImg in the app data folder. It returns that path.
        /// </summary>
        private string CriaImagemPrimeiraLetraDepartamento(string text, int textSize, SKColor color, string nomeImg)
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = color;
                paint.IsAntialias = true;
                paint.Style = SKPaintStyle.Fill;
                paint.TextAlign = SKTextAlign.Center;
                paint.TextSize = textSize;

                SKRect textSizeMeasure = new SKRect();
                paint.MeasureText(text, ref textSizeMeasure);

                using (SKBitmap bitmap = new SKBitmap(230, 230))
                {
                    using (SKCanvas canvas = new SKCanvas(bitmap))
                    {
                        // Define a posição inicial do texto
                        float x = bitmap.Width / 2;
                        // Ascent is negative and descent positive, so this moves the baseline down
                        // to center the glyphs vertically. For example, with ascent -93 and
                        // descent 24, y = 115 - (-69 / 2) = 149.5.
                        float y = bitmap.Height / 2 - (paint.FontMetrics.Ascent + paint.FontMetrics.Descent) / 2;

                        // Preenche o fundo com uma cor qualquer
                        canvas.Clear(SKColors.LightGray);

                        // Desenha o texto na imagem
                        canvas.DrawText(text, x, y, paint);

                        using (var image = SKImage.FromBitmap(bitmap))
                        using (var data = image.Encode(SKEncodedImageFormat.Png, 80))
                        using (var stream = File.OpenWrite(Path.Combine(FileSystem.AppDataDirectory, nomeImg)))
                        {
                            data.SaveTo(stream);
                        }
                    }
                }
            }

            return Path.Combine(FileSystem.AppDataDirectory, nomeImg);
        }

        /// <summary>
        /// With more than one content item, a background loop shows each item, waits for its time
        /// and hides it, repeating until cancelled. With exactly one item it is shown once with no
        /// timer, and with none nothing happens.
        /// </summary>
        public void IniciaRotacaoConteudoPublicitario(CancellationToken cancellationToken)
        {
            if (_conteudosPublicitarios.Count > 1)
            {
                // Passing the token to Task.Run means the loop never starts if cancellation was
                // already requested.
                Task.Run(() =>
                {
                    do
                    {
                        foreach (var conteudo in _conteudosPublicitarios)
                        {
                            MainThread.BeginInvokeOnMainThread(() => MostraConteudo(conteudo.Value));
                            // TempoApresentacao is in seconds, so 8 becomes an 8000 ms wait; the
                            // token lets the wait end early on cancellation.
                            Ferramentas.Wait((conteudo.Value.TempoApresentacao * 1000), ref cancellationToken);
                            EscondeView(conteudo);

                            // Checked after hiding, so the current item is always hidden before
                            // the loop exits.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                    } while (!cancellationToken.IsCancellationRequested);
                }, cancellationToken);
            }
            else if (_conteudosPublicitarios.Count > 0)
            {
                MainThread.BeginInvokeOnMainThread(() => MostraConteudo(_conteudosPublicitarios.First().Value));
            }
        }

        /// <summary>
        /// Hides the view and stops it if it is a video. Both actions are queued on the main thread
        /// after the earlier show call, so they run in the same order as in the loop.
        /// </summary>
        private void EscondeView(KeyValuePair<int, ConteudoView> conteudo)
        {
            MainThread.BeginInvokeOnMainThread(() => conteudo.Value.ViewAssociada.IsVisible = false);

            if(conteudo.Value.TipoConteudo == QrCodeGenerator.Enumerates.TipoConteudoTotem.Video)
            {
                MainThread.BeginInvokeOnMainThread(()=> ((CommunityToolkit.Maui.Views.MediaElement)conteudo.Value.ViewAssociada).Stop());
            }
        }

        /// <summary>
        /// Runs on the main thread. It disconnects the previous view's handler, empties the frame,
        /// then puts the new view in and makes it visible, starting playback for video. Any failure
        /// is logged with its stack trace and not rethrown.
        /// </summary>
        private void MostraConteudo(ConteudoView conteudoView)
        {
            try
            {
                _framePublicitario?.Content?.Handler?.DisconnectHandler();

                _framePublicitario.Content = null;
                _framePublicitario.Content = conteudoView.ViewAssociada;

                conteudoView.ViewAssociada.IsVisible = true;

                if (conteudoView.TipoConteudo == TipoConteudoTotem.Video)
                {
                    ((CommunityToolkit.Maui.Views.MediaElement)conteudoView.ViewAssociada).Play();
                }

            }
            catch (Exception ex)
            {
                LoggerHelper.GeraLog($"Erro ao mostrar conteúdo - StackTrace: {ex.StackTrace}");
            }
        }
        #endregion [Funções Gerais]

        #region [Gestos/Eventos/Animação]

        /// <summary>
        /// Press feedback that scales the control to 80% over 100 ms and back; any sender that is
        /// not an ImageButton is cast to Button.
        /// </summary>
        protected async void AnimacaoBotaoClicked(object sender, EventArgs e)
        {
            if (sender is ImageButton)
            {
                ImageButton button = (ImageButton)sender;
                await button.ScaleTo(.8, 100);
                await button.ScaleTo(1, 100);
            }
            else
            {
                Button button = (Button)sender;
                await button.ScaleTo(.8, 100);
                await button.ScaleTo(1, 100);
            }
        }

        /// <summary>
        /// Finds the department code from the sender: an ImageButton or Button reads its
        /// CommandParameter, and a Frame reads the first ImageButton inside its Grid content. It
        /// then opens the password popup with the stored layout references and the display size.
        /// </summary>
        protected async void atendimento_Clicado(object sender, EventArgs e)
        {
            float width = DalvitixSizeHelper.CalculaLarguraDisplay();
            float height = DalvitixSizeHelper.CalculaAlturaDisplay();

            string codDepto;

            if (sender is ImageButton)
            {
                ImageButton button = (ImageButton)sender;
                codDepto = button.CommandParameter.ToString()!;
            }
            else if (sender is Frame)
            {
                var grid = (Grid)((Frame)sender).Content;
                var itemLista = grid.Children.Where(t => t is ImageButton).FirstOrDefault();

                // A tapped frame with no ImageButton in its grid is ignored.
                if (itemLista is null)
                {
                    return;
                }

                codDepto = ((ImageButton)itemLista).CommandParameter.ToString()!;
            }
            else
            {
                var button = (Button)sender;
                codDepto = button.CommandParameter.ToString()!;
            }

            MopupsMenuSenha popup = new MopupsMenuSenha(_gridPrincipal, _gridQrCode, _gridImprimeQrCode,
                                                                            _gridEspera, _gridFalha, _imagemQrCode,
                                                                            _lbMensagemQrCode, _lbMensagemSenha, codDepto,
                                                                            _layoutMeio, width, height);

            // The popup is pushed only when no MopupsMenuSenha is already on the popup stack, so
            // quick repeated taps open one popup.
            if (!MopupService.Instance.PopupStack.OfType<MopupsMenuSenha>().Any())
            {
                await MopupService.Instance.PushAsync(popup);
            }
        }

        /// <summary>
        /// Attaches a tap gesture that both animates the frame and opens the popup. Both handlers
        /// receive the Frame as sender, which is the branch atendimento_Clicado uses.
        /// </summary>
        protected void AdicionaGestoAFrame(Frame frame)
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped -= AnimacaoFrameClicked;
            tapGestureRecognizer.Tapped += AnimacaoFrameClicked;
            tapGestureRecognizer.Tapped -= atendimento_Clicado;
            tapGestureRecognizer.Tapped += atendimento_Clicado;
            frame.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Adds the scale animation and the popup handler to an image button's Clicked event, each
        /// removed first so it is attached once.
        /// </summary>
        protected void AdicionaGestoImagem(ImageButton imagem)
        {
            imagem.Clicked -= AnimacaoImageClicked;
            imagem.Clicked += AnimacaoImageClicked;
            imagem.Clicked -= atendimento_Clicado;
            imagem.Clicked += atendimento_Clicado;
        }

        /// <summary>
        /// Scales the tapped frame to 80% and back over 100 ms each way; both branches cast the
        /// sender to Frame.
        /// </summary>
        private async void AnimacaoFrameClicked(object? sender, EventArgs e)
        {
            if (sender is Frame)
            {
                var frame = (Frame)sender;
                await frame.ScaleTo(0.8, 100);
                await frame.ScaleTo(1, 100);
            }
            else
            {
                var frame = (Frame)sender!;
                await frame.ScaleTo(.8, 100);
                await frame.ScaleTo(1, 100);
            }
        }

        /// <summary>
        /// Same scale animation for image buttons; both branches cast the sender to ImageButton.
        /// </summary>
        private async void AnimacaoImageClicked(object? sender, EventArgs e)
        {
            if (sender is ImageButton)
            {
                var imageButton = (ImageButton)sender;
                await imageButton.ScaleTo(.8, 100);
                await imageButton.ScaleTo(1, 100);
            }
            else
            {
                var imageButton = (ImageButton)sender!;
                await imageButton.ScaleTo(.8, 100);
                await imageButton.ScaleTo(1, 100);
            }
        }
        #endregion [Gestos/Eventos/Animação]
    }

}
