/*
 * Holds the layout and content rules of one region: its drawing, row and column order, the content
 * types it accepts, the content bound to it and its animation state. It is built either from a
 * Modelo through Ferramentas.CopiaPropriedades or from explicit values, and EditavelPeloUsuario
 * recomputes editability from ConteudosPermitidos on every read.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Interfaces;
using QrCodeGenerator.Helpers;
using SkiaSharp;

namespace QrCodeGenerator.Core.DrawingCore;

public class RegiaoImplementation : IRegiao<DadosAssociadosRegiao, ConteudoCustomizado>
{
    public bool PreenchimentoObrigatorio { get; set; } = true;

    public RegiaoImplementation(Modelo parent)
    {
        Ferramentas.CopiaPropriedades(parent, this);
    }   
    
    public RegiaoImplementation(string descricao, int ordemDesenho, int ordemLinha, int ordemColuna, TipoConteudoTotem[] tipoConteudos, bool preenchimentoObrigatorio = true)
    {
        Descricao = descricao;
        OrdemDesenho = ordemDesenho;
        OrdemLinha = ordemLinha;
        OrdemColuna = ordemColuna;
        ConteudosPermitidos = tipoConteudos;
        PreenchimentoObrigatorio = preenchimentoObrigatorio;
    }
    public string Descricao { get; set; }
    public TipoConteudoTotem[] ConteudosPermitidos { get; set; }
    public int OrdemDesenho { get; set; }
    public int OrdemLinha { get; set; }
    public int OrdemColuna { get; set; }
    public DadosAssociadosRegiao DadosConteudoAssociado { get; set; }
    public float FatorDeAnimacao { get; set; }
    public bool EmAnimacao { get; set; }

    public bool EditavelPeloUsuario => TipoDeConteudoPodeSerEditado();

    /// <summary>
    /// A null or empty list gives false, more than one allowed type gives true, and a single type
    /// is editable unless it is DataHora, Departamento or Cabecalho; for example [Departamento]
    /// gives false while [Departamento, DataHora] gives true.
    /// </summary>
    private bool TipoDeConteudoPodeSerEditado()
    {
        if (ConteudosPermitidos == null || ConteudosPermitidos.Length == 0)
            return false;

        if (ConteudosPermitidos.Length > 1)
            return true;

        return !new TipoConteudoTotem [] { TipoConteudoTotem.DataHora,
                                              TipoConteudoTotem.Departamento,
                                              TipoConteudoTotem.Cabecalho}.Contains(ConteudosPermitidos[0]);
    }

    public bool Espelhada { get; set; }
}
