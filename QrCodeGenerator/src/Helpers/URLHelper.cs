/*
 * Builds queue-service URLs whose data query parameter carries a signed payload. GeraURLMIT
 * targets the host in ConfiguracaoModel.Endereco, while GeraURLCloud picks a base by
 * AmbienteConfigurado. Both append the same path and the payload from GetFilaAtendimentoPayload.
 * That payload is the model JSON plus an HMAC-SHA256 checksum, then Base64-encoded and
 * URL-escaped.
 */
using Newtonsoft.Json;
using QrCodeGenerator.Enumerates;
using System.Security.Cryptography;
using System.Text;

namespace QrCodeGenerator.Helpers
{
    public static class URLHelper
    {
        /// <summary>
        /// Read on each GeraURLCloud call. Any value other than Desenvolvimento or Homolog falls to
        /// the production base.
        /// </summary>
        public static EnumTipoUrlCloud AmbienteConfigurado = EnumTipoUrlCloud.Producao;

        public static string GetURLAPI_Cloud(string urlAmbiente, string assinatura, string guidHash)
        {
            return urlAmbiente + "FilaAtendimentoDALVITIX/v2" + "?data=" + GetFilaAtendimentoPayload(assinatura, guidHash);
        }

        public static string GeraURLMIT(string assinatura, string guidHash)
        {
            // Returns empty only when both inputs are null or empty. Either one alone is enough to
            // build a URL.
            if (string.IsNullOrEmpty(assinatura) && string.IsNullOrEmpty(guidHash))
                return string.Empty;

            return GetURLAPI_DALVITIX(assinatura, guidHash);

        }

        public static string GeraURLCloud(string assinatura, string guidHash)
        {
            string strUrlCliente = "https://servico-nuvem.example/";

            // Same empty-input rule as GeraURLMIT.
            if (string.IsNullOrEmpty(assinatura) && string.IsNullOrEmpty(guidHash))
                return string.Empty;

            switch (AmbienteConfigurado)
            {
                case EnumTipoUrlCloud.Desenvolvimento:
                    strUrlCliente = "https://dev-servico-nuvem.example/";
                    break;
                case EnumTipoUrlCloud.Homolog:
                    strUrlCliente = "https://homolog-servico-nuvem.example/";
                    break;
                case EnumTipoUrlCloud.Producao:
                default:
                    break;
            }


            return GetURLAPI_Cloud(strUrlCliente, assinatura, guidHash);
        }

        private static string GetURLAPI_DALVITIX(string assinatura, string guidHash)
        {
            return $"http://{VariaveisShared.ConfiguracaoModel.Endereco}:5000/" + "FilaAtendimentoDALVITIX/v2" + "?data=" + GetFilaAtendimentoPayload(assinatura, guidHash);
        }

        private static string GetFilaAtendimentoPayload(string assinatura, string guidHash)
        {
            Model.FilaAtendimentoDALVITIX_TO model = new Model.FilaAtendimentoDALVITIX_TO(guidHash, assinatura);
            string DalvitixJsonToPost = JsonConvert.SerializeObject(model);

            string strJsonPayload = "";

            byte[] key = Encoding.ASCII.GetBytes("HMAC_KEY_PLACEHOLDER");
            string CheckSum = "";
            // The digest covers the JSON serialized before CheckSum was filled, so a receiver has
            // to rebuild that form with the same ASCII key to check it. Convert.ToHexString turns
            // the 32-byte digest into 64 upper-case hex characters.
            using (var hmac = new HMACSHA256(key))
            {
                byte[] hashmessage = hmac.ComputeHash(Encoding.ASCII.GetBytes(DalvitixJsonToPost));
                CheckSum = Convert.ToHexString(hashmessage);
            }

            model.CheckSum = CheckSum;


            strJsonPayload = JsonConvert.SerializeObject(model);

            // Base64 can contain +, / and =. EscapeDataString turns these into %2B, %2F and %3D so
            // the payload survives as a query value.
            return Uri.EscapeDataString(Convert.ToBase64String(Encoding.ASCII.GetBytes(strJsonPayload)));
        }
    }

}
