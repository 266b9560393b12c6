/*
 * Declares an empty class with no members.
 */
namespace QrCodeGenerator.Helpers
{
    public class TotemDalvitixConteudo
    {
    }
}
