/*
 * Holds the settings of one custom content entry as plain settable properties behind
 * IConteudoCustomizado, with no logic or defaults of its own. Nothing is initialized, so
 * DiasSemana, OpcoesAgendamento and DescricaoConteudo stay null until a caller assigns them, and
 * every numeric field starts at zero.
 */
using QrCodeGenerator.Interfaces;
using QrCodeGenerator.Model;

namespace QrCodeGenerator.Core.DrawingCore
{
    public class ConteudoCustomizado : IConteudoCustomizado
    {
        public int Ordem { get; set; }
        public string DescricaoConteudo { get; set; }
        public int TipoConteudo { get; set; }
        public int SequencialConteudo { get; set; }
        public int Tempo { get; set; }
        public List<int> DiasSemana { get; set; }
        public int DepartamentoAssociado { get; set; }
        public bool ExibePopUp { get; set; }
        public bool OcultarTitulo { get; set; }
        public bool ExibeHistoricoSenha { get; set; }
        public OpcoesAgendamento OpcoesAgendamento { get; set; }
        public bool OcultarHorarioHistorico { get; set; }
        public int NrColunasHistorico { get; set; }
        public int CorFundo { get; set; }
        public int CorFundoAlternado { get; set; }
        public bool ExibePopupZonaUnica { get; set; }
        public int ZonaUnicaSelecionada { get; set; }
    }

}
