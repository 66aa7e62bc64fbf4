/*
 * Builds a Microsoft.Extensions hosting container and registers the shared services as singletons.
 * The caller can then add or replace registrations and configure logging. Only the service
 * provider is returned, and the host is never started.
 */
using System;
using Evritro.Mobile.Forms.Core.Interfaces;
using Evritro.Mobile.ServiceProxy;
using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.SppMobile.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MonkeyCache;
using MonkeyCache.FileStore;
using Xamarin.Essentials.Implementation;
using Xamarin.Essentials.Interfaces;

namespace Evritro.Mobile.SppMobile
{
    public static class Startup
    {
        /// <summary>
        /// Builds the host with the core services and those that the platform adds, and returns its services.
        /// </summary>
        public static IServiceProvider Init(Action<HostBuilderContext, IServiceCollection> configureServices,
            Action<ILoggingBuilder> configureLogging)
        {
            var host = new HostBuilder()
                .ConfigureServices((ctx, services) =>
                {
                    // Each service is a singleton, so every consumer shares one preferences
                    // object, one settings object and one application instance. IBarrel is
                    // resolved through a factory that returns Barrel.Current.
                    services.AddSingleton<IPreferences, PreferencesImplementation>()
                        .AddSingleton<IBarrel>(_ => Barrel.Current)
                        .AddSingleton<IServerSettings, ServerSettings>()
                        .AddSingleton<IRegistrationService, RegistrationService>()
                        .AddSingleton<ITokenProvider, TokenProvider>()
                        .AddSingleton<IMessengerService, MessengerService>()
                        .AddSingleton<IIppService, IppService>()
                        .AddSingleton<IBrandStringLocalizer, BrandStringLocalizer>()
                        .AddSingleton<IEvritroApplication, EvritroApplication>();
                    // This runs after the core registrations. When one instance is resolved, the
                    // container returns the last registration for a type, so a platform
                    // registration for the same service type wins.
                    configureServices(ctx, services);
                })
                .ConfigureLogging(configureLogging)
                .Build();

            // The host is built but not started, so only its services are used and hosted services
            // do not run.
            return host.Services;
        }
    }
}
