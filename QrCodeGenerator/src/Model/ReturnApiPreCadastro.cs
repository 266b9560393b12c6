/*
 * Pre-registration response holding only a success flag and error text.
 */
namespace QrCodeGenerator.Model
{
    public class ReturnApiPreCadastro
    {
        public bool sucesso { get; set; }
        public string erro { get; set; }
    }
}
