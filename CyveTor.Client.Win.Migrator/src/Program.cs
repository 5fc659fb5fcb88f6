using System;
using CyveTor.Client.Win.Migrator.CommandLineParsing;

namespace CyveTor.Client.Win.Migrator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Null means the arguments did not parse; usage is printed and 1 returned.
            CommandLineParserResult result = CommandLineParser.Parse(args, CommandLineParameters.All);
            if (result == null)
            {
                Console.WriteLine("Usage: CyveTor.Client.Win.Migrator.exe <command> [options]");
                foreach (CommandLineParameter parameter in CommandLineParameters.All)
                    Console.WriteLine("  " + parameter.Name + (parameter.HasValue ? " <value>" : ""));
                // A nonzero exit code tells a calling script the arguments were rejected.
                return 1;
            }

            Console.WriteLine("Command: " + result.Command);
            foreach (var parameter in result.Parameters)
                Console.WriteLine(parameter.Key + " = " + parameter.Value);
            return 0;
        }
    }
}
