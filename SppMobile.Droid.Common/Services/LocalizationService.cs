using Evritro.Mobile.SppMobile.Localization;
using Evritro.Mobile.SppMobile.Services;
using Java.Util;
using System;
using System.Globalization;

namespace Evritro.Mobile.SppMobile.Droid.Common.Services
{
    public class LocalizationService : BaseLocalizationService
    {
        public LocalizationService(IBrandStringLocalizer tenantStringLocalizer) : base(tenantStringLocalizer)
        {
        }

        /// <summary>
        /// Always returns a culture: the mapped Android locale first, then the language-only
        /// fallback, then "en".
        /// </summary>
        public override CultureInfo GetCurrentCultureInfo()
        {
            string netLanguage = "en";
            Locale androidLocale = Java.Util.Locale.Default;
            // Java locales use underscores and .NET culture names use hyphens, so "en_US" becomes
            // "en-US" before mapping.
            netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            CultureInfo cultureInfo = null;
            try
            {
                cultureInfo = new CultureInfo(netLanguage);
            }
            catch(CultureNotFoundException)
            {
                // When .NET rejects the full name, retry with the fallback built from the language
                // code.
                try
                {
                    cultureInfo = new CultureInfo(ToDotnetFallbackLanguage(new PlatformCulture(netLanguage)));
                }
                catch(CultureNotFoundException)
                {
                    // Last resort, so the method never returns null.
                    cultureInfo = new CultureInfo("en");
                }
            }

            return cultureInfo;
        }

        /// <summary>
        /// Only the exact codes listed are rewritten; any other name passes through unchanged.
        /// </summary>
        private string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;
            //certain languages need to be converted to CultureInfo equivalent
            switch(androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms";
                    break;
                case "in-ID":   // "Indonesian (Indonesia)" has different code in  .NET
                    netLanguage = "id-ID";  // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH";  // closest supported
                    break;
            }
            return netLanguage;
        }

        private string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
            switch(platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH";  // equivalent to German (Switzerland) for this app
                    break;
                case "zh":
                    netLanguage = "zh-CN";
                    break;
            }
            return netLanguage;
        }
    }
}
