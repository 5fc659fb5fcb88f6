// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.

namespace Shared.Storage.Reporting.Diagnostics
{
    public class ReportingDiagnostics
    {
    }

    public class ReportingDiagnosticsCache
    {
    }

    public class ReportingDiagnosticsWatcher
    {
    }

    /// <summary>
    /// Inherits StartupServiceWithoutWork: start reports success at once and stop does nothing.
    /// </summary>
    public class ReportingDiagnosticsWatcherService : StartupServiceWithoutWork
    {
    }
}
