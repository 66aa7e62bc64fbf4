/*
 * Drives IppService through a plain TCP listener acting as an HTTP proxy, which is set through
 * Java's http.proxyHost and http.proxyPort properties, and checks the request line, the headers
 * and how errors are mapped. Answer accepts one connection, reads the request head up to the blank
 * line and replies with the given status and an empty body.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Mobile.ServiceProxy.Extensions;
using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.SppMobile;
using Evritro.Mobile.SppMobile.Droid.Common.Extensions;
using Evritro.Printing.Ipp;
using Java.Lang;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace SppMobile.Tests
{
    public class IppServiceTests : Device
    {
        [Fact]
        public async Task RequestGoesThroughTheProxyWithTheStoredUserAgent()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            JavaSystem.SetProperty("http.proxyHost", "127.0.0.1");
            JavaSystem.SetProperty("http.proxyPort", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString());
            try
            {
                Set("IppServerUrl", "ipp://printers.example/");
                var services = Startup.Init((ctx, s) => s.ConfigDroidCommon(), _ => { });
                services.GetRequiredService<IServerSettings>().SetDefaultUserAgent("Agent/1.0");

                var ippService = services.GetRequiredService<IIppService>();
                async Task<string> Answer(string status)
                {
                    using var connection = await proxy.AcceptTcpClientAsync(new CancellationTokenSource(10000).Token);
                    var stream = connection.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        head.Append((char)stream.ReadByte());
                    }

                    await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                    return head.ToString();
                }

                // The call is started before Answer accepts, so the listener receives the request
                // the service sends.
                var call = ippService.GetPrintersAsync("customer-1", CancellationToken.None);
                var head = await Answer("401 Unauthorized");
                var error = await Assert.ThrowsAsync<IppResponseException>(() => call);

                // An absolute URI on the request line marks a proxied request, and an ipp URI with
                // no port has become http on port 631.
                Assert.StartsWith("POST http://printers.example:631/ HTTP/1.1\r\n", head);
                Assert.Contains("User-Agent: Agent/1.0\r\n", head);
                Assert.Contains("Content-Type: application/ipp\r\n", head);
                // The 401 comes back as an IppResponseException that IsUnAuthorizedException
                // recognises.
                Assert.True(error.IsUnAuthorizedException());

                // a printer that the server lists with the secure scheme is asked over HTTPS
                var secure = ippService.GetPrinterAttributesAsync(new System.Uri("ipps://printers.example/printers/secure"), CancellationToken.None);
                // For HTTPS the client first asks the proxy for a tunnel with CONNECT, and the 502
                // refusal surfaces as HttpRequestException rather than as an IPP error.
                Assert.StartsWith("CONNECT printers.example:631 HTTP/1.1\r\n", await Answer("502 Bad Gateway"));
                await Assert.ThrowsAsync<HttpRequestException>(() => secure);
            }
            finally
            {
                // The properties belong to the whole process and would send later tests through
                // the stopped listener.
                JavaSystem.SetProperty("http.proxyHost", null);
                JavaSystem.SetProperty("http.proxyPort", null);
                proxy.Stop();
            }
        }
    }
}
