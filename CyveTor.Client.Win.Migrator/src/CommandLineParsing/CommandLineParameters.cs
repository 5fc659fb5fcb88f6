/*
 * Defines the migrator's fixed set of switches once, in a static constructor, so every caller
 * shares the same instances and names.
 */
namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    public static class CommandLineParameters
    {
        public static readonly CommandLineParameter DataDir;
        public static readonly CommandLineParameter LogsDir;
        public static readonly CommandLineParameter TempDir;
        public static readonly CommandLineParameter Profiler;
        public static readonly CommandLineParameter Password;
        public static readonly CommandLineParameter SourceDatabaseFile;
        public static readonly CommandLineParameter[] All;

        static CommandLineParameters()
        {
            DataDir = new CommandLineParameter("--migrator-data-directory", true);
            LogsDir = new CommandLineParameter("--migrator-logs-directory", true);
            TempDir = new CommandLineParameter("--migrator-temp-directory", true);
            // The profiler switch is a plain flag: the parser stores it with an empty string and
            // consumes no following argument.
            Profiler = new CommandLineParameter("--migrator-profiler", false);
            Password = new CommandLineParameter("--migrator-password", true);
            SourceDatabaseFile = new CommandLineParameter("--migrator-source-database-file", true);
            // All gathers the six switches in one array, which can be handed straight to
            // CommandLineParser.Parse as its params argument.
            All = new CommandLineParameter[] { DataDir, LogsDir, TempDir, Profiler, Password, SourceDatabaseFile };
        }
    }
}
