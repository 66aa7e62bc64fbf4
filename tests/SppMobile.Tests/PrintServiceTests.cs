/*
 * Runs the Android print service against a live CUPS server and checks discovery, capability
 * loading, job submission, cancellation and the messages shown on failure. Each test binds the
 * service by creating it and then a discovery session, and most sign in first. Discovery, state
 * tracking and queueing go through the same dispatch calls Android uses, and results are awaited
 * with Until because the service answers asynchronously. The nested Cups class reads jobs straight
 * from the server over IPP and runs the CUPS queue commands, so assertions check what reached the
 * server and not only the service's own view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Android.OS;
using Android.Print;
using Android.PrintServices;
using Evritro.Mobile.ServiceProxy.Models;
using Evritro.Mobile.SppMobile.Droid.Services;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute.Value;
using MonkeyCache.FileStore;
using Xunit;

namespace SppMobile.Tests
{
    /// <summary>The print service as Android runs it, against the CUPS server of stubs/cups/start.sh.</summary>
    public class PrintServiceTests : Device
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so every test gets a fresh
        /// service.
        /// </summary>
        private readonly CupsService _service = new();

        /// <summary>
        /// The service must be created before a discovery session is requested from it.
        /// </summary>
        private PrinterDiscoverySession Bind()
        {
            _service.PerformCreate();
            return _service.DispatchCreatePrinterDiscoverySession();
        }

        /// <summary>
        /// Starts discovery with no known printers; SingleOrDefault yields null while the list is
        /// empty and throws if more than one printer appears.
        /// </summary>
        private PrinterInfo Discover(PrinterDiscoverySession session)
        {
            session.OnStartPrinterDiscovery(new List<PrinterId>());
            return Until(() => session.Printers.SingleOrDefault());
        }

        /// <summary>
        /// Capabilities are filled in only after tracking starts, so the lookup yields null until
        /// they have loaded.
        /// </summary>
        private PrinterCapabilitiesInfo TrackState(PrinterDiscoverySession session, PrinterInfo printer)
        {
            session.OnStartPrinterStateTracking(printer.Id);
            return Until(() => session.Printers.Single().Capabilities);
        }

        /// <summary>
        /// Writes a minimal PDF to a uniquely named temp file that keeps the document's extension,
        /// so "notes.txt" gives a .txt path. Every job asks for 2 copies, monochrome, long-edge
        /// duplex and zero margins, and a null URL gives a job with no printer id. The returned
        /// info is the object the service updates, so tests read its State and StateReason.
        /// </summary>
        private PrintJobInfo Queue(string printerUrl, PrintAttributes.MediaSize media, string document = "doc.pdf")
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(document));
            File.WriteAllText(path, "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj 2 0 obj<</Type/Pages/Kids[]/Count 0>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
            var info = new PrintJobInfo
            {
                PrinterId = printerUrl == null ? null : new PrinterId(printerUrl),
                Copies = 2,
                Attributes = new PrintAttributes(media, new PrintAttributes.Margins(0, 0, 0, 0), PrintColorMode.Monochrome, DuplexMode.LongEdge),
            };
            _service.DispatchPrintJobQueued(new PrintJob(info, new PrintDocument(new PrintDocumentInfo(document), new ParcelFileDescriptor(path))));
            return info;
        }

        private static bool Is(PrintJobInfo info, int state) => info.State == state;

        /// <summary>
        /// Jobs are ordered by id, so the last one is the newest; 0 when the server holds none.
        /// Tests take this as a baseline so that waits count only jobs created after it.
        /// </summary>
        private static int LastJobId() => Cups.Jobs().LastOrDefault()?["job-id"].GetSingleValue<Integer>().Value ?? 0;

        [Fact]
        public void DiscoveryAddsTheQueueAndValidationKeepsIt()
        {
            SignIn();
            var printer = Discover(Bind());

            // The printer's local id is the printer URI itself.
            Assert.Equal((SecurePrinter, "Secure Release"), (printer.Id.LocalId, printer.Name));
            // A second session given the known id to validate must list the same printer again.
            var next = _service.DispatchCreatePrinterDiscoverySession();
            next.OnValidatePrinters(new List<PrinterId> { printer.Id });
            Assert.Equal(printer.Id, Until(() => next.Printers.SingleOrDefault()).Id);
        }

        [Fact]
        public void StateTrackingGivesCapabilitiesFromCups()
        {
            SignIn();
            var session = Bind();
            var caps = TrackState(session, Discover(session));

            Assert.Equal("iso_a4_210x297mm", caps.DefaultMediaSize.Id);
            // The capability expectations come from the CUPS queue's own attributes, with A4 as
            // the default media size.
            Assert.Equal(new[] { "iso_a4_210x297mm", "na_letter_8.5x11in" }, caps.MediaSizes.Select(m => m.Id));
            Assert.Equal(600, caps.DefaultResolution.HorizontalDpi);
            Assert.Equal(new[] { 600, 300, 600 }, caps.Resolutions.Select(r => r.HorizontalDpi));
            Assert.Equal(((int)(PrintColorMode.Monochrome | PrintColorMode.Color), (int)PrintColorMode.Color), (caps.ColorModes, caps.DefaultColorMode));
            Assert.Equal((DuplexMode.None | DuplexMode.LongEdge | DuplexMode.ShortEdge, DuplexMode.None), (caps.DuplexModes, caps.DefaultDuplexMode));
            Assert.Equal((166, 166, 166, 166), (caps.MinMargins.LeftMils, caps.MinMargins.TopMils, caps.MinMargins.RightMils, caps.MinMargins.BottomMils));
            // Loading capabilities caches the printer attributes under a key built from the
            // printer URI.
            Assert.True(Barrel.Current.Exists("printer-attributes-" + SecurePrinter));
        }

        [Fact]
        public void QueuedJobReachesCupsAndIsPolledToCompletion()
        {
            SignIn();
            var session = Bind();
            var caps = TrackState(session, Discover(session));

            // Letter is chosen rather than the A4 default, so the media-col check below shows that
            // the selected size reached the server.
            var info = Queue(SecurePrinter, caps.MediaSizes.Single(m => m.Id == "na_letter_8.5x11in"));

            Until(() => Is(info, PrintJobInfo.StateCompleted));
            var job = Cups.Jobs().Last();
            // 9 is the IPP job state for completed.
            Assert.Equal(9, job["job-state"].GetSingleValue<Integer>().Value);
            Assert.Equal(2, job["copies"].GetSingleValue<Integer>().Value);
            Assert.Equal("monochrome", job["print-color-mode"].GetSingleValue<Keyword>().Value);
            Assert.Equal("two-sided-long-edge", job["sides"].GetSingleValue<Keyword>().Value);
            Assert.Equal("application/pdf", job["document-format"].GetSingleValue<StringValue>().Value);
            var media = job["media-col"].GetSingleValue<CollectionValue>().Members.Single(m => m.Name == "media-size-name");
            Assert.Equal("na_letter_8.5x11in", ((Keyword)media.Values[0]).Value);
        }

        [Fact]
        public void CancelRequestCancelsTheJobOnTheServer()
        {
            SignIn();
            Bind();
            var before = LastJobId();
            // Stopping the queue keeps the job on the server unprinted, so the cancel arrives
            // while the job is still active; finally re-enables the queue so later tests can print
            // even if this one fails.
            Cups.Run("cupsdisable");
            try
            {
                var info = Queue(SecurePrinter, PrintAttributes.MediaSize.IsoA4);
                // Waits for both the new job on the server and the service reporting it started.
                Until(() => LastJobId() > before && Is(info, PrintJobInfo.StateStarted));
                Thread.Sleep(2000); // the service tracks the job once the server has answered the print request

                _service.DispatchRequestCancelPrintJob(new PrintJob(info, null));

                Until(() => Is(info, PrintJobInfo.StateCanceled));
                // 7 is the IPP job state for canceled.
                Assert.Equal(7, Cups.Jobs().Last()["job-state"].GetSingleValue<Integer>().Value);

                // The server ends the next job before the cancel arrives: it refuses the cancel, and the polling ends the job.
                before = LastJobId();
                var printed = Queue(SecurePrinter, PrintAttributes.MediaSize.IsoA4);
                Until(() => LastJobId() > before && Is(printed, PrintJobInfo.StateStarted));
                Thread.Sleep(2000); // past the first status poll, which finds the job held
                Cups.Run("cupsenable");
                // The job must be completed on the server before the cancel is sent, so the
                // service is expected to end it as completed, not canceled.
                Until(() => Cups.Jobs().Last()["job-state"].GetSingleValue<Integer>().Value == 9);

                _service.DispatchRequestCancelPrintJob(new PrintJob(printed, null));

                Until(() => Is(printed, PrintJobInfo.StateCompleted));
            }
            finally
            {
                Cups.Run("cupsenable");
            }
        }

        [Fact]
        public void TrackingStoppedDuringTheRequestLoadsCapabilitiesWhenStartedAgain()
        {
            SignIn();
            var session = Bind();
            var printer = Discover(session);
            // Stopping straight after starting leaves the capabilities request running when
            // tracking stops; starting again must still load them.
            session.OnStartPrinterStateTracking(printer.Id);
            session.OnStopPrinterStateTracking(printer.Id);
            Thread.Sleep(1000); // the stopped request ends

            Assert.Equal("iso_a4_210x297mm", TrackState(session, printer).DefaultMediaSize.Id);
        }

        [Fact]
        public void UnregisteredUserIsToldToSignIn()
        {
            // Without SignIn, the service shows a toast, which is read from the captured output,
            // and lists no printers.
            var session = Bind();
            session.OnStartPrinterDiscovery(new List<PrinterId>());

            Assert.Contains("Toast: Please open Secure Release and sign in before printing.", Output.ToString());
            Assert.Empty(session.Printers);
        }

        [Fact]
        public void UserWithoutMobileSubmissionIsToldItIsOff()
        {
            // Only CustomerId is set, without SignIn, which leads to the message that mobile
            // printing is off.
            Set("CustomerId", "customer-1");
            Bind().OnStartPrinterDiscovery(new List<PrinterId>());

            Assert.Contains("Toast: Mobile printing is not enabled for your account.", Output.ToString());
        }

        [Fact]
        public void UnauthorizedJobFailsWithTheSignInMessage()
        {
            SignIn();
            Bind();
            // Targets a queue named Unauthorized on the same server, expecting the sign-in message
            // both as the job's reason and as a toast.
            var info = Queue(CupsServer + "printers/Unauthorized", PrintAttributes.MediaSize.IsoA4);

            Until(() => Is(info, PrintJobInfo.StateFailed));
            const string message = "You are not authorized to print. Please sign in to Secure Release again.";
            Assert.Equal(message, info.StateReason);
            Assert.Contains("Toast: " + message, Output.ToString());
        }

        [Fact]
        public void RejectedJobFailsWithTheServersMessage()
        {
            SignIn();
            Bind();
            // A .txt document is expected to be rejected; the reason carries the job id prefix and
            // the server's text, which names text/plain.
            var info = Queue(SecurePrinter, PrintAttributes.MediaSize.IsoA4, "notes.txt");

            Until(() => Is(info, PrintJobInfo.StateFailed));
            Assert.StartsWith($"Print job {info.Id} failed: ", info.StateReason);
            Assert.Contains("text/plain", info.StateReason);
            Assert.Contains("Toast: " + info.StateReason, Output.ToString());
        }

        [Fact]
        public void JobWithoutPrinterOrServerFails()
        {
            SignIn();
            Bind();
            // Starting and then stopping a listener on port 0 gives a loopback port that now has
            // nothing listening, so connecting to it is refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();

            var noPrinter = Queue(null, PrintAttributes.MediaSize.IsoA4);
            // Same printer URL with only the port replaced by the closed one.
            var noServer = Queue(new UriBuilder(SecurePrinter) { Port = ((IPEndPoint)closed.LocalEndpoint).Port }.ToString(), PrintAttributes.MediaSize.IsoA4);

            // A job with no printer fails at once, so it is checked without Until.
            Assert.Equal("Invalid printer Id.", noPrinter.StateReason);
            Until(() => Is(noServer, PrintJobInfo.StateFailed));
            Assert.Contains("refused", noServer.StateReason);
        }

        [Fact]
        public void PrinterMissingOnTheServerIsReported()
        {
            SignIn();
            var session = Bind();
            var missing = CupsServer + "printers/Missing";
            // Caches printer info pointing at a queue the server does not have, so tracking that
            // id must report that the printer is missing.
            Barrel.Current.Add("android-printer-info", new AndroidPrinterInfo { PrinterUrl = missing, PrinterName = "Gone" }, TimeSpan.FromDays(1));

            session.OnStartPrinterStateTracking(new PrinterId(missing));

            Until(() => Output.ToString().Contains("Toast: The secure printer could not be found."));
        }

        /// <summary>What the CUPS server itself holds, asked over IPP.</summary>
        private static class Cups
        {
            public static List<IppAttributeCollection> Jobs()
            {
                // Asks the secure printer for all its jobs, requesting media-col alongside all
                // attributes.
                var request = IppEncoding.EncodeRequest((IppOperation)0x000A /* Get-Jobs */, 1, new[]
                {
                    new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Charset, "attributes-charset", "utf-8"),
                    new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.NaturalLanguage, "attributes-natural-language", "en"),
                    new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Uri, "printer-uri", SecurePrinter),
                    new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Keyword, "which-jobs", "all"),
                    new IppAttribute(IppAttributeTag.Operation, "requested-attributes", new Keyword("all"), new Keyword("media-col")),
                });
                using var client = new HttpClient();
                var content = new ByteArrayContent(request) { Headers = { { "Content-Type", "application/ipp" } } };
                // IPP travels as an HTTP POST of application/ipp, so the ipp: scheme is swapped
                // for http:; .Result blocks until the reply arrives. Only job groups are kept,
                // ordered by job-id.
                var response = client.PostAsync(SecurePrinter.Replace("ipp:", "http:"), content).Result.Content.ReadAsByteArrayAsync().Result;
                return IppEncoding.DecodeResponse(response).Groups.Where(g => g.Tag == IppAttributeTag.Job).Select(g => g.Attributes)
                    .OrderBy(job => job["job-id"].GetSingleValue<Integer>().Value).ToList();
            }

            /// <summary>
            /// Runs the named CUPS command against the server's host for the SecureRelease queue
            /// and waits until it exits.
            /// </summary>
            public static void Run(string command) =>
                Process.Start(command, new[] { "-h", new Uri(CupsServer).Authority, "SecureRelease" })!.WaitForExit();
        }
    }
}
