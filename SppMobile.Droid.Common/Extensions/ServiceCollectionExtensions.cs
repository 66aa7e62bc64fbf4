using Microsoft.Extensions.DependencyInjection;
using Evritro.Mobile.Forms.Core.Interfaces;
using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.SppMobile.Droid.Common.Services;
using Evritro.Mobile.SppMobile.Interfaces;

namespace Evritro.Mobile.SppMobile.Droid.Common.Extensions
{
    /// <summary>
    /// Service Collection Extension methods
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Configures the common services in the Microsoft Host
        /// </summary>
        /// <param name="services">Service collection</param>
        /// <returns>Service collection</returns>
        public static IServiceCollection ConfigDroidCommon(this IServiceCollection services)
        {
            // Each singleton is one instance per root provider, so any state it holds is seen by
            // every consumer.
            services.AddSingleton<IApplicationSettings, ApplicationSettings>();
            services.AddSingleton<ILocalize, LocalizationService>();
            services.AddSingleton<IPrintTestPageController, PrintTestPageController>();
            // Transient, unlike the services above, so each resolution builds a new
            // ProxyInfoProvider instead of sharing one.
            services.AddTransient<IProxyInfoProvider, ProxyInfoProvider>();
            return services;
        }
    }
}
