/*
 * Grid models: Nenhum is 0, and the four models numbered 1001–1004 each carry a zone count,
 * rotation flag and model flag.
 */
using QrCodeGenerator.Attributes;

namespace QrCodeGenerator.Enumerates
{
    public enum ModeloGrade
    {
        Nenhum,

        [Zonas(2), GradeRotacionada(false), ModeloDoTotem(true)]
        ModeloT1 = 1001,

        [Zonas(2), GradeRotacionada(true), ModeloDoTotem(true)]
        ModeloT2 = 1002,

        [Zonas(2), GradeRotacionada(false), ModeloDoTotem(true)]
        ModeloT3 = 1003,

        [Zonas(4), GradeRotacionada(false), ModeloDoTotem(true)]
        ModeloT4 = 1004
    }
}
