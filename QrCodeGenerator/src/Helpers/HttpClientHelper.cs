/*
 * Creates an HttpClient that goes through the given proxy, or uses no proxy when it is null.
 * Passing true makes disposing the client also dispose its handler.
 */
using System.Net;

namespace QrCodeGenerator.Helpers
{
    public static class HttpClientHelper
    {
        public static HttpClient Fabrica(IWebProxy proxy)
        {
            var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null };
            return new HttpClient(handler, true);
        }
    }
}
