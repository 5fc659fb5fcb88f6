using System;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Autofac;
using Finkit.CyveTor.Shared.AppSettings;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// An open connection, inside a transaction when it comes from StartUpdate.
    /// </summary>
    public interface IDatabaseQueryable : IDisposable
    {
        /// <summary>
        /// A command on this connection whose parameters @p0, @p1, ... take the values given.
        /// </summary>
        DbCommand CreateCommand(string commandText, params object[] parameterValues);
    }

    /// <summary>
    /// Kind of database a registration serves. It is matched exactly alongside name and provider.
    /// </summary>
    public enum DatabaseTypes
    {
        Core,
        Reporting,
    }

    /// <summary>
    /// Registers the services of one database for one provider.
    /// </summary>
    public interface IDatabaseServiceRegistration
    {
        string ProviderName { get; }

        string DatabaseName { get; }

        DatabaseTypes DatabaseType { get; }

        void RegisterServices(ContainerBuilder builder, IGlobalAppSettingsSnapshot appSettingsSnapshot);
    }

    public static class DatabaseServiceProviderHelper
    {
        /// <summary>
        /// Lets the registrations found in the assemblies for this database and provider register
        /// their services; a database with no registration gets none.
        /// </summary>
        public static void RegisterAssemblyServices(ContainerBuilder builder, Assembly[] assemblies, IGlobalAppSettingsSnapshot appSettingsSnapshot, string databaseName, DatabaseTypes databaseType, string providerName)
        {
            // Only this assembly and those that reference it can hold a registration.
            var storageAssembly = typeof(IDatabaseServiceRegistration).Assembly;
            // Every concrete implementation is created through its parameterless constructor
            // before filtering, so each needs one. Name and provider must match exactly.
            var registrations = assemblies
                .Where(a => a == storageAssembly || a.GetReferencedAssemblies().Any(r => r.FullName == storageAssembly.FullName))
                .SelectMany(a => a.GetTypes())
                .Where(t => typeof(IDatabaseServiceRegistration).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => (IDatabaseServiceRegistration)Activator.CreateInstance(t))
                .Where(r => r.DatabaseName == databaseName && r.DatabaseType == databaseType && r.ProviderName == providerName);
            // The query is lazy and enumerated only here. Every match registers, so two matches
            // both add their services.
            foreach (var registration in registrations)
                registration.RegisterServices(builder, appSettingsSnapshot);
        }
    }
}
