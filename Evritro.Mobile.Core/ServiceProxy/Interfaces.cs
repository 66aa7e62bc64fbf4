using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Mobile.ServiceProxy.Models;
using Evritro.Printing.Ipp;

namespace Evritro.Mobile.ServiceProxy.Interfaces
{
    /// <summary>The settings that reach the secure printing server, kept in the device's preferences.</summary>
    public interface IServerSettings
    {
        /// <summary>The IPP server that lists the customer's printers, such as ipp://host:631/.</summary>
        string IppServerUrl { get; }

        string CustomerId { get; }

        bool MobileSubmissionEnabled { get; }

        /// <summary>Whether server certificates are checked; on unless set off.</summary>
        bool ValidateSsl { get; }

        string UserAgent { get; }

        void SetDefaultUserAgent(string userAgent);
    }

    public interface IRegistrationService
    {
        bool IsRegistered { get; }
    }

    public interface ITokenProvider
    {
    }

    public interface IMessengerService
    {
    }

    public interface ICloudEnvironment
    {
    }

    public interface IPrintTestPageController
    {
        Task<bool> PrintPreviewAsync(string jobName);

        Task<bool> PrintToPrinterAsync(string jobName);

        Task<bool> SelectPrinterAsync(double x, double y);
    }

    /// <summary>The secure printer, reached over IPP.</summary>
    public interface IIppService
    {
        /// <summary>The printers that the server offers the customer, one attribute group each.</summary>
        Task<IReadOnlyList<IppAttributeCollection>> GetPrintersAsync(string customerId, CancellationToken token);

        Task<IppAttributeCollection> GetPrinterAttributesAsync(Uri printerUri, CancellationToken token);

        Task<PrintJobResponse> PrintJobAsync(Uri printerUri, IList<IppAttribute> attributes, Stream document);

        Task<IppJobState> GetJobStateAsync(Uri printerUri, int jobId, CancellationToken token);

        Task CancelJobAsync(Uri printerUri, int jobId);
    }
}

namespace Evritro.Mobile.ServiceProxy.Cloud
{
    using Evritro.Mobile.ServiceProxy.Interfaces;

    public static class CloudEnvironments
    {
        /// <summary>The Beacon cloud's environments; the cloud sign-in that uses them is not in this app.</summary>
        public static IReadOnlyCollection<ICloudEnvironment> Beacon { get; } = Array.Empty<ICloudEnvironment>();
    }
}
