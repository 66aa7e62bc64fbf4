/*
 * Serves as the app's portrait, single-instance launcher activity, leaving startup to
 * BaseMainActivity while overriding hooks that supply Android-specific service and logging
 * registrations through extension methods.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Evritro.Mobile.SentryPrint.Droid.Common;
using Evritro.Mobile.SppMobile.Droid.Extensions;

namespace Evritro.Mobile.SppMobile.Droid;

[Activity(
    Label = "Secure Release",
    Icon = "@mipmap/icon",
    RoundIcon = "@mipmap/icon_round",
    Theme = "@style/Theme.Splash",
    MainLauncher = true,
    LaunchMode = LaunchMode.SingleInstance,
    ScreenOrientation = ScreenOrientation.Portrait)]
public class MainActivity : BaseMainActivity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        // Android accepts window feature requests only before content is set, so this must run
        // ahead of base.OnCreate.
        Window.RequestFeature(Android.Views.WindowFeatures.ActionBar);
        base.OnCreate(savedInstanceState);
    }

    protected override void ConfigNativeServices(HostBuilderContext ctx, IServiceCollection services) => services.ConfigNativeServices();

    protected override void ConfigNativeLogging(ILoggingBuilder builder) => builder.ConfigNativeLogging();
}
