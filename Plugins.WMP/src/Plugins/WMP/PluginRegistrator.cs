using Finkit.CyveTor.Shared.Plugins;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.WMP
{
    [Plugin]
    public class PluginRegistrator
    {
        /// <summary>
        /// Both retrievers are registered. Their version checks split at file version 12.0.18362,
        /// so at most one returns a document for a given player.
        /// </summary>
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new WindowsMediaPlayerRetreiver());
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new WindowsMediaPlayerLegacyRetreiver());
        }
    }
}
