// Example host: does the server's part for the storage library. Builds the container, starts the
// storage services on the SQLite provider in the folder given as the argument, prints each
// database's version before and after, the environment id and the users, and stops the services.
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Features.ResolveAnything;
using Finkit.CyveTor.Shared.AppSettings;
using Finkit.CyveTor.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.Databases.Sqlite;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Users;

namespace StorageHost
{
    public static class Program
    {
        /// <summary>
        /// The container and the storage start-up services, wired as the server wires them.
        /// </summary>
        public static StartupServiceRegistry CreateStorage(string folder, GlobalAppSettings appSettings, out IContainer container)
        {
            // Settings and the storage provider are set before the container and the services are
            // made, so the services started later find the SQLite folder and provider already in
            // place.
            appSettings.SetSharedDefaults();
            appSettings.Defaults = appSettings.Defaults.Update(SqliteDocumentDatabaseRegistration.FolderSetting, folder);
            StorageConfigurationService.DefaultProviderName = SqliteDocumentDatabaseRegistration.Provider;

            var builder = new ContainerBuilder();
            builder.RegisterModule<StorageModule>();
            builder.RegisterInstance(appSettings);
            // Autofac makes a lambda registration per dependency by default, so each resolve takes
            // a new snapshot and sees the settings as they are at that moment.
            builder.Register(c => appSettings.GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
            // The lambda captures this variable, so resolving IContainer gives the built
            // container; a resolve before Build finishes would give null.
            IContainer built = null;
            // ExternallyOwned keeps the container from disposing itself when it is disposed.
            builder.Register(c => built).As<IContainer>().ExternallyOwned();
            // Lets concrete types with no registration of their own be resolved as well.
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());
            container = built = builder.Build();

            var startupServices = new StartupServiceRegistry();
            startupServices.AddStorageServices();
            return startupServices;
        }

        public static async Task<int> Main(string[] args)
        {
            var appSettings = new GlobalAppSettings();
            // The folder argument is required; running with no arguments throws
            // IndexOutOfRangeException.
            var startupServices = CreateStorage(args[0], appSettings, out var container);
            // Exit code 1 means a start-up service failed; the version and user output is then
            // skipped.
            if (!await startupServices.StartAsync(container, CancellationToken.None))
            {
                Console.WriteLine("Storage did not start.");
                return 1;
            }

            foreach (var updater in container.Resolve<IDatabaseUpdater[]>())
            {
                // A database missing from UpgradedFrom leaves before null, and it prints as
                // "none".
                container.Resolve<DatabaseUpgradeInfo>().UpgradedFrom.TryGetValue(updater.DatabaseName, out var before);
                using (var connection = updater.Provider.OpenConnection())
                {
                    var after = new DatabaseVersionTable().GetLatest(connection, new DatabaseRegistryTable(new SqliteRegistryTableProvider()), updater.DatabaseName);
                    Console.WriteLine($"Database '{updater.DatabaseName}': version before {before?.ToString() ?? "none"}, after {after.Version}");
                }
            }
            Console.WriteLine("Environment id: " + appSettings.GetSnapshot().GetEnvironmentEnvironmentId());
            foreach (var user in await container.Resolve<IUserDatabase>().GetAllUsersAsync(CancellationToken.None))
                Console.WriteLine($"User {user.UserId}: {user.Username}");

            await startupServices.StopAsync(CancellationToken.None);
            return 0;
        }
    }
}
