/*
 * Extends the network configuration model with a success flag and error text.
 */
namespace QrCodeGenerator.Model
{
    public class ReturnApiConfiguraTotem : ConfigRedeModel
    {
        public bool sucesso { get; set; }
        public string erro { get; set; }
    }
}
