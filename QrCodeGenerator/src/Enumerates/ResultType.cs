/*
 * Three outcomes with implicit values: Updated 0, Inserted 1, Error 2.
 */
namespace QrCodeGenerator.Enumerates
{
    public enum ResultType
    {
        Updated,
        Inserted,
        Error
    }
}
