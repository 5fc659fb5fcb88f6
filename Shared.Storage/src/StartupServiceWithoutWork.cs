using System.Threading;
using System.Threading.Tasks;
using Finkit.CyveTor.Shared.StartupServices;

namespace Shared.Storage
{
    /// <summary>
    /// Base of the start-up services whose own work is not part of this library's first commit:
    /// they start and stop at once.
    /// </summary>
    public abstract class StartupServiceWithoutWork : IStartupService
    {
        /// <summary>
        /// Returns an already completed task, so awaiting start never waits.
        /// </summary>
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) => Task.FromResult(StartupServiceStartResult.Success);

        /// <summary>
        /// Task.FromResult(0) serves as a completed Task; its int result is never read.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(0);
    }
}
