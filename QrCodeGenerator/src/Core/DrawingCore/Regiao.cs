/*
 * Describes a drawable region whose position is stored as percentages of a surface and converted
 * on demand into pixel rectangles for either a preview surface or the real screen. AreaPercentual
 * is the only stored position; AreaFisicaPreview and AreaFisicaTela recompute from it and from
 * DimensaoPreview or DimensaoTela on every read, so changing a size moves the rectangle with no
 * other update.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Interfaces;
using QrCodeGenerator.Helpers;
using SkiaSharp;
using System.ComponentModel;
namespace QrCodeGenerator.Core.DrawingCore;

public class Regiao : View
{
    public Regiao(Modelo parent)
    {
        RegiaoImplementation = new RegiaoImplementation(parent);
    }

    /// <summary>
    /// Leaves RegiaoImplementation and Children null; only the Modelo constructor builds the
    /// implementation.
    /// </summary>
    public Regiao()
    {

    }
    public bool AreaPercentualContemFloat { get; set; } = false;

    public RegiaoImplementation RegiaoImplementation { get; set; }
    public List<View> Children { get; set; }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public SKRect AreaPercentual { get; set; }

    public SKRect AreaFisicaPreview
    {
        get
        {
            // Each edge is percent times size divided by 100: Left 10 with a preview width of 800
            // gives 80, and Right 50 gives 400.
            return new SKRect(AreaPercentual.Left * DimensaoPreview.Width / 100,
                              AreaPercentual.Top * DimensaoPreview.Height / 100,
                              AreaPercentual.Right * DimensaoPreview.Width / 100,
                              AreaPercentual.Bottom * DimensaoPreview.Height / 100);
        }
    }
    public SKRect AreaFisicaTela
    {
        get
        {
            return new SKRect(AreaPercentual.Left * DimensaoTela.Width / 100,
                              AreaPercentual.Top * DimensaoTela.Height / 100,
                              AreaPercentual.Right * DimensaoTela.Width / 100,
                              AreaPercentual.Bottom * DimensaoTela.Height / 100);
        }
    }

    public SKColor Cor { get; set; }
    
    public SKSize DimensaoPreview { get; set; }
    public SKSize DimensaoTela { get; set; }
    public SKFont Fonte { get; set; }
    public SKFont FonteConteudoAssociado { get; set; }
}
