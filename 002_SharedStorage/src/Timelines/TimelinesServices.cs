// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.CyveTor.Shared.StartupServices;

namespace Shared.Storage.Timelines
{
    public interface ITimelineService
    {
    }

    public class TimelineService : ITimelineService
    {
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

    public class TimelineGarbageCollectorService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) => Task.FromResult(StartupServiceStartResult.Success);

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(0);
    }
}
