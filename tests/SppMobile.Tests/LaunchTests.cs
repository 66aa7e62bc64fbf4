/*
 * Drives the launcher activity through the lifecycle Android gives it (attach, create, resume,
 * destroy) and checks what startup wires up: the cache application id, the user agent, the Forms
 * application and its resources, the static activity instance, renderer backgrounds and the
 * settings dialog. The tests share process-wide static state, such as Barrel.ApplicationId,
 * Application.Current, BaseMainActivity.Instance, the certificate validation callback and
 * environment variables. Several tests therefore reset that state before launching, or restore it
 * afterwards.
 */
using System;
using System.Net;
using System.Net.Security;
using Android.App;
using Android.Widget;
using Evritro.Mobile.Forms.Core.Interfaces;
using Evritro.Mobile.ServiceProxy.Interfaces;
using Evritro.Mobile.SentryPrint.Droid.Common;
using Evritro.Mobile.SppMobile.Droid;
using Evritro.Mobile.SppMobile.Droid.Common.Services;
using Evritro.Mobile.SppMobile.Interfaces;
using Evritro.Mobile.SppMobile.Localization;
using Microsoft.Extensions.DependencyInjection;
using MonkeyCache.FileStore;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace SppMobile.Tests
{
    /// <summary>The launcher activity as Android runs it.</summary>
    public class LaunchTests : Device
    {
        /// <summary>
        /// Attach must come before PerformCreate so the activity has an application and knows
        /// whether it is the task root; passing false lets a test reach the branch where the
        /// activity finishes at once.
        /// </summary>
        private static MainActivity Launch(bool isTaskRoot = true)
        {
            var activity = new MainActivity();
            activity.Attach(new Android.App.Application(), isTaskRoot);
            activity.PerformCreate(null);
            activity.PerformResume();
            return activity;
        }

        [Fact]
        public void LaunchStartsTheApplicationAndDestroyStopsIt()
        {
            // Cleared first so the assertion below shows that this launch set the id, not an
            // earlier test.
            Barrel.ApplicationId = null;
            var activity = Launch();

            Assert.Equal("com.evritro.secureprint.mobile", Barrel.ApplicationId);
            // The expected user agent is the platform's http.agent property with the app suffix
            // appended after a space.
            Assert.Equal(Java.Lang.JavaSystem.GetProperty("http.agent") + " Secure Release/1.0",
                activity.Container.GetRequiredService<IServerSettings>().UserAgent);
            var application = Xamarin.Forms.Application.Current;
            // Same instance: the container's registration and Xamarin.Forms' current application
            // must be one object.
            Assert.Same(activity.Container.GetRequiredService<IEvritroApplication>(), application);
            Assert.True(application.Resources.TryGetValue("EvritroMarigold", out var marigold));
            Assert.Equal("#FFFFC300", marigold.ToString());
            Assert.Same(activity, BaseMainActivity.Instance);
            Assert.Contains(Android.Views.WindowFeatures.ActionBar, activity.Window.Features);
            Assert.Equal(1080, activity.Container.GetRequiredService<IDisplayInfo>().GetWidth());
            // Renderers are built with the activity as context, so the backgrounds checked here
            // are the ones the launched app applies.
            Assert.Equal("ColorDrawable #00000000", Platform.CreateRendererWithContext(new Entry(), activity).View.Background.ToString());
            Assert.Equal("GradientDrawable stroke 0px #00000000", Platform.CreateRendererWithContext(new Picker(), activity).View.Background.ToString());

            // Destroy is expected to undo startup: the colour resource is removed and the static
            // instance is cleared.
            activity.PerformDestroy();

            Assert.False(application.Resources.TryGetValue("EvritroMarigold", out _));
            Assert.Null(BaseMainActivity.Instance);
        }

        [Fact]
        public void CertificateFailuresPassOnlyWhenValidateSslIsOff()
        {
            Launch();
            // Calls the global callback directly with null sender, certificate and chain, so only
            // the errors argument decides the result.
            bool Accepts(SslPolicyErrors errors) => ServicePointManager.ServerCertificateValidationCallback(null, null, null, errors);

            Assert.True(Accepts(SslPolicyErrors.None));
            Assert.False(Accepts(SslPolicyErrors.RemoteCertificateNameMismatch));
            // With ValidateSsl turned off, even a chain error is accepted.
            Set("ValidateSsl", "false");
            Assert.True(Accepts(SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void ActivityThatIsNotTaskRootFinishesWithoutStarting()
        {
            // Cleared first so the null check below proves the non-root launch created no
            // application.
            Xamarin.Forms.Application.Current = null;

            var activity = Launch(isTaskRoot: false);

            Assert.True(activity.IsFinishing);
            Assert.Null(activity.Container);
            Assert.Null(Xamarin.Forms.Application.Current);
        }

        [Fact]
        public void SettingsDialogTogglesAdminModeAndItStays()
        {
            var activity = Launch();
            activity.Container.GetRequiredService<ISettingsDialog>().Show();
            var dialog = AlertDialog.Showing;
            // The dialog's custom view is the admin-mode switch itself.
            var adminModeSwitch = (Switch)dialog.View;

            Assert.Equal(("Settings", "Enable admin mode", "Done"), (dialog.Title, adminModeSwitch.Text, dialog.PositiveButton));
            Assert.Equal("Admin mode\nAdmin mode shows the settings that only an administrator should change.", dialog.Message);
            Assert.False(adminModeSwitch.Checked);
            adminModeSwitch.PerformClick();
            // Destroying before relaunching means the next activity can only see the toggle if it
            // was persisted.
            activity.PerformDestroy();

            var next = Launch();
            Assert.True(next.Container.GetRequiredService<IApplicationSettings>().AdminModeEnabled);
            next.Container.GetRequiredService<ISettingsDialog>().Show();
            Assert.True(((Switch)AlertDialog.Showing.View).Checked);
        }

        /// <summary>
        /// The expected cases drop an encoding suffix, map "in" to "id" and "gsw" to "de", send
        /// "zh" with an unknown region to zh-CN, and fall back to "en" for an unknown language.
        /// </summary>
        [Theory]
        [InlineData("ms_MY.UTF-8", "ms")]
        [InlineData("in_ID", "id-ID")]
        [InlineData("gsw_CH", "de-CH")]
        [InlineData("de_CH.UTF-8", "de-CH")]
        [InlineData("zh_XX", "zh-CN")]
        [InlineData("xx_YY", "en")]
        public void LocalizationServiceMapsAndroidLocales(string locale, string culture)
        {
            // The previous value is restored in finally, so later tests see it even when the
            // assertion fails.
            var saved = Environment.GetEnvironmentVariable("ANDROID_LOCALE");
            try
            {
                Environment.SetEnvironmentVariable("ANDROID_LOCALE", locale);
                Assert.Equal(culture, new LocalizationService(new BrandStringLocalizer()).GetCurrentCultureInfo().Name);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANDROID_LOCALE", saved);
            }
        }
    }
}
