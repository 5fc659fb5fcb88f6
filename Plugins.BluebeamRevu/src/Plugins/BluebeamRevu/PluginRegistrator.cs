using Finkit.CyveTor.Shared.Plugins;
using CyveTor.Client.Tracker;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Plugins;

namespace Plugins.BluebeamRevu
{
    /// <summary>
    /// Discovered as a plug-in; registers one shared retriever, so its per-process caches live as
    /// long as the host.
    /// </summary>
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new BluebeamRevuRetriever());
        }
    }
}
