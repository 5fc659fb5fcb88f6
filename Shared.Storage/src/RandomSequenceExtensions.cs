/*
 * Advances a stamp by one sequence with a fresh random tag, and a null stamp starts a new chain at
 * sequence 1.
 */
namespace Shared.Storage
{
    public static class RandomSequenceExtensions
    {
        public static RandomSequence Next(this RandomSequence current)
        {
            return current == null ? RandomSequence.CreateNew() : new RandomSequence(current.Sequence + 1);
        }
    }
}
