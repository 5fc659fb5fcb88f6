/*
 * Wraps a settable list of last-duration key/value pairs; the list is not created here, so it is
 * null until assigned.
 */
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastTimerDurations
    {
        private List<SourceLastDurationKeyValuePair> _lastTimerDurationList;

        public List<SourceLastDurationKeyValuePair> LastTimerDurationList { get => _lastTimerDurationList; set => _lastTimerDurationList = value; }
    }
}
