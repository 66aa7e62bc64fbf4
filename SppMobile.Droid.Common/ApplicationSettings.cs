/*
 * Android implementation of the application settings contract, built on a base settings class that
 * receives the injected preferences store. It reports the Android OS release and the Forms runtime
 * platform, declares that no system settings screen can be opened, and passes four interface
 * properties through to inherited members.
 */
using Android.OS;
using Newtonsoft.Json;
using Evritro.Mobile.Forms.Core.Interfaces;
using Evritro.Mobile.SppMobile.Services;
using Versions = Xamarin.Essentials.VersionTracking;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Evritro.Mobile.SppMobile.Droid.Common
{
    public class ApplicationSettings : BaseSettings, IApplicationSettings
    {
        /// <summary>
        /// Always false, so callers that check this first will never reach the empty OpenSettings
        /// below.
        /// </summary>
        public bool CanOpenSettings => false;

        public ApplicationSettings(IPreferences preferences) : base(preferences)
        {

        }

        public void OpenSettings()
        {
        }

        public string PlatformVersion => global::Android.OS.Build.VERSION.Release;

        public string Platform => Device.RuntimePlatform;

        /// <summary>
        /// Explicit interface implementations that read and write the inherited members of the same
        /// name.
        /// </summary>
        bool IApplicationSettings.AdminModeEnabled { get => AdminModeEnabled; set => AdminModeEnabled = value; }
        int IApplicationSettings.Timeout { get => Timeout; set => Timeout = value; }
        string IApplicationSettings.ThemeTag { get => ThemeTag; set => ThemeTag = value; }
        string IApplicationSettings.ThemeContent { get => ThemeContent; set => ThemeContent = value; }
    }
}
