/*
 * Scales page elements and QR code sizes to the device screen. SearchForClass walks a page's
 * visual tree and records each element whose ClassId contains a given text, pairing it with a copy
 * of its sizing values so later resizes can start from the original values. NecessitaCompensacao
 * keeps the last width and height it was given, so callers resize only when they change.
 * CalcularDiagonalDaTela gives a diagonal for scaling against an 800 by 1208 reference. The static
 * methods turn a base size into a QR code size by size option and orientation, less a share kept
 * for the arrow set in the shared configuration, and read the screen size on the main thread.
 */
using Microsoft.Maui.Controls;
using QrCodeGenerator.Enumerates;
using Label = Microsoft.Maui.Controls.Label;
using Image = Microsoft.Maui.Controls.Image;

namespace QrCodeGenerator.Helpers
{
    public class DalvitixSizeHelper
    {
        /// <summary>
        /// Last dimensions seen by NecessitaCompensacao; both stay null until its first call.
        /// </summary>
        public double? LastWidht;
        public double? LastHeight;

        /// <summary>
        /// Reference screen used by CalcularDiagonalDaTela when no size is given.
        /// </summary>
        private const double WIDTH_REF = 800;
        private const double HEIGHT_REF = 1208;

        /// <summary>
        /// Returns the square root of width squared plus height squared; if either argument is null
        /// it uses the reference size instead, giving sqrt(800² + 1208²) ≈ 1448.9.
        /// </summary>
        public double CalcularDiagonalDaTela(double? width = null, double? height = null)
        {
            if (width is not null && height is not null)
            {
                return Math.Pow((double)(width * width) + (double)(height * height), 0.5);
            }
            else
            {
                return Math.Pow((WIDTH_REF * WIDTH_REF) + (HEIGHT_REF * HEIGHT_REF), 0.5);
            }
        }

        /// <summary>
        /// Returns matches keyed by the element Id as a string; any exception during the walk is
        /// logged with its stack trace, and the matches found up to that point are still returned.
        /// </summary>
        public Dictionary<string, ElementoCopia> SearchForClass(ContentPage page, string className)
        {
            Dictionary<string, ElementoCopia> labelsEncontrados = [];
            try
            {
                HasChildren(page, className, labelsEncontrados);
            }
            catch (Exception e)
            {
                LoggerHelper.GeraLog($"Erro em obter elementos da pagina - StackTrace: {e.StackTrace}");
            }

            return labelsEncontrados;
        }

        /// <summary>
        /// Recursive walk: each descendant other than the element itself is walked again, so deeper
        /// elements are reached more than once and the TryGetValue check keeps one entry per Id.
        /// The element itself is tested only when it appears in its own descendant list or, when
        /// that list is empty, in the else branch.
        /// </summary>
        private void HasChildren(Element elemento, string className, Dictionary<string, ElementoCopia> lista)
        {
            var children = elemento.GetVisualTreeDescendants();

            if (children.Count > 0)
            {
                foreach (Element child in children)
                {
                    // An Id match means this entry is the element being walked, so it is tested
                    // instead of being recursed into, which would otherwise never end.
                    if (elemento.Id == child.Id)
                    {
                        if (!string.IsNullOrEmpty(child.ClassId) && child.ClassId.Contains(className))
                        {
                            if (!lista.TryGetValue(child.Id.ToString(), out ElementoCopia value))
                            {
                                lista.Add(child.Id.ToString(), new ElementoCopia(child, CloneElement(child)));
                            }
                        }
                    }
                    else
                    {
                        HasChildren(child, className, lista);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(elemento.ClassId) && elemento.ClassId.Contains(className))
                {
                    if (!lista.TryGetValue(elemento.Id.ToString(), out ElementoCopia value))
                    {
                        lista.Add(elemento.Id.ToString(), new ElementoCopia(elemento, CloneElement(elemento)));
                    }
                }
            }
        }

        /// <summary>
        /// Exact type checks, so subclasses of Label, Image or Frame are not copied, and the live
        /// element itself is stored as its own copy.
        /// </summary>
        private Element CloneElement(Element elemento)
        {
            if (elemento.GetType() == typeof(Label))
            {
                return CloneLabel((Label)elemento);
            }
            else if(elemento.GetType() == typeof(Image))
            {
                return CloneImage((Image)elemento);
            }
            else if(elemento.GetType() == typeof(Frame))
            {
                return CloneFrame((Frame)elemento);
            }
            return elemento;
        }

        /// <summary>
        /// The copy keeps only font size, family, attributes and margin; text and every other
        /// property stay at their defaults.
        /// </summary>
        private Label CloneLabel(Label label)
        {
            Label clone = new Label() 
            { 
                FontSize = label.FontSize,
                FontFamily = label.FontFamily,
                FontAttributes = label.FontAttributes,
            };
            clone.Margin = label.Margin;
            return clone;
        }

        private Frame CloneFrame(Frame frame)
        {
            // The copy is square because both requests come from the source WidthRequest, e.g. a
            // frame 120 wide gives a 120 by 120 copy.
            Frame clone = new ();
            clone.WidthRequest = frame.WidthRequest;
            clone.HeightRequest = frame.WidthRequest; //definicao intencional
            clone.Margin = new (frame.Margin.Left, frame.Margin.Top, frame.Margin.Right, frame.Margin.Bottom);
            return clone;
        }

        /// <summary>
        /// Same square copy as CloneFrame, with the margin rebuilt from its four sides.
        /// </summary>
        private Image CloneImage(Image image)
        {
            Image clone = new ();
            clone.WidthRequest = image.WidthRequest;
            clone.HeightRequest = image.WidthRequest; //definicao intencional
            clone.Margin = new (image.Margin.Left, image.Margin.Top, image.Margin.Right, image.Margin.Bottom);
            return clone;
        }

        /// <summary>
        /// valida se as dimensoes mudaram desde a ultima verificacao, e se forem diferentes as novas sao armazenadas
        /// </summary>
        public bool NecessitaCompensacao(double width, double height)
        {
            // The first call always reports a change and stores the size, so the first layout is
            // always compensated.
            if (LastHeight is null || LastWidht is null)
            {
                LastHeight = height;
                LastWidht = width;
                return true;
            }

            // Exact double equality; any difference, however small, counts as a change and
            // replaces the stored pair.
            if (LastHeight == height &&
                LastWidht == width)
            {
                return false;
            }

            LastHeight = height;
            LastWidht = width;
            return true;
        }

        /// <summary>
        /// Multiplies the base size by a factor chosen by QR size and by whether the screen is
        /// lying down (deitado), minus the arrow share. Example: tamanho 1000, QrCodeMedio,
        /// upright, arrow above in portrait: 1000 × (0.3 − 0.05) ≈ 250.
        /// </summary>
        public static double AjustaTamanhoQrCodeTelaCheia(float tamanho, EnumTamanhosQrCode qrcode, bool deitado)
        {
            switch (qrcode)
            {
                case EnumTamanhosQrCode.QrCodePequeno:
                    if (!deitado)
                    {
                        return tamanho * (0.20 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
                    else
                    {
                        return tamanho * (0.6 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }

                case EnumTamanhosQrCode.QrCodeMedio:
                    if (!deitado)
                    {
                        return tamanho * (0.3 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
                    else
                    {
                        return tamanho * (0.7 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }

                case EnumTamanhosQrCode.QrCodeGrande:
                    if (!deitado)
                    {
                        return tamanho * (0.4 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
                    else
                    {
                        return tamanho * (0.8 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }

                // Any other enum value uses 0.35 upright and 0.65 lying down.
                default:
                    if (!deitado)
                    {
                        return tamanho * (0.35 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
                    else
                    {
                        return tamanho * (0.65 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
            }
        }

        /// <summary>
        /// Same scheme as the full-screen version but with smaller upright factors for the small,
        /// medium and large options (0.10, 0.2, 0.3); the lying-down and default factors are
        /// unchanged.
        /// </summary>
        public static double AjustaTamanhoQrCodeMopUps(float tamanho, EnumTamanhosQrCode qrcode, bool deitado)
        {
            switch (qrcode)
            {
                case EnumTamanhosQrCode.QrCodePequeno:
                    if (!deitado)
                    {
                        return tamanho * (0.10 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
                    else
                    {
                        return tamanho * (0.6 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }

                case EnumTamanhosQrCode.QrCodeMedio:
                    if (!deitado)
                    {
                        return tamanho * (0.2 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
                    else
                    {
                        return tamanho * (0.7 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }

                case EnumTamanhosQrCode.QrCodeGrande:
                    if (!deitado)
                    {
                        return tamanho * (0.3 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
                    else
                    {
                        return tamanho * (0.8 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }

                default:
                    if (!deitado)
                    {
                        return tamanho * (0.35 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
                    else
                    {
                        return tamanho * (0.65 - CalculaTamanhoSetaImpressaoTelaCheia());
                    }
            }
        }

        /// <summary>
        /// Converts pixel height to device-independent units by dividing by density, e.g. 2400 px
        /// at density 3 gives 800; the read runs on the main thread and this call blocks with Wait
        /// until it completes.
        /// </summary>
        public static float CalculaAlturaDisplay() 
        {
            float screenHeight = 0;

            MainThread.InvokeOnMainThreadAsync(() =>
            {
                screenHeight = (float)(DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density);
            }).Wait();

            return screenHeight;
        }

        /// <summary>
        /// Same as CalculaAlturaDisplay, but for the width.
        /// </summary>
        public static float CalculaLarguraDisplay()
        {
            float screenWidth = 0;

            MainThread.InvokeOnMainThreadAsync(() =>
            {
                screenWidth = (float)(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density);
            }).Wait();

            return screenWidth;
        }

        /// <summary>
        /// Share taken off the size factor for the arrow: 0 unless the arrow is shown above or
        /// below; then 0.18 in landscape with QR display enabled, otherwise 0.05.
        /// </summary>
        private static float CalculaTamanhoSetaImpressaoTelaCheia()
        {
            var configModel = VariaveisShared.ConfiguracaoModel;

            if (configModel.ExibeSeta
                && (configModel.OpcaoExibicaoSeta == EnumExibicaoSeta.Acima || configModel.OpcaoExibicaoSeta == EnumExibicaoSeta.Abaixo))
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape
                    && configModel.ExibicaoQrCodeHabilitada)
                {
                    return 0.18f;
                }
                else
                {
                    return 0.05f;
                }
            }

            return 0.0f;
        }
    }
}
