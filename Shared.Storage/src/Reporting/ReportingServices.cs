// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.

namespace Shared.Storage.Reporting
{
    public class ReportUpdateController
    {
    }

    public class ReportGeneratorRegistry
    {
    }

    public class ReportGarbageCollector
    {
    }

    public class ReportService
    {
    }

    public class ReportCache
    {
    }

    /// <summary>
    /// Both startup services below inherit StartupServiceWithoutWork: success at once, nothing on
    /// stop.
    /// </summary>
    public class ReportUpdateService : StartupServiceWithoutWork
    {
    }

    public class ReportCacheStartupService : StartupServiceWithoutWork
    {
    }
}
