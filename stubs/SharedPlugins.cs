// Stand-in for the maker's shared library (Finkit.CyveTor.Shared): the plug-in contract, the
// logger and the collection helpers that the plug-ins call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.CyveTor.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
    }
}

namespace Finkit.CyveTor.Shared
{
    public static class Logger
    {
        public static void LogException(Exception exception) => Logging.ApplicationLog.WriteError(exception);
    }
}

namespace Finkit.CyveTor.Shared.Helpers
{
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public static readonly ReadOnlyDictionary<TKey, TValue> Empty = new ReadOnlyDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());

        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }
    }

    public static class CollectionExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default(TValue);

        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
            => new ReadOnlyDictionary<TKey, TValue>(source.ToDictionary(keySelector, valueSelector));
    }

    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default(TValue);
    }
}
