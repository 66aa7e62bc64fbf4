using System.Globalization;
using System.Resources;

namespace Evritro.Mobile.SppMobile.Localization
{
    public interface IBrandStringLocalizer
    {
        string GetString(string key, CultureInfo culture);
    }

    /// <summary>The brand's strings, from the Strings resource; a missing key reads as itself.</summary>
    public class BrandStringLocalizer : IBrandStringLocalizer
    {
        private static readonly ResourceManager Strings =
            new ResourceManager("Evritro.Mobile.SppMobile.Localization.Strings", typeof(BrandStringLocalizer).Assembly);

        public string GetString(string key, CultureInfo culture) => Strings.GetString(key, culture) ?? key;
    }

    /// <summary>A platform culture name such as "de-CH" or "de_CH", split into its parts.</summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }

        public string LanguageCode { get; }
    }
}
