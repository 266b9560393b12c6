/*
 * Describes one totem grid: its sequence number, date, layout model and content items, with the
 * item list starting empty.
 */
using QrCodeGenerator.Enumerates;

namespace QrCodeGenerator.VO
{
    public class GridTotemVO
    {
        public int _Sequencial { get; set; }
        public DateTime _Data { get; set; }
        public ModeloGrade Modelo { get; set; }
        public List<ConteudoTotemVO> Conteudos { get; set; } = new List<ConteudoTotemVO>();
    }
}
