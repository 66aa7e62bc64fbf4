/*
 * Contracts that the shared code resolves from the platform: brand and privacy settings, a
 * settings dialog, the display's size, and the proxy that IppService's HTTP clients go through.
 */
using System.Net;

namespace Evritro.Mobile.SppMobile.Interfaces
{
    public interface IBranding
    {
        string ApplicationName { get; }

        string ApplicationNameShort { get; }

        string BrandName { get; }

        string PrivacyUrl { get; }

        bool EnabledPrivacyDialog { get; }

        string BarrelApplicationId { get; }
    }

    public interface ISettingsDialog
    {
        void Show();
    }

    public interface IDisplayInfo
    {
        int GetWidth();

        int GetHeight();
    }

    public interface IProxyInfoProvider
    {
        /// <summary>The proxy to reach the servers through, or null for none.</summary>
        WebProxy GetProxySettings();
    }
}
