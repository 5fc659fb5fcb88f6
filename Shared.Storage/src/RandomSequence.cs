/*
 * Represents a version stamp made of an increasing sequence number and a random tag, so two stamps
 * that reach the same sequence can still be told apart. Equality needs both parts to match, while
 * IsEqualOrGreaterThan compares only sequences unless the stamps are equal. Format writes the text
 * form "sequence,random", which Parse reads back, and the Next extension and the range types build
 * on these values.
 */
using System;
using Finkit.CyveTor.Shared;

namespace Shared.Storage
{
    public class RandomSequence
    {
        /// <summary>
        /// One generator is shared by every instance, and the internal constructor draws each new
        /// tag from it.
        /// </summary>
        private static readonly ThreadSafeRandom _random = new ThreadSafeRandom();
        
        /// <summary>
        /// This is the fixed stamp (0,0), and NextMin on it gives (1,0).
        /// </summary>
        public static readonly RandomSequence Zero = new RandomSequence(0, 0);

        public int Sequence { get; }

        public int RandomValue { get; }

        internal RandomSequence(int sequence) : this(sequence, _random.Next())
        {
        }

        public RandomSequence(int sequence, int randomValue)
        {
            Sequence = sequence;
            RandomValue = randomValue;
        }

        public static RandomSequence CreateNew()
        {
            return new RandomSequence(1);
        }

        /// <summary>
        /// Moves to the next sequence with tag 0, so (4,913) becomes (5,0), instead of drawing a
        /// random tag as the Next extension does.
        /// </summary>
        public RandomSequence NextMin()
        {
            return new RandomSequence(Sequence + 1, 0);
        }

        public RandomSequence WithNewSequence(int newSequence)
        {
            // The tag is kept, and the same instance is returned when the sequence does not
            // change.
            return newSequence != Sequence ? new RandomSequence(newSequence, RandomValue) : this;
        }

        /// <summary>
        /// Return <c>true</c> if this change id is equal or greater than other
        /// </summary>
        public bool IsEqualOrGreaterThan(RandomSequence other)
        {
            if (other == null) throw new ArgumentNullException("other");

            // A stamp with the same sequence but a different tag counts as neither greater nor
            // equal, so (5,7) against (5,9) gives false in both directions.
            return other.Sequence < Sequence || other.Equals(this);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RandomSequence);
        }

        protected bool Equals(RandomSequence other)
        {
            return other != null && Sequence == other.Sequence && RandomValue == other.RandomValue;
        }

        public override int GetHashCode()
        {
            return Sequence * 397 ^ RandomValue.GetHashCode();
        }

        public override string ToString()
        {
            return this.Format();
        }

        public string Format()
        {
            return Format(Sequence, RandomValue);
        }
        
        public static string Format(int sequence, int randomValue)
        {
            return $"{sequence},{randomValue}";
        }

        public static RandomSequence Parse(string value)
        {
            if (value == null) return null;

            var index = value.IndexOf(",", StringComparison.Ordinal);
            // A missing, leading or trailing comma is rejected. Only the first comma splits the
            // text, so "3,4,5" fails when "4,5" is parsed as the tag.
            if (index < 1 || index == value.Length - 1) throw new ArgumentException("Invalid value: " + value, "value");

            int sequence;
            if (!int.TryParse(value.Substring(0, index), out sequence) || sequence < 0)
                throw new ArgumentException("Invalid value: " + value, "value");

            int randomValue;
            if (!int.TryParse(value.Substring(index + 1), out randomValue) || randomValue < 0)
                throw new ArgumentException("Invalid value: " + value, "value");

            return new RandomSequence(sequence, randomValue);
        }
    }
}
