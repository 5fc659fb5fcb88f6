/*
 * Holds the tags and notes last used for work sessions and for break sessions, as four independent
 * settable properties with no checks, so each stays null until assigned.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastPomodoroTag
    {
        private string[] _lastWorkTags;
        private string _lastWorkNotes;
        private string[] _lastBreakTags;
        private string _lastBreakNotes;

        public string[] LastWorkTags { get => _lastWorkTags; set => _lastWorkTags = value; }
        public string LastWorkNotes { get => _lastWorkNotes; set => _lastWorkNotes = value; }
        public string[] LastBreakTags { get => _lastBreakTags; set => _lastBreakTags = value; }
        public string LastBreakNotes { get => _lastBreakNotes; set => _lastBreakNotes = value; }
    }
}
