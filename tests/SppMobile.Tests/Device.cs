/*
 * Gives each test its own device: the constructor points ANDROID_DEVICE_DIR at a fresh temp folder
 * and swaps Console.Out for a StringWriter, and Dispose restores the console and deletes the
 * folder. Set and SignIn seed preferences, and Until waits on results that arrive later.
 */
using System;
using System.IO;
using System.Threading;
using Xamarin.Essentials.Implementation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SppMobile.Tests
{
    /// <summary>Each test gets a new stand-in device; what the app writes to standard output (its toasts) is kept.</summary>
    public abstract class Device : IDisposable
    {
        protected const string CupsServer = "ipp://127.0.0.1:8631/";
        protected const string SecurePrinter = CupsServer + "printers/SecureRelease";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "spp-device-" + Guid.NewGuid().ToString("N"));
        private readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Output = new();

        /// <summary>
        /// The environment variable and the console are shared by the whole process, which is why
        /// the assembly runs its tests one at a time.
        /// </summary>
        protected Device()
        {
            Environment.SetEnvironmentVariable("ANDROID_DEVICE_DIR", _folder);
            Console.SetOut(Output);
        }

        protected static void Set(string key, string value) => new PreferencesImplementation().Set(key, value);

        /// <summary>What the cloud sign-in stores for a customer with mobile submission.</summary>
        protected static void SignIn()
        {
            Set("IppServerUrl", CupsServer);
            Set("CustomerId", "customer-1");
            Set("MobileSubmissionEnabled", "true");
        }

        protected static T Until<T>(Func<T> probe, int seconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            T value;
            // Polling stops at the first value that is neither null nor false, so it serves both
            // bool checks and lookups; the assert fails once the deadline, 20 seconds by default,
            // has passed.
            while ((value = probe()) == null || value.Equals(false))
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting.");
                Thread.Sleep(50);
            }

            return value;
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }
    }
}
