/*
 * Publishes the app to Android as a print service. The attributes declare the service with the
 * print-service binding permission, the print-service intent filter and the @xml/printservice
 * metadata. BaseCupsService runs the hosting, and this class only adds the Android registrations
 * and logging hook.
 */
namespace Evritro.Mobile.SppMobile.Droid.Services
{
    using Android.App;

    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.DependencyInjection;

    using Evritro.Mobile.SppMobile.Droid.Common.Services;
    using Evritro.Mobile.SppMobile.Droid.Extensions;

    [Service(Name = "com.evritro.sppmobile.services.CupsService",
        Icon = "@drawable/icon",
        Label = "Secure Print",
        Permission = "android.permission.BIND_PRINT_SERVICE",
        Exported = true)]
    [IntentFilter(new[] { "android.printservice.PrintService" })]
    [MetaData("android.printservice", Resource = "@xml/printservice")]
    public class CupsService : BaseCupsService
    {
        protected override void ConfigServices(HostBuilderContext ctx, IServiceCollection services)
        {
            // The Android registrations are added before the base class adds its own.
            services.ConfigNativeServices();
            base.ConfigServices(ctx, services);
        }

        protected override void ConfigLogging(ILoggingBuilder builder)
        {
            // base.ConfigLogging is not called, so only the native hook runs.
            builder.ConfigNativeLogging();
        }
    }
}
