/*
 * Totem response with a success flag, error text, the cloud environment to use, and the senha
 * delivery kind.
 */
using QrCodeGenerator.Enumerates;

namespace QrCodeGenerator.Model
{
    public class ReturnApiTotem
    {
        public bool Sucesso { get; set; }
        public string Erro { get; set; }
        public EnumTipoUrlCloud Ambiente { get; set; }
        public EnumTipoEnvioSenha TipoEnvioSenha { get; set; }
    }
}
