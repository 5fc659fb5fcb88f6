using Finkit.CyveTor.Shared.Plugins;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Visio
{
	[Plugin]
	public class PluginRegistrator
	{
		public PluginRegistrator(IServiceRegistry serviceRegistry)
		{
			serviceRegistry.RegisterInstance<IDocumentRetreiver>(new VisioRetriever());
		}
	}
}
