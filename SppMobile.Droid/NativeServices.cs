/*
 * Supplies Android versions of three shared interfaces: screen size from the system display
 * metrics, fixed branding strings, and a settings dialog that switches admin mode. The dialog
 * fetches its localized labels once, in its constructor. Each Show then builds a new switch and
 * alert dialog on the current activity. The switch writes to the application settings the moment
 * it flips, so the Done button only closes the dialog.
 */
namespace Evritro.Mobile.SppMobile.Droid
{
    using Android.Content;
    using Microsoft.Extensions.Logging;

    using Droid.Common;
    using Evritro.Mobile.SppMobile.Interfaces;
    using Evritro.Mobile.Forms.Core.Interfaces;

    public class AndroidDisplayInfo : IDisplayInfo
    {
        /// Gets the width of the display.
        public int GetWidth() => Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;

        /// Gets the height of the display.
        public int GetHeight() => Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels;
    }

    public class EvritroBranding : IBranding
    {
        public string ApplicationName => "Evritro Secure Release";

        public string ApplicationNameShort => "Secure Release";

        public string BrandName => "Evritro";

        public string PrivacyUrl => "http://www.brand-site.example/privacy/";

        /// <summary>
        /// Returning false keeps the privacy dialog turned off.
        /// </summary>
        public bool EnabledPrivacyDialog => false;

        public string BarrelApplicationId => "com.evritro.secureprint.mobile";
    }

    public class AndroidSettingsDialog : ISettingsDialog
    {
        private readonly ILogger _logger;
        private readonly ILocalize _stringService;
        private readonly IApplicationSettings _settings;

        private string AdminModeTitle { get; set; }
        private string AdminModeNote { get; set; }
        private string AdminModeSwitchTitle { get; set; }
        private string DoneTitle { get; set; }
        private string Title { get; set; }

        public AndroidSettingsDialog(
            ILogger<AndroidSettingsDialog> logger,
            ILocalize stringService,
            IApplicationSettings settings)
        {
            _logger = logger;
            _stringService = stringService;
            _settings = settings;

            // Labels are looked up only here, so a language change made after construction does
            // not reach later dialogs from the same instance.
            Title = _stringService.GetString("Settings_Title");
            AdminModeTitle = _stringService.GetString("Settings_AdminMode");
            AdminModeNote = _stringService.GetString("Settings_AdminNote");
            AdminModeSwitchTitle = _stringService.GetString("Settings_AdminModeSwitch");
            DoneTitle = _stringService.GetString("Settings_DoneButtonText");
        }

        public void Show()
        {
            // The dialog needs an activity as its context, so it uses whichever activity the
            // plugin reports as current.
            var context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            // The starting position is read from the settings on every Show, so it reflects
            // changes made by earlier dialogs.
            var adminModeSwitch = new Android.Widget.Switch(context) { Text = AdminModeSwitchTitle, Checked = _settings.AdminModeEnabled };
            adminModeSwitch.CheckedChange += AdminModeSwitch_CheckedChange;

            new Android.App.AlertDialog.Builder(context)
                .SetTitle(Title)
                .SetMessage(AdminModeTitle + "\n" + AdminModeNote)
                .SetView(adminModeSwitch)
                .SetPositiveButton(DoneTitle, (sender, e) => { })
                .Show();
        }

        private void AdminModeSwitch_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            // Saves on every flip; closing the dialog does not undo it.
            _settings.AdminModeEnabled = e.IsChecked;
        }
    }
}
