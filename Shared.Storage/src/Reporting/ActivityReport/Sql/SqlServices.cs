// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
using Shared.Storage.DocumentCaching;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
    /// <summary>
    /// Implements ICacheThings without declaring members of its own.
    /// </summary>
    public class SqlActivityReportCache : ICacheThings
    {
    }
}
