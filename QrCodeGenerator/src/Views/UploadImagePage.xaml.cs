/*
 * Lets the user pick an image, previews it, ranks the image's exact pixel colors by frequency and
 * builds a grid of tappable swatches: up to 70 image colors followed by 15 fixed colors. Tapping a
 * swatch turns its color into a hex string that AlteraBackGround parses and applies as the page
 * background, saving it at once. The picker path runs from the button command through
 * SelecionaButtonClicked and ConvertStreamToByteArrayAsync, then into a background task that
 * decodes with SkiaSharp and calls GetImageColors, which hands off to the UI thread in
 * GerarPaletaCores. State shared between handlers lives in AppSettings.Current, and SaveSettings
 * overwrites its background with whatever the page currently shows.
 */
using QrCodeGenerator.Helpers;
using Microsoft.Maui.Storage;
using SkiaSharp;
using Microsoft.Maui.Controls.Shapes;
using System.Linq;
using QrCodeGenerator.ConfiguracoesLayout;

namespace QrCodeGenerator.Views;

public partial class UploadImagePage : ContentPage
{
    /// <summary>
    /// Fixed swatches placed after the image colors; with 10 columns these 15 fill one full row and
    /// half of the next.
    /// </summary>
    private List<Color> coresPadrao = new List<Color>()
    {
        Colors.AliceBlue, Colors.Blue, Colors.Green, Colors.Red, Colors.Orange,
        Colors.Orchid, Colors.PaleGoldenrod, Colors.PaleGreen, Colors.PaleTurquoise, Colors.PaleVioletRed,
        Colors.Brown, Colors.Gold, Colors.Yellow, Colors.Pink, Colors.Purple
    };

    /// <summary>
    /// Construtor da página de upload de imagem.
    /// </summary>
    public UploadImagePage()
    {
        InitializeComponent();
        this.BindingContext = this;
        // The command wraps the async handler so the button does not need a Clicked event in XAML.
        SelecionaButton.Command = new Command(async () =>
        {
            await SelecionaButtonClicked();
        });

        // Dispatched so the stored settings are applied on the UI thread; with no saved background
        // it falls back to #005190, and only a saved color also recolors the bar, which requires
        // MainPage to be a NavigationPage.
        Application.Current.Dispatcher.Dispatch(() =>
        {
            if (AppSettings.Current.BackgroundColor == null)
                this.BackgroundColor = Color.FromArgb("#005190");
            else
            {
                this.BackgroundColor = AppSettings.Current.BackgroundColor;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = AppSettings.Current.BackgroundColor;
            }
            // If this changes the switch's value, Toggled fires and ToggleButton_Toggled
            // re-applies the label theme and saves.
            btnToggle.IsToggled = AppSettings.Current.ToggleState;
        });
    }

    /// <summary>
    /// Executado quando a página é exibida.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reloads the stored settings every time the page is shown, not only on construction.
        AppSettings.LoadSettings();
    }

    /// <summary>
    /// Lidar com o clique do botão de seleção de imagem.
    /// </summary>
    private async Task SelecionaButtonClicked()
    {
        try
        {
            // Awaited, so the picker opens only after the alert is dismissed; PickAsync gets no
            // file-type options, so the message is advisory.
            await DisplayAlert("Atenção", "Adicione imagens somente em formato JPG, JPEG ou WEBP.", "OK");
            var file = await FilePicker.PickAsync();
            // PickAsync yields null when the user cancels, leaving preview and palette unchanged.
            if (file != null)
            {
                using (var imageStream = await file.OpenReadAsync())
                {
                    // Ajustar o tamanho da imagem ao selecionar uma nova
                    imagePreview.HeightRequest = 300;
                    imagePreview.WidthRequest = 300;
                    // Clears any placeholder background so the new image shows as-is.
                    imagePreview.BackgroundColor = Colors.Transparent;
                    // Converter o stream para um array de bytes
                    var bytes = await ConvertStreamToByteArrayAsync(imageStream);

                    // Criar uma nova stream a cada vez que a imagem precisa ser passada
                    imagePreview.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
                    // Stored before decoding, so the path is kept even if palette extraction
                    // fails.
                    AppSettings.Current.ImagePath = file.FullPath;
                    // Decoding and counting every pixel run off the UI thread; GerarPaletaCores
                    // dispatches back before touching controls.
                    await Task.Run(() =>
                    {
                        using var dados = SKData.Create(new MemoryStream(bytes));
                        // For bytes that are not a decodable image Decode returns null,
                        // GetImageColors then throws, and the awaited task rethrows into the catch
                        // below.
                        using var bitmap = SKBitmap.Decode(dados);
#pragma warning disable CA1416
                        GetImageColors(bitmap);

                        AppSettings.Current.ImagePath = file.FullPath;
                        // Persists the page's current background together with the image path.
                        SaveSettings();
#pragma warning restore CA1416
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // Only the stack trace is logged; the user sees no message.
            LoggerHelper.GeraLog($"Erro ao enviar a imagem - StackTrace: {ex.StackTrace}");
        }
    }

    /// <summary>
    /// Função para converter stream em byte array
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public async Task<byte[]> ConvertStreamToByteArrayAsync(Stream stream)
    {
        // Remembers the caller's position so the finally block can hand back a seekable stream
        // unchanged.
        long originalPosition = 0;

        if (stream.CanSeek)
        {
            originalPosition = stream.Position;
            stream.Position = 0;
        }

        try
        {
            byte[] readBuffer = new byte[4096];

            int totalBytesRead = 0;
            int bytesRead;

            // Each Read fills only the free tail of the buffer; when it is full, one probe byte
            // decides whether to grow. Example, 5000 bytes: reads reach 4096, the probe returns
            // byte 4097, the buffer doubles to 8192 holding 4097 bytes, further reads reach 5000,
            // then Read returns 0.
            while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
            {
                totalBytesRead += bytesRead;

                if (totalBytesRead == readBuffer.Length)
                {
                    int nextByte = stream.ReadByte();
                    // When the probe hits end of stream at exactly full size, the next Read asks
                    // for zero bytes, returns 0 and ends the loop.
                    if (nextByte != -1)
                    {
                        byte[] temp = new byte[readBuffer.Length * 2];
                        Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                        Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                        readBuffer = temp;
                        totalBytesRead++;
                    }
                }
            }

            byte[] buffer = readBuffer;
            // Trims the oversized buffer to the bytes actually read, e.g. 8192 down to 5000; an
            // exact fit is returned without copying.
            if (readBuffer.Length != totalBytesRead)
            {
                buffer = new byte[totalBytesRead];
                Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
            }
            return buffer;
        }
        finally
        {
            if (stream.CanSeek)
            {
                stream.Position = originalPosition;
            }
        }
    }

    /// <summary>
    /// Método para obter mais cores da imagem.
    /// </summary>
    /// <param name="bitmap"></param>
    /// <returns></returns>
    private List<SKColor> GetImageColors(SKBitmap bitmap)
    {
        // Keys are exact SKColor values including alpha, so near-identical shades count as
        // separate colors.
        var colorCounts = new Dictionary<SKColor, int>();

        foreach (var pixel in bitmap.Pixels)
        {
            if (colorCounts.ContainsKey(pixel))
            {
                colorCounts[pixel]++;
            }
            else
            {
                colorCounts[pixel] = 1;
            }
        }

        // Most frequent color first, so the 70-swatch cap in GerarPaletaCores keeps the dominant
        // colors.
        var sortedColors = colorCounts.OrderByDescending(pair => pair.Value)
                                      .Select(pair => pair.Key)
                                      .ToList();
        GerarPaletaCores(sortedColors.Count, sortedColors);
        return sortedColors;
    }

    /// <summary>
    /// Método para gerar a paleta de cores
    /// </summary>
    /// <param name="colorsQtd"></param>
    /// <param name="colors"></param>
    public void GerarPaletaCores(int colorsQtd, List<SKColor> colors)
    {
        try
        {
            // Needed because this is called from the Task.Run thread; the try only covers
            // scheduling, not exceptions thrown inside the lambda.
            Application.Current.Dispatcher.Dispatch(() =>
            {
                // Clears the previous palette so picking another image replaces it rather than
                // appending.
                paletaCores.Children.Clear();
                Frame[] frames = new Frame[colorsQtd];
                int numColunas = 10;

                // Criação de um grid para organizar as cores em linhas e colunas
                Grid grid = new Grid
                {
                    WidthRequest = 500,
                    HeightRequest = 500,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // At most 70 image swatches, i.e. 7 rows of 10; smaller images show all their
                // distinct colors.
                var cont = 70;
                if (colors.Count < 70)
                    cont = colors.Count;
                // Criando os frames de cor
                for (int i = 0; i < cont; i++)
                {
                    SKColor cor = colors[i];
                    frames[i] = new Frame
                    {
                        BackgroundColor = Color.FromRgba(cor.Red, cor.Green, cor.Blue, cor.Alpha),
                        WidthRequest = 20,
                        HeightRequest = 20,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(3)
                    };

                    // Calculando a posição do frame na grid com base na coluna
                    int row = i / numColunas;
                    // Row-major layout: swatch 23 goes to row 2, column 3.
                    int column = i % numColunas;

                    // Adicionando evento de toque para o frame
                    frames[i].GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async () =>
                        {
                            await DisplayAlert("Cor selecionada", cor.ToString(), "OK");
                            // The swatch's hex text goes through the same validation and save path
                            // as the fixed colors.
                            AlteraBackGround(cor.ToString());
                        })
                    });

                    // Adicionando o frame à grid na posição correspondente
                    Grid.SetRow(frames[i], row);
                    Grid.SetColumn(frames[i], column);
                    grid.Children.Add(frames[i]);
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // Auto-sized definitions let each row and column shrink to the 20-unit swatch
                    // plus its 3-unit margin.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }

                // Adicionando a grid ao layout vertical que contém a paleta de cores
                paletaCores.Children.Add(grid);
                // Called inside the dispatched block, so the fixed swatches are added to the same
                // grid on the UI thread.
                GerarPaletaCoresPadrao(grid);
            });
        }
        catch (Exception ex)
        {
            LoggerHelper.GeraLog($"Erro ao enviar a imagem - StackTrace: {ex.StackTrace}");
        }
    }

    /// <summary>
    /// Método para alterar a cor de fundo da aplicação
    /// </summary>
    /// <param name="cor"></param>
    private void AlteraBackGround(string cor)
    {
        // Accepts only '#' plus 6 or 8 characters; any other input is ignored without feedback.
        if (string.IsNullOrEmpty(cor) || !cor.StartsWith("#") || (cor.Length != 7 && cor.Length != 9))
            return;

        // Channels are read by position: "#1A2B3C" gives red 1A (26), green 2B (43), blue 3C (60).
        string redHex = cor.Substring(1, 2);
        string greenHex = cor.Substring(3, 2);
        string blueHex = cor.Substring(5, 2);

        // Each pair must be valid hex under invariant culture; one bad pair aborts without
        // changing anything.
        if (!byte.TryParse(redHex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out byte red))
            return;
        if (!byte.TryParse(greenHex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out byte green))
            return;
        if (!byte.TryParse(blueHex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out byte blue))
            return;

        byte alpha = 255;
        // The alpha pair is validated only for 9-character input; 7-character input keeps alpha at
        // 255.
        if (cor.Length == 9 && !byte.TryParse(cor.Substring(7, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out alpha))
            return;

        // Rebuilds the hex without '#': "#1A2B3C" becomes "1A2B3C", with the last pair appended
        // for 9-character input.
        string hexColor = redHex + greenHex + blueHex;
        if (cor.Length == 9)
            hexColor += cor.Substring(7, 2);

        Color color = Color.FromArgb(hexColor);

        Application.Current.Dispatcher.Dispatch(() =>
        {
            // The page is updated before saving, and the stored color is written directly so it
            // survives until SaveSettings copies the page color again.
            this.BackgroundColor = color;
            AppSettings.Current.BackgroundColor = color;
            AppSettings.Current.Save();
        });
    }

    /// <summary>
    /// Método para retornar a página anterior.
    /// </summary>
    async void RetornarClicked(object sender, EventArgs e)
    {
        // Resetting first means the save triggered by OnDisappearing during the pop writes the
        // default color.
        RetornaConfiguracaoPadrao();
        await Navigation.PopAsync();
    }

    /// <summary>
    /// Sobrescreve o comportamento quando a página desaparece.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Leaving the page by any route stores the background it currently shows.
        SaveSettings();
    }

    /// <summary>
    /// Método para salvar as configurações
    /// </summary>
    private async void SaveSettings()
    {
        // Mirrors the page's background into settings, so a color must be applied to the page
        // first or it is overwritten here; there is no await, so it runs synchronously.
        AppSettings.Current.BackgroundColor = this.BackgroundColor;
        AppSettings.Current.Save(); // Persistir as configurações                        
    }

    /// <summary>
    /// Método para gerar a paleta de cores padrão
    /// </summary>
    /// <param name="grid"></param>
    private void GerarPaletaCoresPadrao(Grid grid)
    {
        Application.Current.Dispatcher.Dispatch(() =>
        {
            // The palette headings and button appear only once a palette has been generated.
            txtPaletaTitulo.IsVisible = true;
            txtPaletaSubTitulo.IsVisible = true;
            buttonPaleta.IsVisible = true;
        });

        int numColunas = 10;
        // Ceiling division of the swatches already in the grid: 70 gives row 7, 23 gives (23 + 9)
        // / 10 = 3, so the fixed colors start on the next free row.
        int linhaInicial = (grid.Children.Count + numColunas - 1) / numColunas; // abaixo das cores da imagem
        Frame[] frames = new Frame[coresPadrao.Count];

        for (int i = 0; i < coresPadrao.Count; i++)
        {
            Color cor = coresPadrao[i]; // Definir a cor padrão

            frames[i] = new Frame
            {
                BackgroundColor = Color.FromRgba(cor.Red, cor.Green, cor.Blue, cor.Alpha),
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(3)
            };

            // The 15 fixed colors take rows linhaInicial and linhaInicial + 1.
            int row = linhaInicial + i / numColunas;
            int column = i % numColunas;

            // Adicionar um TapGestureRecognizer ao frame
            frames[i].GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await DisplayAlert("Cor selecionada", cor.ToHex(), "OK");
                    // Uses the same string shown in the alert, so what the user reads is what gets
                    // parsed.
                    AlteraBackGround(cor.ToHex());
                })
            });

            Grid.SetRow(frames[i], row);
            Grid.SetColumn(frames[i], column);
            grid.Children.Add(frames[i]);
        }
    }

    /// <summary>
    /// Método para salvar as configurações
    /// </summary>
    private void SalvarClicked(object sender, EventArgs e)
    {
        // The alert is not awaited, so navigation starts right away; the actual save happens in
        // OnDisappearing.
        DisplayAlert("Sucesso", "Configurações salvas. Para uma melhor experiência, sugerimos que reinicie o aplicativo.", "OK");
        Navigation.PopAsync();
    }

    /// <summary>
    /// Método que chama a classe para implementar as mudanças do tema
    /// </summary>
    /// <param name="backgroundColor"></param>
    /// <param name="labelTextColor"></param>
    private void SetColorTheme(Color backgroundColor, Color labelTextColor)
    {
        // Stores the label color and applies it to the five labels this page themes.
        AppSettings.Current.LabelTextColor = labelTextColor;
        AppSettings.Current.Save();

        // Atualizar as labels
        lblSwitch.TextColor = labelTextColor;
        txtPaletaTitulo.TextColor = labelTextColor;
        txtPaletaSubTitulo.TextColor = labelTextColor;
        lblHelpSwitch.TextColor = labelTextColor;
        lblHelpImage.TextColor = labelTextColor;
    }

    /// <summary>
    /// Método para implementar as mudanças do tema com o botão de toggle
    /// </summary>
    private void ToggleButton_Toggled(object sender, ToggledEventArgs e)
    {
        // On applies black labels and off applies white; both are dispatched to the UI thread.
        if (e.Value)
        {
            Application.Current.Dispatcher.Dispatch(() =>
            {
                AppSettings.Current.ToggleState = true;
                SetColorTheme(Colors.Black, Colors.Black);
                lblSwitch.Text = "Desativar Tema Escuro";
            });
        }
        else
        {
            Application.Current.Dispatcher.Dispatch(() =>
            {
                AppSettings.Current.ToggleState = false;
                SetColorTheme(Colors.White, Colors.White);
                lblSwitch.Text = "Ativar Tema Escuro";
            });
        }
        // Runs before the dispatched blocks above have set ToggleState; the later save inside
        // SetColorTheme persists the new state.
        AppSettings.Current.Save();
        SaveSettings();
    }

    /// <summary>
    /// Método do botão para alterar a configuração de volta 
    /// </summary>
    private void RestauraConfigPadrao_Clicked(object sender, EventArgs e)
    {
        RetornaConfiguracaoPadrao();
        DisplayAlert("Sucesso", "Configurações salvas. Para uma melhor experiência, sugerimos que reinicie o aplicativo.", "OK");
    }

    /// <summary>
    /// Método que retorna a alteração
    /// </summary>
    private void RetornaConfiguracaoPadrao()
    {
        // Clears the stored image path and restores the default background in both the page and
        // settings; the palette already on screen stays visible.
        this.BackgroundColor = Color.FromArgb("#005190");
        AppSettings.Current.BackgroundColor = Color.FromArgb("#005190");
        AppSettings.Current.ImagePath = null;
        SaveSettings();
    }
}
