/*
 * Runs an Android print service that forwards queued print jobs to an IPP server and mirrors the
 * server's job state back onto the Android jobs. OnCreate initializes Xamarin.Forms and builds the
 * dependency container, and every service field is resolved from that container, so nothing else
 * works until it has run. A queued job is validated, its document is uploaded, and the returned
 * remote job id is stored in _jobs together with a cancellation source. A polling loop then
 * queries the remote state every five seconds until the job completes, fails or is cancelled.
 * _jobs is the shared state: removing an entry is what ends polling for that job, and both user
 * cancellation and OnDestroy cancel the tracked sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.PrintServices;
using Android.Print;
using Android.Runtime;
using Android.Widget;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using MonkeyCache.FileStore;

using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.Forms.Core.Interfaces;
using Evritro.Mobile.SppMobile.Interfaces;
using Evritro.Mobile.SppMobile.Droid.Common.Extensions;
using Evritro.Mobile.ServiceProxy.Extensions;
using Evritro.Printing.Ipp;

namespace Evritro.Mobile.SppMobile.Droid.Common.Services
{
    public abstract class BaseCupsService : PrintService, IPrintService
    {
        /// <summary>
        /// Wait between job-state queries: 5000 ms, so a job is checked every 5 s; the wait is
        /// given the job's token, so cancelling it ends the wait early.
        /// </summary>
        private const int JobCheckPollingInterval = 5000; // in milliseconds

        /// <summary>
        /// Maps each Android print job to its remote IPP job id and polling cancellation source; an
        /// entry exists only while the job is being polled, and UpdateJobStatusAsync keeps polling
        /// only while the entry remains.
        /// </summary>
        private readonly Dictionary<PrintJob, PrintJobTracking> _jobs;

        /// <summary>
        /// Built in Initialize; this and the service fields below stay null until OnCreate has run.
        /// </summary>
        private IServiceProvider _container;

        private ILogger _logger;
        private ITokenProvider _accessTokenProvider;
        private IServerSettings _serverSettings;
        private IRegistrationService _registrationService;
        private IMessengerService _messenger;
        private ILocalize _localizeService;
        private IIppService _ippService;

        protected BaseCupsService()
        {
            _jobs = new Dictionary<PrintJob, PrintJobTracking>();
        }

        protected abstract void ConfigLogging(ILoggingBuilder builder);

        /// <summary>
        /// Registers this running instance as IPrintService so resolved services share it, and
        /// registers the discovery session as transient so each discovery request gets a fresh
        /// session.
        /// </summary>
        protected virtual void ConfigServices(HostBuilderContext ctx, IServiceCollection services)
        {
            services.ConfigDroidCommon();

            // ensure access to this instance of the print service
            services.AddSingleton<IPrintService>(_ => this);

            services.AddTransient<CupsPrinterDiscoverySession>();
        }

        public override void OnCreate()
        {
            // Forms.Init runs only when Forms is not already initialized, so it is never
            // initialized twice in one process.
            if (!Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Forms.Init(this, Bundle.Empty);
            }

            Initialize();
        }

        public override void OnDestroy()
        {
            // Cancels every tracked polling loop; the dictionary entries themselves are left in
            // place.
            foreach (var job in _jobs.Values)
            {
                job.CancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Looks the key up through the localization service; any failure to build or show the
        /// toast is logged rather than thrown.
        /// </summary>
        public void ShowToastMessageByKey(string resourceKey, [GeneratedEnum] ToastLength duration = ToastLength.Long)
        {
            try
            {
                Toast.MakeText(this, GetLocalString(resourceKey), duration).Show();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to display toast message");
            }
        }

        public bool IsRegistered => _registrationService.IsRegistered;

        public bool MobileSubmissionEnabled => _serverSettings.MobileSubmissionEnabled;

        public string CustomerId => _serverSettings.CustomerId;

        public Context Context => this;

        protected override PrinterDiscoverySession OnCreatePrinterDiscoverySession()
        {
            _logger.LogDebug("OnCreatePrinterDiscoverySession");
            return _container.GetRequiredService<CupsPrinterDiscoverySession>();
        }

        /// <summary>
        /// Invalid jobs are failed before Start is called. On success the job is tracked and
        /// polling is started without being awaited, so this method returns once the upload
        /// finishes. IPP errors are turned into localized failures; any other error fails the job
        /// with its raw message.
        /// </summary>
        protected override async void OnPrintJobQueued(PrintJob printJob)
        {
            _logger.LogDebug("OnPrintJobQueued:" + printJob.Info.PrinterId?.LocalId);

            var jobInfo = printJob.Info;
            var printerId = jobInfo.PrinterId;
            var jobName = printJob.Document.Info.Name;
            var fd = printJob.Document.Data;

            if (printerId == null)
            {
                _logger.LogDebug("Tried to queue a job, but the printer ID is null");
                printJob.Fail("Invalid printer Id.");
                return;
            }

            if (fd == null)
            {
                _logger.LogDebug("Tried to queue a job, but the document data (file descriptor) is null");
                printJob.Fail("Invalid document data.");
                return;
            }

            try
            {
                // The job is marked started before the upload, so Android shows it in progress
                // while the document is sent.
                printJob.Start();

                var jobId = await PrintDocumentAsync(jobInfo, jobName, fd);

                var tracking = new PrintJobTracking { JobId = jobId, CancellationTokenSource = new CancellationTokenSource() };

                // Indexer assignment replaces any existing entry for the same job instead of
                // throwing.
                _jobs[printJob] = tracking;

                // The first status query runs at once; later ones follow every
                // JobCheckPollingInterval.
                StartPolling(printJob, tracking.Token);
            }
            catch (IppResponseException e)
            {
                _logger.LogError(e, "Failed to submit print job.");

                HandleJobException(printJob, e);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to submit print job.");

                printJob.Fail(e.Message);
            }
            finally
            {
                try
                {
                    // Runs on every path after validation; a close failure is only logged, so it
                    // cannot replace the job's reported outcome.
                    fd.Close();
                }
                catch (IOException e)
                {
                    _logger.LogError(e, "Job document data (file descriptor) couldn't close.");
                }
            }
        }

        /// <summary>
        /// Jobs without an id or no longer tracked are ignored. The remote job is cancelled first
        /// and only then are polling stopped, the entry removed and the Android job cancelled. If
        /// the remote call throws, the entry and its polling stay in place and the error is only
        /// logged.
        /// </summary>
        protected override async void OnRequestCancelPrintJob(PrintJob printJob)
        {
            var id = printJob.Id;

            if (id == null)
            {
                _logger.LogDebug("Tried to cancel a job, but the print job ID is null");
                return;
            }

            try
            {
                if (!_jobs.ContainsKey(printJob))
                {
                    _logger.LogDebug("Tried to cancel a job, but the print job is no longer available");
                    return;
                }

                var tracking = _jobs[printJob];

                await _ippService.CancelJobAsync(printJob.Info.PrinterUri(), tracking.JobId);

                // The source may already have been cancelled by OnDestroy.
                if (!tracking.CancellationTokenSource.IsCancellationRequested)
                {
                    tracking.CancellationTokenSource.Cancel();
                }

                _jobs.Remove(printJob);

                printJob.Cancel();
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to cancel job {id}");
            }
        }

        /// <summary>
        /// Order matters: the container must exist before anything is resolved, and the locale is
        /// set from the current culture before any localized string is requested.
        /// Barrel.ApplicationId takes the branding's value so MonkeyCache stores data under that
        /// application id.
        /// </summary>
        private void Initialize()
        {
            _container = Startup.Init(ConfigServices, ConfigLogging);

            _accessTokenProvider = _container.GetRequiredService<ITokenProvider>();
            _registrationService = _container.GetRequiredService<IRegistrationService>();
            _serverSettings = _container.GetRequiredService<IServerSettings>();
            _messenger = _container.GetRequiredService<IMessengerService>();
            _localizeService = _container.GetRequiredService<ILocalize>();
            _ippService = _container.GetRequiredService<IIppService>();

            _logger = _container.GetRequiredService<ILogger<BaseCupsService>>();

            _localizeService.SetLocale(_localizeService.GetCurrentCultureInfo());

            Barrel.ApplicationId = _container.GetRequiredService<IBranding>().BarrelApplicationId;

            _logger.LogDebug("Finished Cups service initialization.");
        }

        private string GetLocalString(string key)
        {
            return _localizeService.GetString(key);
        }

        /// <summary>
        /// An unauthorized response fails the job with the localized 401 text and shows it as a
        /// toast. Any other error fills the localized job-error template with the Android job id as
        /// argument 0 and the exception message as argument 1.
        /// </summary>
        private void HandleJobException(PrintJob printJob, IppResponseException e)
        {
            if (e.IsUnAuthorizedException())
            {
                printJob.Fail(GetLocalString("CUPS_err_401"));
                ShowToastMessageByKey("CUPS_err_401");
                return;
            }

            var exceptionMessage = string.Format(GetLocalString("CUPS_err_job_exception"), printJob.Id, e.Message);

            printJob.Fail(exceptionMessage);
            Toast.MakeText(this, exceptionMessage, ToastLength.Long).Show();
        }

        /// <summary>
        /// The whole document is buffered in memory and rewound to position 0, so the IPP upload
        /// reads it from the start. Disposing the wrapping stream also closes the descriptor
        /// through AutoCloseInputStream. The server-assigned job id is returned.
        /// </summary>
        private async Task<int> PrintDocumentAsync(PrintJobInfo printJobInfo, string jobName, ParcelFileDescriptor fd)
        {
            _logger.LogDebug("PrintDocumentAsync:" + jobName);

            await using var memStream = new MemoryStream();
            await using var documentStream = new InputStreamInvoker(new ParcelFileDescriptor.AutoCloseInputStream(fd));

            await documentStream.CopyToAsync(memStream);
            memStream.Position = 0;

            var jobResponse = await _ippService.PrintJobAsync(printJobInfo.PrinterUri(), printJobInfo.GetPrintJobAttributes(jobName), memStream);

            return jobResponse.JobId;
        }

        private async Task StartPolling(PrintJob printJob, CancellationToken token)
        {
            // The loop stops when the token is cancelled or UpdateJobStatusAsync reports that the
            // job is no longer tracked.
            while (!token.IsCancellationRequested && await UpdateJobStatusAsync(printJob, _jobs[printJob].JobId, token))
            {
                await Task.Delay(JobCheckPollingInterval, token);
            }
        }

        /// <summary>
        /// Returns true to keep polling. Canceled cancels the Android job; Aborted and Completed
        /// both complete it; any other state leaves it tracked. On errors the entry is removed:
        /// Gone means the server deleted the job and counts as complete, an unauthorized response
        /// fails the job with the localized 401 text, and anything else fails it with the exception
        /// message.
        /// </summary>
        private async Task<bool> UpdateJobStatusAsync(PrintJob printJob, int jobId, CancellationToken token)
        {
            try
            {
                var jobState = await _ippService.GetJobStateAsync(printJob.Info.PrinterUri(), jobId, token);
                _logger.LogDebug($"Updated job status with job state {jobState}.");

                switch (jobState)
                {
                    case IppJobState.Canceled:
                        _jobs.Remove(printJob);
                        printJob.Cancel();
                        break;
                    case IppJobState.Aborted:
                    case IppJobState.Completed:
                        _jobs.Remove(printJob);
                        printJob.Complete();
                        break;
                    default:
                        break;
                }
            }
            catch (IppResponseException e)
            {
                _logger.LogError(e, $"Failed to get job state for job {jobId}");

                _jobs.Remove(printJob);

                if (e.StatusCode == IppStatusCode.ClientErrorGone)
                {
                    // the job was deleted
                    printJob.Complete();
                }
                else if (e.IsUnAuthorizedException())
                {
                    printJob.Fail(GetLocalString("CUPS_err_401"));
                    ShowToastMessageByKey("CUPS_err_401");
                }
                else
                {
                    printJob.Fail(e.Message);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to get job state for job {jobId}");

                _jobs.Remove(printJob);
                printJob.Fail(e.Message);
            }

            // True only while the entry remains, which happens only for states not matched above.
            return _jobs.ContainsKey(printJob);
        }

        /// <summary>
        /// Exposes the protected PrintService.GeneratePrinterId to code that holds this service
        /// through IPrintService.
        /// </summary>
        PrinterId IPrintService.GeneratePrinterId(string localId)
        {
            return base.GeneratePrinterId(localId);
        }

        /// <summary>
        /// A struct, so the dictionary stores a copy, but every copy refers to the same
        /// CancellationTokenSource, so cancelling through any copy stops the same polling loop.
        /// </summary>
        private struct PrintJobTracking
        {
            public int JobId;
            public CancellationTokenSource CancellationTokenSource;

            public CancellationToken Token => CancellationTokenSource.Token;
        }
    }
}
