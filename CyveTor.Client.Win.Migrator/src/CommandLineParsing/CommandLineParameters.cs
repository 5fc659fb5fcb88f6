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

        /// <summary>
        /// Every option name starts with "--migrator-", so options are told apart from the command
        /// and from option values.
        /// </summary>
        static CommandLineParameters()
        {
            CommandLineParameter dataDir = new CommandLineParameter("--migrator-data-directory", true);
            CommandLineParameter logsDir = new CommandLineParameter("--migrator-logs-directory", true);
            CommandLineParameter tempDir = new CommandLineParameter("--migrator-temp-directory", true);
            // The profiler option is a switch that takes no value, so when it is present the
            // parser stores it with an empty string.
            CommandLineParameter profiler = new CommandLineParameter("--migrator-profiler", false);
            CommandLineParameter password = new CommandLineParameter("--migrator-password", true);
            CommandLineParameter sourceDatabaseFile = new CommandLineParameter("--migrator-source-database-file", true);

            DataDir = dataDir;
            LogsDir = logsDir;
            TempDir = tempDir;
            Profiler = profiler;
            Password = password;
            SourceDatabaseFile = sourceDatabaseFile;
            // The parser matches options only against the array it is given, so any new option
            // must also be added here to be recognised.
            All = new CommandLineParameter[] { DataDir, LogsDir, TempDir, Profiler, Password, SourceDatabaseFile };
        }
    }
}
