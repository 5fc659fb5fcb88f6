/*
 * Splits an argument array into a leading command and a dictionary of recognised switches,
 * returned together as a read-only result. The first argument is taken as the command. Later
 * arguments are matched against the given switch definitions, and any argument that matches none
 * is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParser
    {
        public static CommandLineParserResult Parse(string[] args, params CommandLineParameter[] commandLineParameters)
        {
            // An empty array yields null rather than an empty result, so callers must check for
            // null.
            if (args.Length == 0)
                return null;

            string command = args[0];
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                // Matching ignores case, but the stored key is the definition's Name, so
                // "--MIGRATOR-PROFILER" is stored as "--migrator-profiler".
                CommandLineParameter commandLineParameter = commandLineParameters.FirstOrDefault(c => c.Name.Equals(args[i], StringComparison.OrdinalIgnoreCase));
                if (commandLineParameter != null)
                {
                    string commandValue = null;
                    if (commandLineParameter.HasValue)
                    {
                        // Advancing i takes the next argument as the value even if it looks like a
                        // switch: with {"run","--migrator-password","--migrator-profiler"}, the
                        // password value becomes "--migrator-profiler".
                        i++;
                        if (args.Length > i)
                            commandValue = args[i];
                    }
                    else
                    {
                        commandValue = string.Empty;
                    }

                    // A value switch at the very end has no argument left, so it is dropped.
                    if (commandValue != null)
                    {
                        // When a switch repeats, the first occurrence wins.
                        if (!parameters.ContainsKey(commandLineParameter.Name))
                            parameters.Add(commandLineParameter.Name, commandValue);
                    }
                }
            }

            return new CommandLineParserResult(command, parameters);
        }
    }

    public class CommandLineParserResult
    {
        private readonly string _command;
        private readonly IReadOnlyDictionary<string, string> _parameters;

        public string Command { get { return _command; } }
        public IReadOnlyDictionary<string, string> Parameters { get { return _parameters; } }

        public CommandLineParserResult(string command, IReadOnlyDictionary<string, string> parameters)
        {
            _command = command;
            _parameters = parameters;
        }
    }
}
