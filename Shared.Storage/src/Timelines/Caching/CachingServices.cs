// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
using System;
using System.Reactive.Linq;

namespace Shared.Storage.Timelines.Caching
{
    public interface ITimelineCache
    {
    }

    public class TimelineCache : ITimelineCache
    {
        /// <summary>
        /// Never emits and never completes, so a subscriber waits indefinitely and sees no error.
        /// </summary>
        public IObservable<ITimelineCache> Observe() => Observable.Never<ITimelineCache>();
    }

    public class TimelineCacheRefreshService : StartupServiceWithoutWork
    {
    }
}
