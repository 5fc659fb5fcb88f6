// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
using System.Threading;
using System.Threading.Tasks;
using Finkit.CyveTor.Shared.StartupServices;

namespace Shared.Storage.Timelines.Diagnostics.Caching
{
    public class TimelineEnvironmentCache
    {
    }

    public class TimelineEnvironmentCacheRefreshService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) => Task.FromResult(StartupServiceStartResult.Success);

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(0);
    }
}
