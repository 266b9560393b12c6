/*
 * Response for a generated senha: a success flag and error text, the senha with its optional date
 * and time, the URL origin that produced it, a signature and a guid.
 */
using QrCodeGenerator.Enumerates;

namespace QrCodeGenerator.Model
{
    public class ReturnApi
    {
        public bool sucesso { get; set; }
        public string erro { get; set; }
        public string senha { get; set; }
        public DateTime? dataHora { get; set; }
        public EnumUrlGerada urlGerada { get; set; }
        public string assinatura { get; set; }
        public string guid { get; set; }
    }
}
