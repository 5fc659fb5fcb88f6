/*
 * Holds the tags and notes last used with the stopwatch; both are plain settable properties that
 * stay null until assigned.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastStopwatchTag
    {
        private string[] _lastTags;
        private string _lastNotes;

        public string[] LastTags { get => _lastTags; set => _lastTags = value; }
        public string LastNotes { get => _lastNotes; set => _lastNotes = value; }
    }
}
