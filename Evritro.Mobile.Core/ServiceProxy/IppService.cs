/*
 * Speaks IPP to the print server by posting encoded requests over HTTP. Each public method names
 * an IPP operation and its own operation attributes, then calls SendAsync. SendAsync adds the
 * charset and language attributes, and printer-uri when asked, encodes the request, appends any
 * document bytes, posts it with a new HttpClient from CreateClient and decodes the answer. HTTP
 * 401 and IPP error statuses both come back as IppResponseException. The public methods then pick
 * printer or job groups out of the decoded response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.ServiceProxy.Models;
using Evritro.Mobile.SppMobile.Interfaces;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Standard.Operation;

namespace Evritro.Mobile.ServiceProxy
{
    /// <summary>IPP over HTTP: each request is a POST of application/ipp to the printer's URI.</summary>
    public class IppService : IIppService
    {
        /// <summary>
        /// The twelve printer attributes asked for in Get-Printer-Attributes: default and supported
        /// media, the four margins, resolution, colour mode and sides, matching the fields of
        /// PrinterAttributes.
        /// </summary>
        private static readonly string[] PrinterAttributeNames =
        {
            "media-default", "media-supported", "media-left-margin-supported", "media-right-margin-supported",
            "media-top-margin-supported", "media-bottom-margin-supported", "printer-resolution-default",
            "printer-resolution-supported", "print-color-mode-supported", "print-color-mode-default", "sides-default",
            "sides-supported",
        };

        private readonly IServerSettings _serverSettings;
        private readonly IProxyInfoProvider _proxyInfoProvider;
        /// <summary>
        /// Shared by every call on this instance and bumped with Interlocked, so concurrent
        /// requests still get distinct request ids; the first request sends 1.
        /// </summary>
        private int _requestId;

        public IppService(IServerSettings serverSettings, IProxyInfoProvider proxyInfoProvider)
        {
            _serverSettings = serverSettings;
            _proxyInfoProvider = proxyInfoProvider;
        }

        public async Task<IReadOnlyList<IppAttributeCollection>> GetPrintersAsync(string customerId, CancellationToken token)
        {
            // CUPS-Get-Printers goes to the server URL itself, so no printer-uri is added; the
            // customer id travels as requesting-user-name, and only each printer's URI and
            // description are asked for.
            var response = await SendAsync(new Uri(_serverSettings.IppServerUrl), IppOperation.CupsGetPrinters, false,
                new[] { new RequestingUserName(customerId), RequestedAttributes("printer-uri-supported", "printer-info") }, null, token);
            // Each printer comes back as its own printer group, so one group gives one list entry
            // and all other groups are dropped.
            return response.Groups.Where(group => group.Tag == IppAttributeTag.Printer).Select(group => group.Attributes).ToList();
        }

        public async Task<IppAttributeCollection> GetPrinterAttributesAsync(Uri printerUri, CancellationToken token)
        {
            var response = await SendAsync(printerUri, IppOperation.GetPrinterAttributes, true,
                new[] { RequestedAttributes(PrinterAttributeNames) }, null, token);
            return response.Groups.FirstOrDefault(group => group.Tag == IppAttributeTag.Printer).Attributes;
        }

        public async Task<PrintJobResponse> PrintJobAsync(Uri printerUri, IList<IppAttribute> attributes, Stream document)
        {
            // Runs with no cancellation token, so a submission that has started cannot be
            // cancelled through this call.
            var response = await SendAsync(printerUri, IppOperation.PrintJob, true, attributes, document, CancellationToken.None);
            return new PrintJobResponse { JobId = JobAttribute(response, "job-id").Value };
        }

        public async Task<IppJobState> GetJobStateAsync(Uri printerUri, int jobId, CancellationToken token)
        {
            var response = await SendAsync(printerUri, IppOperation.GetJobAttributes, true,
                new[] { JobId(jobId), RequestedAttributes("job-state") }, null, token);
            // job-state is an IPP enum carried as an Integer, so its value casts straight to
            // IppJobState.
            return (IppJobState)JobAttribute(response, "job-state").Value;
        }

        public Task CancelJobAsync(Uri printerUri, int jobId) =>
            SendAsync(printerUri, IppOperation.CancelJob, true, new[] { JobId(jobId) }, null, CancellationToken.None);

        private static IppAttribute JobId(int jobId) =>
            new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Integer, "job-id", jobId);

        private static IppAttribute RequestedAttributes(params string[] names) =>
            new IppAttribute(IppAttributeTag.Operation, "requested-attributes", names.Select(name => new Keyword(name)).ToArray());

        /// <summary>
        /// Takes the named attribute from the first job group that holds it as an Integer, and
        /// throws InvalidDataException when none does, so callers never get a silent 0.
        /// </summary>
        private static Integer JobAttribute(IppResponse response, string name) =>
            response.Groups.Where(group => group.Tag == IppAttributeTag.Job)
                .Select(group => group.Attributes[name]?.GetSingleValue<Integer>())
                .FirstOrDefault(value => value != null)
            ?? throw new InvalidDataException($"The IPP answer has no {name}.");

        private async Task<IppResponse> SendAsync(Uri uri, IppOperation operation, bool withPrinterUri,
            IEnumerable<IppAttribute> attributes, Stream document, CancellationToken token)
        {
            var standard = new List<IppAttribute>
            {
                new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Charset, "attributes-charset", "utf-8"),
                new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.NaturalLanguage, "attributes-natural-language", "en"),
            };
            // Only CUPS-Get-Printers passes false; every per-printer operation names its printer
            // both in the HTTP target and in printer-uri.
            if (withPrinterUri)
            {
                standard.Add(new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Uri, "printer-uri", uri.ToString()));
            }

            var body = new MemoryStream();
            // The encoded attributes come first and the document's bytes follow right after them
            // in the same body.
            body.Write(IppEncoding.EncodeRequest(operation, Interlocked.Increment(ref _requestId), standard.Concat(attributes)));
            if (document != null)
            {
                await document.CopyToAsync(body, token);
            }

            using var client = CreateClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, ToHttp(uri)) { Content = new ByteArrayContent(body.ToArray()) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/ipp");
            // When no user agent is stored, the request goes without this header;
            // TryAddWithoutValidation sends a stored value even if the header parser would reject
            // it.
            if (!string.IsNullOrEmpty(_serverSettings.UserAgent))
            {
                request.Headers.TryAddWithoutValidation("User-Agent", _serverSettings.UserAgent);
            }

            using var httpResponse = await client.SendAsync(request, token);
            // 401 is checked before EnsureSuccessStatusCode, so it arrives as a not-authenticated
            // IppResponseException; any other failing HTTP status throws HttpRequestException.
            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new IppResponseException(IppStatusCode.ClientErrorNotAuthenticated, "HTTP 401 Unauthorized");
            }

            httpResponse.EnsureSuccessStatusCode();
            var response = IppEncoding.DecodeResponse(await httpResponse.Content.ReadAsByteArrayAsync(token));
            // IPP codes from 0x0400 up are client (0x04xx) and server (0x05xx) errors; lower codes
            // return the response.
            if ((ushort)response.StatusCode >= 0x0400)
            {
                // The first status-message found in any group becomes the exception text, or else
                // the status code's name.
                var message = response.Groups.Select(group => group.Attributes["status-message"]?.GetSingleValue<StringValue>()?.Value)
                    .FirstOrDefault(text => text != null);
                throw new IppResponseException(response.StatusCode, message ?? response.StatusCode.ToString());
            }

            return response;
        }

        private HttpClient CreateClient()
        {
            var proxy = _proxyInfoProvider.GetProxySettings();
            // Certificates are judged by any global callback set on ServicePointManager; when none
            // is set, only a certificate with no policy errors passes. Since a client is built for
            // each request, a changed proxy applies on the next call, and a null proxy means a
            // direct connection.
            return new HttpClient(new HttpClientHandler
            {
                Proxy = proxy,
                UseProxy = proxy != null,
#pragma warning disable SYSLIB0014 // the app installs its certificate check on ServicePointManager
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
                    ServicePointManager.ServerCertificateValidationCallback?.Invoke(message, certificate, chain, errors)
                    ?? errors == SslPolicyErrors.None,
#pragma warning restore SYSLIB0014
            });
        }

        /// <summary>ipp:// is HTTP and ipps:// is HTTPS, on port 631 unless the URI names a port.</summary>
        private static Uri ToHttp(Uri uri) => uri.Scheme is "ipp" or "ipps"
            ? new UriBuilder(uri) { Scheme = uri.Scheme == "ipps" ? "https" : "http", Port = uri.Port < 0 ? 631 : uri.Port }.Uri
            : uri;
    }
}
