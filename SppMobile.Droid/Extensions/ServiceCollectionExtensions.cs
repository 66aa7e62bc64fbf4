/*
 * Registers the Android implementations behind shared interfaces and supplies a logging hook; the
 * print service calls both while it builds its host.
 */
namespace Evritro.Mobile.SppMobile.Droid.Extensions
{
    using System.Collections.Generic;

    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.DependencyInjection;

    using Evritro.Mobile.SppMobile;
    using Evritro.Mobile.ServiceProxy.Cloud;
    using Evritro.Mobile.ServiceProxy.Interfaces;
    using Evritro.Mobile.SppMobile.Interfaces;
    using Evritro.Mobile.Forms.Core.Interfaces;

    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Every registration is a singleton, so one instance serves the whole provider. The cloud
        /// environment list comes from a factory that returns the static CloudEnvironments.Beacon
        /// collection instead of building a new one.
        /// </summary>
        public static void ConfigNativeServices(this IServiceCollection services) =>
            services
                    .AddSingleton<IResourceModule, EvritroDroidResources>()
                    .AddSingleton<IBranding, EvritroBranding>()
                    .AddSingleton<ISettingsDialog, AndroidSettingsDialog>()
                    .AddSingleton<IDisplayInfo, AndroidDisplayInfo>()
                    .AddSingleton<IReadOnlyCollection<ICloudEnvironment>>(serviceProvider =>
                        CloudEnvironments.Beacon);

        /// <summary>
        /// Adds no providers and changes nothing on the builder.
        /// </summary>
        public static void ConfigNativeLogging(this ILoggingBuilder builder)
        {
        }
    }
}
