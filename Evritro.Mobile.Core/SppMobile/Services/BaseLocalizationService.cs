/*
 * Reads brand strings through the injected localizer, in a culture that starts as the UI culture
 * at construction and that SetLocale replaces.
 */
using System.Globalization;
using Evritro.Mobile.Forms.Core.Interfaces;
using Evritro.Mobile.SppMobile.Localization;

namespace Evritro.Mobile.SppMobile.Services
{
    public class BaseLocalizationService : ILocalize
    {
        private readonly IBrandStringLocalizer _stringLocalizer;
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public BaseLocalizationService(IBrandStringLocalizer stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public string GetString(string key) => _stringLocalizer.GetString(key, _culture);

        /// <summary>Switches the culture that the strings are read in.</summary>
        public void SetLocale(CultureInfo ci) => _culture = ci;

        /// <summary>
        /// Returns the thread's current UI culture, not the culture SetLocale stored, so the two
        /// can differ after a SetLocale call.
        /// </summary>
        public virtual CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;
    }
}
