/*
 * Arrow placements: above, below, left or right, numbered 0 to 3.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumExibicaoSeta
    {
        Acima = 0,
        Abaixo = 1,
        Esquerda = 2,
        Direita = 3
    }
}
