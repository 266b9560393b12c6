/*
 * Pairs a MAUI view with its totem content type and a display time that starts at 0.
 */
namespace QrCodeGenerator.GradesTotem
{
    public class ConteudoView
    {
        public int TempoApresentacao { get; set; } = 0;
        public Enumerates.TipoConteudoTotem TipoConteudo { get; set; }
        public Microsoft.Maui.Controls.View ViewAssociada { get; set; }
    }
}
