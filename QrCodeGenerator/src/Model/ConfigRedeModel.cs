/*
 * Plain settings holder for TCP ports, an ICMP flag and a key string.
 */
namespace QrCodeGenerator.Model
{
    public class ConfigRedeModel
    {
        public int portaTCP { get; set; }
        public bool protocoloICMP { get; set; }
        public int portaTCPWCF { get; set; }
        public string chaveCriptografia { get; set; } = string.Empty;
    }
}
