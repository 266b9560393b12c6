/*
 * Senha delivery kinds, with a single member numbered 0.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum EnumTipoEnvioSenha
    {
        PorDalvitixPlayer = 0
    }
}
