/*
 * A Forms application that merges the brand's resource dictionary into its own on start and
 * removes it on stop.
 */
using Evritro.Mobile.Forms.Core.Interfaces;

namespace Evritro.Mobile.SppMobile
{
    public class EvritroApplication : Xamarin.Forms.Application, IEvritroApplication
    {
        private readonly IResourceModule _resourceModule;

        public EvritroApplication(IResourceModule resourceModule)
        {
            _resourceModule = resourceModule;
        }

        /// <summary>Gives the application the brand's colours.</summary>
        public void StartApplication() => Resources.MergedDictionaries.Add(_resourceModule.Resources);

        /// <summary>
        /// Remove matches by reference, so it works only when the module's Resources returns the
        /// same dictionary as at start.
        /// </summary>
        public void StopApplication() => Resources.MergedDictionaries.Remove(_resourceModule.Resources);
    }
}
