/*
 * Android print-discovery session that offers a single printer: the one the IPP service returns
 * for the current customer, identified by its URL as the printer's local id. GetPrinterInfoAsync
 * fetches that printer's info and caches it for one day, guarded by a semaphore. Discovery and
 * validation add the printer without capabilities. State tracking then loads its IPP attributes,
 * which are cached per URL, and rebuilds the printer entry with capabilities. The Android
 * callbacks are async void, so each one catches and logs its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Print;
using Android.PrintServices;
using Android.Widget;
using Microsoft.Extensions.Logging;
using MonkeyCache;
using Newtonsoft.Json;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Mobile.ServiceProxy.Extensions;
using Evritro.Mobile.ServiceProxy.Models;
using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.SppMobile.Droid.Common.Extensions;
using Uri = System.Uri;

namespace Evritro.Mobile.SppMobile.Droid.Common.Services
{
    public class CupsPrinterDiscoverySession : PrinterDiscoverySession
    {
        /// <summary>
        /// Cache key for the customer's printer info, shared by every call to GetPrinterInfoAsync.
        /// </summary>
        private const string AndroidPrinterInfoCacheKey = "android-printer-info";
        /// <summary>
        /// Prefix for the cache key of each printer's attributes; CheckPrinterAsync appends the
        /// printer URL to it.
        /// </summary>
        private const string PrinterCapabilityCacheKey = "printer-attributes-";

        /// <summary>
        /// Replaced on each network fetch in GetPrinterInfoAsync, so OnStopPrinterDiscovery can
        /// cancel only the most recent fetch.
        /// </summary>
        private CancellationTokenSource _printerDiscoveryCancellationTokenSource;

        private readonly IPrintService _printService;
        private readonly IIppService _ippService;
        private readonly IBarrel _barrel;

        /// <summary>
        /// Holds an entry for a printer only while CheckPrinterAsync's attribute request for it is
        /// running; OnStopPrinterStateTracking cancels through it.
        /// </summary>
        private readonly Dictionary<PrinterId, CancellationTokenSource> _ippPrintersStateTracking;

        private readonly ILogger _logger;

        /// <summary>
        /// With a count of one, concurrent callers of GetPrinterInfoAsync run one at a time, so a
        /// caller arriving after a successful fetch finds the cached entry instead of fetching
        /// again.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        public CupsPrinterDiscoverySession(IPrintService printService, IIppService ippService, IBarrel barrel,
            ILogger<CupsPrinterDiscoverySession> logger)
        {
            _printService = printService;
            _ippService = ippService;
            _logger = logger;
            _barrel = barrel;

            _ippPrintersStateTracking = new Dictionary<PrinterId, CancellationTokenSource>();

            _semaphore = new SemaphoreSlim(1, 1);

            _logger.LogDebug($"{nameof(CupsPrinterDiscoverySession)} Constructed.");
        }

        public override void OnDestroy()
        {
            _logger.LogDebug($"{nameof(CupsPrinterDiscoverySession)} OnDestroy.");
        }

        /// <summary>
        /// Offers nothing and shows a toast if the user is not registered or mobile submission is
        /// off; the registration check comes first.
        /// </summary>
        public override async void OnStartPrinterDiscovery(IList<PrinterId> priorityList)
        {
            _logger.LogDebug($"OnStartPrinterDiscovery: {priorityList.Count}");
            try
            {
                if(!_printService.IsRegistered)
                {
                    _printService.ShowToastMessageByKey("print_service_user_not_registered", ToastLength.Short);

                    return;
                }

                if(!_printService.MobileSubmissionEnabled)
                {
                    _printService.ShowToastMessageByKey("print_service_cloud_storage_not_enabled", ToastLength.Short);

                    return;
                }

                var printerInfo = await GetPrinterInfoAsync();

                // Stops early when a printer whose local id equals the configured URL is already
                // listed, so repeated discovery does not add it again.
                if(!string.IsNullOrEmpty(printerInfo?.PrinterUrl)
                   && Printers.Count(x => x.Id.LocalId == printerInfo.PrinterUrl) > 0)
                {
                    return;
                }

                if(printerInfo != null)
                {
                    // Get a printer id from existing or generate a new one
                    var printerId = priorityList.FirstOrDefault(x => x.LocalId == printerInfo.PrinterUrl)
                                    ?? _printService.GeneratePrinterId(printerInfo.PrinterUrl);
                    // Capabilities are passed as null here; OnStartPrinterStateTracking fills them
                    // in later.
                    AddPrinters(new List<PrinterInfo>() {
                        printerId.ToPrinterInfo(printerInfo.PrinterName, null)
                    });
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Failed to discovery ipp printer.");
            }
        }

        public override async void OnStartPrinterStateTracking(PrinterId printerId)
        {
            _logger.LogDebug("onStartPrinterStateTracking: " + printerId.LocalId);

            try
            {
                var printerInfo = await GetPrinterInfoAsync();

                // The printer is removed if no printer URL is available or if its id no longer
                // matches it. This comparison ignores case, while the other lookups in this class
                // match exactly.
                if(string.IsNullOrEmpty(printerInfo?.PrinterUrl)
                   || !string.Equals(printerId.LocalId, printerInfo.PrinterUrl, StringComparison.OrdinalIgnoreCase))
                {
                    RemovePrinters(new List<PrinterId>() { printerId });
                    return;
                }

                _logger.LogDebug("Checking printer status: " + printerId.LocalId);

                // An entry exists only while an attribute request is in flight, so this returns
                // only when that pending request has already been cancelled.
                if(_ippPrintersStateTracking.ContainsKey(printerId)
                   && _ippPrintersStateTracking[printerId].IsCancellationRequested)
                {
                    _logger.LogDebug("Checking Printer is aborted");

                    return;
                }

                var printerCapabilitiesInfo = Printers.FirstOrDefault(x => x.Id.LocalId == printerId.LocalId)?.Capabilities;

                // A listed printer that already has capabilities needs no new attribute request.
                if(printerCapabilitiesInfo != null)
                {
                    return;
                }

                var capabilitiesInfo = await CheckPrinterAsync(printerId);

                OnPrinterChecked(printerId, printerInfo.PrinterName, capabilitiesInfo);
            }
            catch(IppResponseException ippResponseException)
            {
                _logger.LogError(ippResponseException, "Start printer state tracking has failed.");
                // Only these three status codes produce a toast, and only a deactivated printer is
                // also removed; any other status is just logged.
                switch(ippResponseException.StatusCode)
                {
                    case IppStatusCode.ClientBadRequest:
                        _printService.ShowToastMessageByKey("CUPS_err_400", ToastLength.Long);
                        break;
                    case IppStatusCode.ClientNotFound:
                        _printService.ShowToastMessageByKey("CUPS_err_404", ToastLength.Long);
                        break;
                    case IppStatusCode.ServerErrorPrinterIsDeactivated:
                        RemovePrinters(new List<PrinterId> { printerId });
                        _printService.ShowToastMessageByKey("CUPS_err_printer_null_when_printing", ToastLength.Long);
                        break;
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Start printer state tracking has failed.");
            }
        }

        public override void OnStopPrinterDiscovery()
        {
            // Cancels the token that the current or latest printer-info fetch was given.
            if(_printerDiscoveryCancellationTokenSource != null && !_printerDiscoveryCancellationTokenSource.IsCancellationRequested)
            {
                _printerDiscoveryCancellationTokenSource.Cancel();
            }
        }

        public override void OnStopPrinterStateTracking(PrinterId printerId)
        {
            if(_ippPrintersStateTracking.ContainsKey(printerId))
            {
                // The entry itself is left in place, because CheckPrinterAsync removes it in its
                // finally block when the request ends.
                _ippPrintersStateTracking[printerId].Cancel();
            }
        }

        public override async void OnValidatePrinters(IList<PrinterId> printerIds)
        {
            _logger.LogDebug($"OnValidatePrinters: {printerIds.Count}");

            try
            {
                var printerInfo = await GetPrinterInfoAsync();

                // Nothing is validated when no printer URL is known; any other ids in the list are
                // left untouched.
                if(string.IsNullOrEmpty(printerInfo?.PrinterUrl))
                {
                    return;
                }

                var printerId = printerIds.FirstOrDefault(x => x.LocalId == printerInfo.PrinterUrl);

                if(printerId == null)
                {
                    return;
                }

                // Re-adds the existing entry, which keeps its capabilities, or else builds a new
                // entry without capabilities.
                var info = Printers.FirstOrDefault(x => x.Id.LocalId == printerId.LocalId) ??
                           printerId.ToPrinterInfo(printerInfo.PrinterName, null);

                AddPrinters(new List<PrinterInfo>()
                {
                    info
                });
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "ValidatePrinters has failed.");
            }
        }

        /// <summary>
        /// Returns null when no printer is configured or the fetch fails; the exception is logged,
        /// not rethrown, and the semaphore is released in every case.
        /// </summary>
        public async Task<AndroidPrinterInfo> GetPrinterInfoAsync()
        {
            AndroidPrinterInfo printerInfo = null;

            await _semaphore.WaitAsync();

            try
            {
                if(_barrel.Exists(AndroidPrinterInfoCacheKey)
                   && !_barrel.IsExpired(AndroidPrinterInfoCacheKey))
                {
                    var info = _barrel.Get<AndroidPrinterInfo>(AndroidPrinterInfoCacheKey);

                    // A cached entry with an empty URL is ignored, which leaves printerInfo null
                    // and forces a fresh fetch.
                    if(!string.IsNullOrEmpty(info.PrinterUrl))
                    {
                        printerInfo = info;
                    }
                }

                if(printerInfo == null)
                {
                    _printerDiscoveryCancellationTokenSource = new CancellationTokenSource();

                    var printer = (await _ippService.GetPrintersAsync(_printService.CustomerId,
                            _printerDiscoveryCancellationTokenSource.Token))
                        .ToPrinter();

                    printerInfo = printer?.AndroidPrinterInfo();
                    if(printerInfo != null)
                    {
                        // Only a non-null result is cached, so a failed or empty lookup is retried
                        // on the next call.
                        _barrel.Add(AndroidPrinterInfoCacheKey, printerInfo, TimeSpan.FromDays(1));
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Failed to get Android printer info.");
            }
            finally
            {
                _semaphore.Release();
            }

            return printerInfo;
        }

        /// <summary>
        /// Returns capabilities for the printer at its URL, using attributes cached for one day
        /// when present and otherwise requesting them over IPP.
        /// </summary>
        private async Task<PrinterCapabilitiesInfo> CheckPrinterAsync(PrinterId printerId)
        {
            PrinterAttributes printerAttributes = null;

            var printerUrl = printerId.LocalId;

            var cacheKey = PrinterCapabilityCacheKey + printerUrl;
            if(_barrel.Exists(cacheKey) && !_barrel.IsExpired(cacheKey))
            {
                printerAttributes = _barrel.Get<PrinterAttributes>(cacheKey);
            }

            if(printerAttributes == null)
            {
                // Registering the source before the await lets OnStopPrinterStateTracking cancel
                // the request while it is running.
                var stateTracking = new CancellationTokenSource();
                _ippPrintersStateTracking[printerId] = stateTracking;

                IppAttributeCollection attributeCollection;
                try
                {
                    attributeCollection =
                        await _ippService.GetPrinterAttributesAsync(new Uri(printerUrl), stateTracking.Token);
                }
                finally
                {
                    // Removing the entry in finally also clears it after a failure or
                    // cancellation, so a later state-tracking call is not blocked by a leftover
                    // cancelled entry.
                    _ippPrintersStateTracking.Remove(printerId);
                }

                printerAttributes = attributeCollection.ToPrinterAttributes();

                // Only non-null attributes are cached, so a failed conversion leads to a new
                // request next time.
                if(printerAttributes != null)
                {
                    _barrel.Add(cacheKey, printerAttributes, TimeSpan.FromDays(1));
                }
            }

            return printerAttributes.ToCapabilitiesInfo(printerId, _printService.Context);
        }

        private void OnPrinterChecked(PrinterId printerId, string printerName, PrinterCapabilitiesInfo printerCapabilitiesInfo)
        {
            // When the capabilities are missing, the printer is removed instead of being listed
            // without them.
            if(printerCapabilitiesInfo == null)
            {
                _logger.LogDebug("Couldn't get 'requested-attributes' from printer: "
                                 + printerId.LocalId);

                RemovePrinters(new List<PrinterId> { printerId });

                return;
            }

            _logger.LogDebug("onPrinterChecked: adding printer with caps: "
                             + printerId.LocalId);

            var printer = Printers.FirstOrDefault(x => x.Id.LocalId == printerId.LocalId);
            if(printer != null)
            {
                // The builder copies the listed PrinterInfo so the same printer is rebuilt with
                // the new capabilities.
                var builder = new PrinterInfo.Builder(printer);

                builder.SetCapabilities(printerCapabilitiesInfo);

                printer = builder.Build();

                _logger.LogDebug("onPrinterChecked: updated ipp printer with printer capability");
            }
            else
            {
                printer = printerId.ToPrinterInfo(printerName, printerCapabilitiesInfo);

                _logger.LogDebug("onPrinterChecked: no ipp printer could be found.");
            }

            // Add the printer or update the printer if already seen.
            AddPrinters(new List<PrinterInfo> { printer });

            _logger.LogDebug("onPrinterChecked: Printer Added.");
        }
    }
}
