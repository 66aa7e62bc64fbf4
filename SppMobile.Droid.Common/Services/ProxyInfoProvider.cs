/*
 * Builds a WebProxy from the JVM http.proxyHost and http.proxyPort system properties, and returns
 * null when either one is missing or empty.
 */
using System.Net;
using Java.Lang;
using Evritro.Mobile.SppMobile.Interfaces;

namespace Evritro.Mobile.SppMobile.Droid.Common.Services
{
    public class ProxyInfoProvider : IProxyInfoProvider
    {
        public WebProxy GetProxySettings()
        {
            var proxyHost = JavaSystem.GetProperty("http.proxyHost");
            var proxyPort = JavaSystem.GetProperty("http.proxyPort");
            if(string.IsNullOrEmpty(proxyHost)
               || string.IsNullOrEmpty(proxyPort))
            {
                return null;
            }
            // The host and port are joined as "host:port"; for example, proxy and 8080 give
            // "proxy:8080".
            return new WebProxy(proxyHost + ":" + proxyPort);

        }
    }
}
