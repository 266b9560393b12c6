/*
 * Builds the starting layout for each totem grid model. ObtemDefinicoesIniciaisDoModelo creates a
 * Modelo and fills its regions from a fixed table chosen by the ModeloGrade value. Each region
 * places itself by screen percentages and carries a colour. It also has a RegiaoImplementation
 * giving its zone name, draw order, row, column and accepted content types. Only ModeloT1 and
 * ModeloT2 have tables, and any other value throws.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Core.DrawingCore;
using QrCodeGenerator.Helpers;
using SkiaSharp;

namespace QrCodeGenerator.GradesTotem
{
    public static class DetalhesModelosTotem
    {
        /// <summary>
        /// The description is the enum name upper-cased, so ModeloGrade.ModeloT1 becomes
        /// "MODELOT1".
        /// </summary>
        public static Modelo ObtemDefinicoesIniciaisDoModelo(ModeloGrade enumModelo)
        {
            var modelo = new Modelo();
            modelo.Regioes = ObtemRegioesDoModeloTotem(modelo, enumModelo).ToList();
            modelo.Descricao = enumModelo.ToString().ToUpper();
            modelo.EnumModelo = enumModelo;
            return modelo;
        }

        /// <summary>
        /// A new array and new Regiao objects are built on each call, so models never share
        /// regions. Each element is also assigned to the local regiao, and the value of that
        /// assignment is what goes into the array.
        /// </summary>
        private static Regiao[] ObtemRegioesDoModeloTotem(Modelo modelo, ModeloGrade enumModelo)
        {
            Regiao regiao;

            switch (enumModelo)
            {
                // T1 has a header strip over the top 7% (ZONA 3, row 0). Below it, the remaining
                // 93% splits into a left half for images or video (ZONA 1) and a right half for
                // departments (ZONA 2). ZONA 2 is drawn first and the header last.
                case ModeloGrade.ModeloT1:
                    // SKRect.Create takes x, y, width and height, here as percentages. For
                    // example, (50, 7, 50, 93) covers 50–100% across and 7–100% down, so the three
                    // rectangles tile the full 100 × 100 area.
                    return
                    [
                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 7, 50, 93),
                            Cor = SKColors.Green,
                            RegiaoImplementation = new RegiaoImplementation(descricao: "ZONA 1", ordemDesenho: 2, ordemLinha: 1, ordemColuna: 0, tipoConteudos: new TipoConteudoTotem[] { TipoConteudoTotem.Imagem, TipoConteudoTotem.Video }, preenchimentoObrigatorio: true)
                        }),
                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(50, 7, 50, 93),
                            Cor = SKColors.Yellow,
                            RegiaoImplementation = new RegiaoImplementation(descricao: "ZONA 2", ordemDesenho: 1, ordemLinha: 1, ordemColuna: 1, tipoConteudos: new TipoConteudoTotem[] { TipoConteudoTotem.DepartamentosTotem }, preenchimentoObrigatorio: true)
                        }),

                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 0, 100, 7),
                            Cor = SKColors.CornflowerBlue,
                            RegiaoImplementation = new RegiaoImplementation(descricao: "ZONA 3", ordemDesenho: 3, ordemLinha: 0, ordemColuna: 0, tipoConteudos: new TipoConteudoTotem[] { TipoConteudoTotem.Cabecalho }, preenchimentoObrigatorio: true)
                        }),
                    ];

                // T2 stacks the area below the same header: ZONA 1 runs from 7% to 50% in row 1
                // and ZONA 2 from 50% to 100% in row 2.
                case ModeloGrade.ModeloT2:
                    return
                    [
                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 7, 100, 43),
                            Cor = SKColors.Yellow,
                            RegiaoImplementation = new RegiaoImplementation(descricao: "ZONA 1", ordemDesenho: 1, ordemLinha: 1, ordemColuna: 0, tipoConteudos: new TipoConteudoTotem[] { TipoConteudoTotem.Imagem, TipoConteudoTotem.Video }, preenchimentoObrigatorio: true)
                        }),
                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 50, 100, 50),
                            Cor = SKColors.Green,
                            RegiaoImplementation = new RegiaoImplementation(descricao: "ZONA 2", ordemDesenho: 2, ordemLinha: 2, ordemColuna: 0, tipoConteudos: new TipoConteudoTotem[] { TipoConteudoTotem.DepartamentosTotem }, preenchimentoObrigatorio: true)
                        }),

                        (regiao = new Regiao()
                        {
                            AreaPercentual = SKRect.Create(0, 0, 100, 7),
                            Cor = SKColors.CornflowerBlue,
                            RegiaoImplementation = new RegiaoImplementation(descricao: "ZONA 3", ordemDesenho: 3, ordemLinha: 0, ordemColuna: 0, tipoConteudos: new TipoConteudoTotem[] { TipoConteudoTotem.Cabecalho }, preenchimentoObrigatorio: true)
                        }),
                    ];

                // A value with no table fails here instead of giving a model with no regions.
                default:
                    throw new NotImplementedException($"É preciso implementar código para o enum {enumModelo} de grade na classe 'DetalhesModeloTotem'");
            }
        }
    }
}
