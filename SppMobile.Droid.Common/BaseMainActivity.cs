/*
 * Android host activity that starts the shared Forms application. OnCreate initializes Forms and
 * Essentials and records itself as the current activity. It then hooks certificate validation and
 * builds the dependency container through the shared startup, using service and logging
 * configuration from the subclass. Next it pulls the services it needs, sets the cache ID and user
 * agent, and finally starts and loads the app. Later callbacks handle the barcode scanner,
 * permissions and certificate checks. OnDestroy stops the application and clears the static
 * Instance.
 */
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Plugin.CurrentActivity;
using Evritro.Mobile.Forms.Core.Interfaces;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.SppMobile.Droid.Common.Extensions;
using Evritro.Mobile.SppMobile;
using System.Net.Security;
using MonkeyCache.FileStore;
using Evritro.Mobile.SppMobile.Interfaces;
using Android.App;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms.Android;

namespace Evritro.Mobile.SentryPrint.Droid.Common
{
    public abstract class BaseMainActivity : FormsAppCompatActivity
    {
        private IServerSettings _serverSettings;
        private Forms.Core.Interfaces.IEvritroApplication _application;
        private ILogger _logger;
        private IMessengerService _messenger;

        public IServiceProvider Container { get; protected set; }
        public static BaseMainActivity Instance { get; protected set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A non-root activity finishes and returns before any startup, so no second container
            // or application is created for that task.
            if (!IsTaskRoot)
            {
                // Specifically for supporting deep links. If you want to use
                // deep links, ensure that your MainLaunch Intent-Filter looks
                // like the following:
                // <intent-filter>
                // <action android:name="android.intent.action.MAIN" />
                // <category android:name="android.intent.category.LAUNCHER" />
                // </intent-filter>

                Finish();
                return;
            }
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            //Essential Startup
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // The static Instance is null before OnCreate gets here, and OnDestroy sets it back to
            // null.
            Instance = this;
            Xamarin.Essentials.VersionTracking.Track();
            CrossCurrentActivity.Current.Activity = this;
            // This adds a handler to the process-wide callback, so each OnCreate that reaches this
            // line registers one more handler.
            ServicePointManager.ServerCertificateValidationCallback += OnValidateCertificate;

            //Startup the Application using the Platform's services
            Container = Evritro.Mobile.SppMobile.Startup.Init((ctx, services) =>
            {
                // Common Android services are registered before the subclass's native services, so
                // with Microsoft DI a later registration of the same service type is the one
                // resolved.
                services.ConfigDroidCommon();
                ConfigNativeServices(ctx, services);
            }, ConfigNativeLogging);

            //Grab some services out of the container for our use in the main activity
            _application = Container.GetRequiredService<Evritro.Mobile.Forms.Core.Interfaces.IEvritroApplication>();
            _serverSettings = Container.GetRequiredService<IServerSettings>();
            _logger = Container.GetRequiredService<ILogger<BaseMainActivity>>();
            _messenger = Container.GetRequiredService<IMessengerService>();
            MonkeyCache.FileStore.Barrel.ApplicationId = Container.GetRequiredService<IBranding>().BarrelApplicationId;


            string agent = Java.Lang.JavaSystem.GetProperty("http.agent");
            // For example, the label "App" with version name "2.1" gives "App/2.1", which is
            // appended to the system agent after a space.
            string customerAgent = ApplicationInfo.NonLocalizedLabel + "/" + PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            _serverSettings.SetDefaultUserAgent(agent + " " + customerAgent);

            // The application is started before it is handed to Forms. The cast in LoadApplication
            // throws if the registered IEvritroApplication is not a Xamarin.Forms.Application.
            _application.StartApplication();
            // Load the app
            LoadApplication((Xamarin.Forms.Application)_application);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // ZXing is initialized again on every resume, using the Android Application object.
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            MobileBarcodeScanner.Initialize(Application);
        }

        private bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {

            // With ValidateSsl off, every certificate is accepted whatever the errors. With it on,
            // only None passes. Each of the three single error values logs a warning and is
            // rejected. A combination of flags matches no case, so it is rejected without a log.
            var isValid = false;
            if (!_serverSettings.ValidateSsl)
            {
                isValid = true;
            }
            else
                switch (sslPolicyErrors)
                {
                    case SslPolicyErrors.None:
                        isValid = true;
                        break;
                    case SslPolicyErrors.RemoteCertificateChainErrors:
                        _logger.LogWarning("SSL Certificate failed validation due to Chain Errors");
                        break;
                    case SslPolicyErrors.RemoteCertificateNotAvailable:
                        _logger.LogWarning("SSL Certificate failed validation due to Remote Certificate Unavailable");
                        break;
                    case SslPolicyErrors.RemoteCertificateNameMismatch:
                        _logger.LogWarning("SSL Certificate failed validation due to Name Mismatch");
                        break;
                }

            return isValid;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials receives the results first so that its own pending permission requests
            // can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The null-conditional is needed because an activity that finished early in OnCreate
            // never assigned _application.
            _application?.StopApplication();
            Instance = null;
        }

        /// <summary>
        /// Used to configure or override both orientation settings and theme on Android.
        /// </summary>
        protected abstract void ConfigNativeServices(HostBuilderContext ctx, IServiceCollection services);
        /// <summary>
        /// Supplied to the shared startup as its logging configuration.
        /// </summary>
        protected abstract void ConfigNativeLogging(ILoggingBuilder builder);


    }
}
