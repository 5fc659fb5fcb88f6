/*
 * Registers one InventorRetriever instance as the IDocumentRetreiver service, through the service
 * registry handed to this constructor.
 */
using Finkit.CyveTor.Shared.Plugins;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.AutoDeskInventor
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new InventorRetriever());
        }
    }
}
