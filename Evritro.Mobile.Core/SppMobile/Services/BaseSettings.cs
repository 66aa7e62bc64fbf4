/*
 * Keeps four app settings in the device's preferences, each under a key equal to its property
 * name. Every getter reads the stored value or a default, and every setter writes through at once.
 */
using Xamarin.Essentials.Interfaces;

namespace Evritro.Mobile.SppMobile.Services
{
    /// <summary>The app's settings, kept in the device's preferences.</summary>
    public class BaseSettings
    {
        /// <summary>
        /// There is no caching: each get reads the preferences, so a value written elsewhere under
        /// the same key is seen.
        /// </summary>
        private readonly IPreferences _preferences;

        public BaseSettings(IPreferences preferences)
        {
            _preferences = preferences;
        }

        public bool AdminModeEnabled
        {
            // Reads false until it is first set.
            get => _preferences.Get(nameof(AdminModeEnabled), false);
            set => _preferences.Set(nameof(AdminModeEnabled), value);
        }

        /// <summary>Session timeout in seconds.</summary>
        public int Timeout
        {
            // Reads 60 when it has never been set.
            get => _preferences.Get(nameof(Timeout), 60);
            set => _preferences.Set(nameof(Timeout), value);
        }

        public string ThemeTag
        {
            // Reads null until it is set.
            get => _preferences.Get(nameof(ThemeTag), (string)null);
            set => _preferences.Set(nameof(ThemeTag), value);
        }

        public string ThemeContent
        {
            get => _preferences.Get(nameof(ThemeContent), (string)null);
            set => _preferences.Set(nameof(ThemeContent), value);
        }
    }
}
