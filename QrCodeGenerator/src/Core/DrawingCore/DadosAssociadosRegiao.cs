/*
 * Describes the content bound to one area: its identifier, content type, sequence number,
 * description and a list of ConteudoCustomizado entries.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Interfaces;
using SkiaSharp;

namespace QrCodeGenerator.Core.DrawingCore;

public class DadosAssociadosRegiao : IDadosAssociadosRegiao<ConteudoCustomizado>
{
    public int IdentificadorArea { get; set; }
    public int TipoConteudo { get; set; }
    public int SequencialConteudo { get; set; } // Para múltiplos conteúdos do mesmo tipo.
    public string DescricaoConteudo { get; set; }
    public List<ConteudoCustomizado> ConteudoCustomizado {get; set;}
    public DadosAssociadosRegiao()
    {
        // The type starts at -1 instead of the int default 0, and the ConteudoCustomizado list is
        // left null.
        TipoConteudo = -1;
    }
}
