/*
 * Holds one content item of a totem grid: the grid and zone it belongs to, its type or custom
 * text, its order, display time and optional media file.
 */
using QrCodeGenerator.Enumerates;

namespace QrCodeGenerator.VO
{
    public class ConteudoTotemVO
    {
        public int _Sequencial { get; set; }
        public int IdGrid { get; set; }
        public int IdZona { get; set; }
        public TipoConteudoTotem TipoConteudo { get; set; }
        public string ConteudoCustomizado { get; set; }
        public int Ordem { get; set; }
        public int TempoApresentacao { get; set; }
        public int? IdMidia { get; set; }
        public string NomeMidia { get; set; }
    }
}
