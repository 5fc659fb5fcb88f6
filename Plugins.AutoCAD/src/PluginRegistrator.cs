using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.CyveTor.Shared.Plugins;

namespace Plugins.AutoCAD
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            // A single retriever instance is shared for the whole session.
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new AutoCADRetriever());
        }
    }
}
