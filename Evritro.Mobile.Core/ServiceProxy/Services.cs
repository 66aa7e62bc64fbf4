using Evritro.Mobile.ServiceProxy.Interfaces;
using Xamarin.Essentials.Interfaces;

namespace Evritro.Mobile.ServiceProxy
{
    public class ServerSettings : IServerSettings
    {
        private readonly IPreferences _preferences;

        public ServerSettings(IPreferences preferences)
        {
            _preferences = preferences;
        }

        public string IppServerUrl => _preferences.Get(nameof(IppServerUrl), (string)null);

        public string CustomerId => _preferences.Get(nameof(CustomerId), (string)null);

        public bool MobileSubmissionEnabled => _preferences.Get(nameof(MobileSubmissionEnabled), false);

        public bool ValidateSsl => _preferences.Get(nameof(ValidateSsl), true);

        public string UserAgent => _preferences.Get(nameof(UserAgent), (string)null);

        public void SetDefaultUserAgent(string userAgent) => _preferences.Set(nameof(UserAgent), userAgent);
    }

    /// <summary>The device is registered once the cloud sign-in has stored a customer id.</summary>
    public class RegistrationService : IRegistrationService
    {
        private readonly IServerSettings _serverSettings;

        public RegistrationService(IServerSettings serverSettings)
        {
            _serverSettings = serverSettings;
        }

        public bool IsRegistered => !string.IsNullOrEmpty(_serverSettings.CustomerId);
    }

    /// <summary>Resolved by the print service; the cloud sign-in that would hand out tokens is not in this app.</summary>
    public class TokenProvider : ITokenProvider
    {
    }

    /// <summary>Resolved by the activity and the print service; no message is sent in this app.</summary>
    public class MessengerService : IMessengerService
    {
    }
}
