// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
using System;
using System.Reactive.Linq;

namespace Shared.Storage.Timelines
{
    public interface ITimelineService
    {
    }

    public class TimelineService : ITimelineService
    {
        /// <summary>
        /// Never emits and never completes, so a subscriber waits indefinitely and sees no error.
        /// </summary>
        public IObservable<ITimelineService> ObserveTimelineSaves() => Observable.Never<ITimelineService>();
    }

    public class TimelineConstraintService
    {
    }

    public interface ITimelineIndexService
    {
    }

    public class TimelineIndexService : ITimelineIndexService
    {
    }

    /// <summary>
    /// Inherits StartupServiceWithoutWork: start succeeds at once and stop does nothing.
    /// </summary>
    public class TimelineGarbageCollectorService : StartupServiceWithoutWork
    {
    }
}
