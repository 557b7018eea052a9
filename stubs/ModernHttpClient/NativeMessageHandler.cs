// Stand-in for the modernhttpclient package (ModernHttpClient namespace): the platform's native
// HTTP stack is replaced by HttpClientHandler, keeping the server's cookies in one container.
using System.Net;
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeCookieHandler
    {
        public CookieContainer CookieContainer { get; } = new CookieContainer();
    }

    public class NativeMessageHandler : HttpClientHandler
    {
        public NativeMessageHandler(bool throwOnCaptiveNetwork, bool customSSLVerification, NativeCookieHandler cookieHandler = null)
        {
            UseCookies = true;
            if (cookieHandler != null)
                CookieContainer = cookieHandler.CookieContainer;
        }
    }
}
