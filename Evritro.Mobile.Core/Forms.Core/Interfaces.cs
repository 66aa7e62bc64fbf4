/*
 * Declares the contracts the Forms layer depends on: starting and stopping the application, the
 * brand's resource dictionary, culture-aware string lookup, and settings that persist between
 * runs.
 */
using System.Globalization;
using Xamarin.Forms;

namespace Evritro.Mobile.Forms.Core.Interfaces
{
    /// <summary>The cross-platform application; the object is also a <see cref="Xamarin.Forms.Application"/>.</summary>
    public interface IEvritroApplication
    {
        void StartApplication();

        void StopApplication();
    }

    /// <summary>The brand's resources (its colours).</summary>
    public interface IResourceModule
    {
        ResourceDictionary Resources { get; }
    }

    public interface ILocalize
    {
        string GetString(string key);

        /// <summary>
        /// The culture given here is the one that later GetString calls read strings in.
        /// </summary>
        void SetLocale(CultureInfo ci);

        CultureInfo GetCurrentCultureInfo();
    }

    public interface IApplicationSettings
    {
        bool AdminModeEnabled { get; set; }

        int Timeout { get; set; }

        string ThemeTag { get; set; }

        string ThemeContent { get; set; }
    }
}
