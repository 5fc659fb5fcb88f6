/*
 * Describes one recognised command-line switch by its exact name and whether the argument after it
 * is taken as its value.
 */
namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParameter
    {
        private readonly string _name;
        private readonly bool _hasValue;

        public string Name { get { return _name; } }
        public bool HasValue { get { return _hasValue; } }

        public CommandLineParameter(string name, bool hasValue)
        {
            _name = name;
            _hasValue = hasValue;
        }
    }
}
