using Android.Content;
using Android.Print;
using Android.Widget;

namespace Evritro.Mobile.SppMobile.Droid.Common.Services
{
    /// <summary>
    /// Interface for the print service
    /// </summary>
    public interface IPrintService
    {
        /// <summary>
        /// Generates the printer id from the given local id
        /// </summary>
        /// <param name="localId">Local id of the printer</param>
        /// <returns>The generated printer id</returns>
        PrinterId GeneratePrinterId(string localId);

        /// <summary>
        /// Shows a toast message by the given resource key
        /// </summary>
        /// <param name="resourceKey">Resource key</param>
        /// <param name="duration">Duration of the toast</param>
        void ShowToastMessageByKey(string resourceKey, ToastLength duration = ToastLength.Long);
        
        /// <summary>
        /// Gets a value indicating whether the app is registered
        /// </summary>
        bool IsRegistered { get; }

        /// <summary>
        /// Gets a value indicating whether the mobile submission is enabled
        /// </summary>
        bool MobileSubmissionEnabled { get; }

        /// <summary>
        /// Gets the customer id
        /// </summary>
        string CustomerId { get; }

        /// <summary>
        /// Gets the target context
        /// </summary>
        Context? Context { get; }
    }
}
