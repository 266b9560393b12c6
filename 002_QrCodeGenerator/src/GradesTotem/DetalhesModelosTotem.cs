using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Helpers;
using SkiaSharp;

namespace QrCodeGenerator.GradesTotem
{
    public static class DetalhesModelosTotem
    {
        public static Modelo ObtemDefinicoesIniciaisDoModelo(ModeloGrade enumModelo)
        {
            var modelo = new Modelo();
            modelo.Regioes = ObtemRegioesDoModeloTotem(modelo, enumModelo).ToList();
            modelo.Descricao = enumModelo.ToString().ToUpper();
            modelo.EnumModelo = enumModelo;
            return modelo;
        }

        private static Regiao[] ObtemRegioesDoModeloTotem(Modelo modelo, ModeloGrade enumModelo)
        {
            Regiao regiao;

            switch (enumModelo)
            {
                case ModeloGrade.ModeloT1:
                    return
                    [
                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 7, 50, 93),
                            Cor = SKColors.Green,
                            RegiaoImplementation = new RegiaoImplementation(nome: "ZONA 1", fatorRenderizacao: 2, ordemRenderizacao: 1, indice: 0, tiposConteudosPadrao: new TipoConteudoTotem[] { TipoConteudoTotem.Imagem, TipoConteudoTotem.Video }, permiteMudar: true)
                        }),
                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(50, 7, 50, 93),
                            Cor = SKColors.Yellow,
                            RegiaoImplementation = new RegiaoImplementation(nome: "ZONA 2", fatorRenderizacao: 1, ordemRenderizacao: 1, indice: 1, tiposConteudosPadrao: new TipoConteudoTotem[] { TipoConteudoTotem.DepartamentosTotem }, permiteMudar: true)
                        }),

                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 0, 100, 7),
                            Cor = SKColors.CornflowerBlue,
                            RegiaoImplementation = new RegiaoImplementation(nome: "ZONA 3", fatorRenderizacao: 3, ordemRenderizacao: 0, indice: 0, tiposConteudosPadrao: new TipoConteudoTotem[] { TipoConteudoTotem.Cabecalho }, permiteMudar: true)
                        }),
                    ];

                case ModeloGrade.ModeloT2:
                    return
                    [
                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 7, 100, 43),
                            Cor = SKColors.Yellow,
                            RegiaoImplementation = new RegiaoImplementation(nome: "ZONA 1", fatorRenderizacao: 1, ordemRenderizacao: 1, indice: 0, tiposConteudosPadrao: new TipoConteudoTotem[] { TipoConteudoTotem.Imagem, TipoConteudoTotem.Video }, permiteMudar: true)
                        }),
                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 50, 100, 50),
                            Cor = SKColors.Green,
                            RegiaoImplementation = new RegiaoImplementation(nome: "ZONA 2", fatorRenderizacao: 2, ordemRenderizacao: 2, indice: 0, tiposConteudosPadrao: new TipoConteudoTotem[] { TipoConteudoTotem.DepartamentosTotem }, permiteMudar: true)
                        }),

                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 0, 100, 7),
                            Cor = SKColors.CornflowerBlue,
                            RegiaoImplementation = new RegiaoImplementation(nome: "ZONA 3", fatorRenderizacao: 3, ordemRenderizacao: 0, indice: 0, tiposConteudosPadrao: new TipoConteudoTotem[] { TipoConteudoTotem.Cabecalho }, permiteMudar: true)
                        }),
                    ];

                default:
                    throw new NotImplementedException($"É preciso implementar código para o enum {enumModelo} de grade na classe 'DetalhesModeloTotem'");
            }
        }
    }
}
