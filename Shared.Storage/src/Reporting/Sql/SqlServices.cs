// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
using System;

namespace Shared.Storage.Reporting.Sql
{
    public class SqlReport
    {
        public Guid ReportId { get; set; }

        public Report Report { get; set; }
    }

    public class Report
    {
        /// <summary>
        /// The same RandomSequence type that the environment document parses and advances with
        /// Next.
        /// </summary>
        public RandomSequence Timestamp { get; set; }
    }
}
