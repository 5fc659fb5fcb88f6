// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
using System;

namespace Shared.Storage.DocumentCaching
{
    /// <summary>
    /// Marker interface with no members; the cache type below implements it.
    /// </summary>
    public interface ICacheThings
    {
    }

    public class TimestampedDocumentWithAgeCache<T> : ICacheThings
    {
        public TimestampedDocumentWithAgeCache(Func<T, string> getKey, Func<T, RandomSequence> getTimestamp)
        {
        }
    }
}
