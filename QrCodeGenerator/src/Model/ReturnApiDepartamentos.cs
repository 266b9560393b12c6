/*
 * Maps departments as string to string; the dictionary starts empty rather than null.
 */
namespace QrCodeGenerator.Model
{
    public class ReturnApiDepartamentos
    {
        public Dictionary<string, string> Deptos { get; set; } = new Dictionary<string, string>();
    }
}
