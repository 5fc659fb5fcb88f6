using System.Threading;
using System.Threading.Tasks;
using Finkit.CyveTor.Shared.StartupServices;

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Creates, locks and upgrades the databases when started; releases the locks when stopped.
    /// </summary>
    public class DatabaseInitializationService : IStartupService
    {
        private readonly DatabaseInitializer _databaseInitializer;

        public DatabaseInitializationService(DatabaseInitializer databaseInitializer)
        {
            _databaseInitializer = databaseInitializer;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            return await _databaseInitializer.InitializeAsync(null, cancellationToken).ConfigureAwait(false)
                ? StartupServiceStartResult.Success
                : StartupServiceStartResult.Failure;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return _databaseInitializer.UninitializeAsync(null, cancellationToken);
        }
    }
}
