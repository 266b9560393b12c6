/*
 * Content types a region can hold, as listed in IRegiao.ConteudosPermitidos. EnumMember sets the
 * text a serializer honoring it writes, Description gives display text, and PermiteMultiSelecao
 * flags whether several items may be chosen.
 */
using QrCodeGenerator.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace QrCodeGenerator.Enumerates
{
    public enum TipoConteudoTotem
    {
        /// <summary>
        /// Nenhum is set to -1, so Imagem starts at 0 and the members count up to ImagemNativa at
        /// 14.
        /// </summary>
        Nenhum = -1,
        [EnumMember(Value = "Imagens"), Description("Imagem"), PermiteMultiSelecao(true)]
        Imagem,
        [EnumMember(Value = "Notícias"), Description("Notícia"), PermiteMultiSelecao(true)]
        Noticia,
        [EnumMember(Value = "Vídeos"), Description("Vídeo"), PermiteMultiSelecao(true)]
        Video,
        /// <summary>
        /// Tabela, Senha, Departamento and Cabecalho have no EnumMember value, so serializers that
        /// honor EnumMember write their member names.
        /// </summary>
        [Description("Tabela"), PermiteMultiSelecao(true)]
        Tabela,
        [EnumMember(Value = "Notícias de Rodapé"), Description("Notícia de Rodapé"), PermiteMultiSelecao(true)]
        NoticiaRodape,
        [Description("Senha"), PermiteMultiSelecao(false)]
        Senha,
        [PermiteMultiSelecao(false)]
        Departamento,
        [EnumMember(Value = "Data e Hora"), PermiteMultiSelecao(false)]
        DataHora,
        [EnumMember(Value = "Previsão do Tempo"), Description("Previsão do Tempo"), PermiteMultiSelecao(false)]
        PrevisaoDoTempo,
        [PermiteMultiSelecao(false)]
        Cabecalho,
        [EnumMember(Value = "Cartaz de Oferta"), Description("Cartaz de Oferta"), PermiteMultiSelecao(true)]
        CartazOferta,
        [EnumMember(Value = "Conteúdo Web"), Description("Conteúdo Web"), PermiteMultiSelecao(true)]
        ConteudoWEB,
        [EnumMember(Value = "Customizado"), Description("Customizado"), PermiteMultiSelecao(false)]
        Customizado,
        [EnumMember(Value = "Departamentos"), Description("Departamento"), PermiteMultiSelecao(true)]
        DepartamentosTotem,
        [EnumMember(Value = "Imagens Nativas"), Description("Imagem Nativa"), PermiteMultiSelecao(true)]
        ImagemNativa,
    }
}
