/*
 * Pairs two stamps as a from/to span compared by value, so ranges with equal endpoints are equal.
 */
namespace Shared.Storage
{
    public class RandomSequenceRange
    {
        public RandomSequence From { get; private set; }

        public RandomSequence To { get; private set; }

        public RandomSequenceRange(RandomSequence from, RandomSequence to)
        {
            From = from;
            To = to;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RandomSequenceRange);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null endpoints hash as 0 to match Equals, which uses object.Equals and so treats
                // two null endpoints as equal.
                return ((From != null ? From.GetHashCode() : 0) * 397) ^ (To != null ? To.GetHashCode() : 0);
            }
        }

        public bool Equals(RandomSequenceRange other)
        {
            return other != null && object.Equals(From, other.From) && object.Equals(To, other.To);
        }
    }
}
