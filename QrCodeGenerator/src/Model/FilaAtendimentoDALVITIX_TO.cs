/*
 * Carries a hash and a signature set through the constructor, plus a CheckSum property from the
 * base class that starts empty.
 */
namespace QrCodeGenerator.Model
{
    public class FilaAtendimentoDALVITIX_TO : FilaAtendimentoDALVITIX_TO_base
    {
        public string hash { get; set; }
        public string assinatura { get; set; }

        public FilaAtendimentoDALVITIX_TO(string _hash, string _assinatura)
        {
            hash = _hash;
            assinatura = _assinatura;
        }

    }
    public class FilaAtendimentoDALVITIX_TO_base
    {
        public string CheckSum { get; set; } = string.Empty;
    }
}
