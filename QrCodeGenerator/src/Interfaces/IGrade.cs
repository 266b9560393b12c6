using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Model;
using System.Collections.Generic;

namespace QrCodeGenerator.Interfaces
{
    /// <summary>
    /// Objeto que representa uma região de uma tela.
    /// </summary>
    /// <typeparam name="T">Genérico que deverá implementar IDadosAssociadosRegiao</typeparam>
    /// <typeparam name="W">Genérico que deverá implementar IConteudoCustomizado</typeparam>
    public interface IRegiao<T, W> where T : IDadosAssociadosRegiao<W> where W : IConteudoCustomizado
    {
        /// <summary>
        /// Descrição da região. A descrição ajuda o usuário a saber o que será exibido na região que está sendo criada/modificada.
        /// Exemplo: "Parte onde será exibido os vídeos"...
        /// </summary>
        string Descricao { get; set; }
        /// <summary>
        /// Deve ser preenchido ou não. Algumas regiões podem ser ignoradas e não ser preenchida na grade.
        /// </summary>
        bool PreenchimentoObrigatorio { get; set; }
        /// <summary>
        /// Tipos de conteúdos permitidonos da região. Exemplo: Apenas vídeos, imagens, tela cheia...
        /// </summary>
        TipoConteudoTotem[] ConteudosPermitidos { get; set; }
        /// <summary>
        /// Por ordem a região será desenhada na grade quando a grade for renderizada. Se ficar 0, a região será a última apresentada na tela.
        /// </summary>
        int OrdemDesenho { get; set; }
        /// <summary>
        /// Representação do conteúdo que foi associado na região. Exemplo: Um objeto com um ou mais vídeos que foram
        /// associados na região.
        /// </summary>
        T DadosConteudoAssociado { get; set; }
        /// <summary>
        /// Fator de animação que é atribuído em cada tick do timer da animação do DALVITIX. 
        /// Carrega um valor entre 0 e 3.14 (Arco seno).
        /// </summary>
        float FatorDeAnimacao { get; set; }
        /// <summary>
        /// Quando está em animação, a região ainda não foi desenhada. Quando finalizado a animação,
        /// a região será exibida na tela e essa proeprty volta a ser false;
        /// </summary>
        bool EmAnimacao { get; set; }
        /// <summary>
        /// Quando true, a região associada é editável pelo usuário na Builder.
        /// </summary>
        bool EditavelPeloUsuario { get; }

        /// <summary>
        /// Flag indicando se a região está espelhada horizontalmente
        /// </summary>
        bool Espelhada { get; set; }
    }

    /// <summary>
    /// Classe que representa a região preenchida na tela.
    /// Quando preencher a região, deverá ser associado um objeto...
    /// Exemplo: informado uma lista de vídeos, será inicializado e preenchido o objeto TrechoVideo com os dados informados.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IDadosAssociadosRegiao<T> where T : IConteudoCustomizado
    {
        /// <summary>
        /// Identificador da área. Representa a região atual. Exemplo: Zona 2, 3...
        /// </summary>
        int IdentificadorArea { get; set; }
        /// <summary>
        /// Tipo do conteúdo associado na região. Exemplo: Imagem, vídeo ou customizado...
        /// </summary>
        int TipoConteudo { get; set; }
        /// <summary>
        /// Sequencial do conteúdo associado no banco de dados. Exemplo: Código do vídeo...
        /// </summary>
        int SequencialConteudo { get; set; }
        /// <summary>
        /// Descrição do conteúdo. Exemplo: Vídeos...
        /// </summary>
        string DescricaoConteudo { get; set; }
        /// <summary>
        /// Representa uma lista de objetos do tipo do genérico T, onde o conteúdo do tipo customizado será carregado.
        /// Exemplo: Uma lista de vídeos informados na região para que sejam reproduzidos.
        /// </summary>
        List<T> ConteudoCustomizado { get; set; }
    }


    /// <summary>
    /// Interface do conteúdo customizado, que será associado na região.
    /// Exemplo: Vídeo...
    /// </summary>
    public interface IConteudoCustomizado
    {
        /// <summary>
        /// The interface enforces no range or uniqueness on Ordem. Two items with the same value
        /// leave their relative order to whatever code consumes the list.
        /// </summary>
        int Ordem { get; set; }
        /// <summary>
        /// Descrição opcional do conteúdo associado na região. Exemplo: Lista de vídeos...
        /// </summary>
        string DescricaoConteudo { get; set; }
        /// <summary>
        /// Tipo do conteúdo:Exemplo: Vídeo...
        /// </summary>
        int TipoConteudo { get; set; }
        /// <summary>
        /// Sequencial do conteúdo na tabela do banco de dados. Exemplo: Código do vídeo...
        /// </summary>
        int SequencialConteudo { get; set; }
        /// <summary>
        /// Tempo de cada troca do conteúdo, caso exista mais de um associado na região. Exemplo: Lista de vídeos...
        /// </summary>
        int Tempo { get; set; }
        /// <summary>
        /// Dias da semana permitidos no conteúdo. Exemplo: Apenas em fins de semana, ou seja, dias 1 e 7...
        /// </summary>
        List<int> DiasSemana { get; set; }
        /// <summary>
        /// No sentinel is declared for DepartamentoAssociado, and an unset auto-property reads as
        /// 0. Callers cannot tell "not assigned" from an id of 0 without another rule.
        /// </summary>
        int DepartamentoAssociado { get; set; }
        /// <summary>
        /// On an auto-property both flags start false, so a new item has ExibePopUp and
        /// OcultarTitulo off until they are set.
        /// </summary>
        bool ExibePopUp { get; set; }
        bool OcultarTitulo { get; set; }
        /// <summary>
        /// Se essa configuração for true, e o conteúdo associado na região for do tipo Senha, o histórico de senhas será exibido.
        /// </summary>
        bool ExibeHistoricoSenha { get; set; }
        /// <summary>
        /// Opções de agendamento dos conteúdos dentro do conteúdo customizado. Útil quando temos uma sequência de conteúdos customizados com bastantes conteúdos e por algum motivo queremos...
        /// determinados conteúdos fora do período que o conteúdo customizado está sendo reproduzido.
        /// </summary>
        OpcoesAgendamento OpcoesAgendamento { get; set; }
        /// <summary>
        /// OcultarHorarioHistorico is false on a new item unless it is set.
        /// </summary>
        bool OcultarHorarioHistorico { get; set; }
        /// <summary>
        /// Nothing here keeps NrColunasHistorico above zero, and an unset value reads as 0. Code
        /// that divides entries by this column count must guard against 0 itself.
        /// </summary>
        int NrColunasHistorico { get; set; }

        /// <summary>
        /// Cor de fundo do component no formato 0xRRGGBBAA
        /// </summary>
        int CorFundo { get; set; }

        /// <summary>
        /// Cor de fundo do component quando linha for alternada no formato 0xRRGGBBAA
        /// Caso esteja vazio, não será alternado a cor.
        /// </summary>
        int CorFundoAlternado { get; set; }

        /// <summary>
        /// Salva nos paramêtros, se deve montar o popup com código de QR Code...
        /// </summary>
        bool ExibePopupZonaUnica { get; set; }

        /// <summary>
        /// ZonaUnicaSelecionada reads as 0 when unset. Whether zones count from 0 or 1 decides if
        /// that default already selects a zone.
        /// </summary>
        int ZonaUnicaSelecionada { get; set; }
    }
}
