/*
 * Tests whether a stamp or a whole range lies inside a range. Endpoints are matched on both
 * sequence and tag, and interior points on sequence alone.
 */
using System;

namespace Shared.Storage
{
    public static class RandomSequenceRangeExtensions
    {
        public static bool IsChangeInRange(this RandomSequenceRange range, RandomSequence changeId)
        {
            if (changeId == null) throw new ArgumentNullException("changeId");
            if (range == null) return false;

            // For From (2,a) and To (5,b), the stamp (3,x) is inside, but (5,c) with c not equal
            // to b is not. From and To must be non-null here.
            return changeId.Equals(range.From) || changeId.Equals(range.To) ||
                   (changeId.Sequence > range.From.Sequence && changeId.Sequence < range.To.Sequence);
        }

        public static bool IsContainedWithin(this RandomSequenceRange range, RandomSequenceRange outerRange)
        {
            if (range == null) return true;
            if (outerRange == null) return false;

            // A null inner range counts as contained, and a null outer range contains nothing.
            // Each outer endpoint must be strictly beyond the inner one or equal to it in both
            // parts.
            return (outerRange.From.Sequence < range.From.Sequence || outerRange.From.Equals(range.From)) &&
                   (outerRange.To.Sequence > range.To.Sequence || outerRange.To.Equals(range.To));
        }
    }
}
