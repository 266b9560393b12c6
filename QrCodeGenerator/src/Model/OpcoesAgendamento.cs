/*
 * Declares an empty model class with no members.
 */
namespace QrCodeGenerator.Model
{
    public class OpcoesAgendamento
    {
    }
}
