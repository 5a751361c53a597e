namespace ZenteNix.Collections
{
    using System.Collections.Generic;

    public static class CollectionExtensions
    {
        /// <summary>
        /// The value stored under key (a stored null included), or defaultValue when the key is absent.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
        {
            TValue value;
            return dict.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string StringJoin(this IEnumerable<string> source, string separator)
        {
            return string.Join(separator, source);
        }
    }
}
