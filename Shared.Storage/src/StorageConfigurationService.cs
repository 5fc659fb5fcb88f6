/*
 * At application start, adds database service registrations to the container that has already been
 * built. For each database kind it passes the loaded assemblies, the settings snapshot and
 * DefaultProviderName to the helper. DefaultProviderName must be set before StartAsync runs to
 * have any effect.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Finkit.CyveTor.Shared;
using Finkit.CyveTor.Shared.AppSettings;
using Finkit.CyveTor.Shared.Ioc.Autofac;
using Finkit.CyveTor.Shared.StartupServices;
using Shared.Storage.Databases;
using Shared.Storage.Reporting;

namespace Shared.Storage
{
    public class StorageConfigurationService : IStartupService
    {
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        private readonly IContainer _container;

        /// <summary>
        /// This is static, so one value applies to every instance of the service.
        /// </summary>
        public static string DefaultProviderName { get; set; }

        public StorageConfigurationService(IGlobalAppSettingsSnapshot appSettingsSnapshot, IContainer container)
        {
            _appSettingsSnapshot = appSettingsSnapshot;
            _container = container;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var builder = new ContainerBuilder();
            // Only assemblies loaded at this moment are scanned, and assemblies emitted at runtime
            // are excluded.
            var assemblies = AppDomain.CurrentDomain
                .GetAssemblies()
                .Where(a => !a.IsDynamic)
                .ToArray();

            DatabaseServiceProviderHelper.RegisterAssemblyServices(builder, assemblies, _appSettingsSnapshot, "Document", DatabaseTypes.Core, DefaultProviderName);
            DatabaseServiceProviderHelper.RegisterAssemblyServices(builder, assemblies, _appSettingsSnapshot, "Timeline", DatabaseTypes.Core, DefaultProviderName);
            DatabaseServiceProviderHelper.RegisterAssemblyServices(builder, assemblies, _appSettingsSnapshot, "ChangeLogIndex", DatabaseTypes.Core, DefaultProviderName);

            // The ActivityReport database is registered only when this setting is true, and its
            // shared default is true.
            if (_appSettingsSnapshot.Get<bool>("activityReport.enabled"))
            {
                DatabaseServiceProviderHelper.RegisterAssemblyServices(builder, assemblies, _appSettingsSnapshot, "ActivityReport", DatabaseTypes.Reporting, DefaultProviderName);
            }

            // Applies the new registrations to the existing container instead of building a new
            // one.
            builder.UpdateContainer(_container);

            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
