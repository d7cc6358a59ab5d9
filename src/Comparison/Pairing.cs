using System;
using System.Collections.Generic;
using System.Linq;

namespace Comparison.Comparers
{
    internal static class Pairing
    {
        /// <summary>
        /// Pairs the items of x and y with equal keys, in order: the first x with a key takes the
        /// first y with that key, the second the second. An unmatched item is paired with null.
        /// </summary>
        public static List<Tuple<T, T>> Pair<T, TKey>(IEnumerable<T> x, IEnumerable<T> y, Func<T, TKey> key) where T : class
        {
            var yByKey = y.GroupBy(key).ToDictionary(g => g.Key, g => new Queue<T>(g));
            var pairs = new List<Tuple<T, T>>();
            foreach (var xItem in x)
            {
                var match = yByKey.TryGetValue(key(xItem), out var yItems) && yItems.Count > 0 ? yItems.Dequeue() : null;
                pairs.Add(Tuple.Create(xItem, match));
            }

            pairs.AddRange(yByKey.Values.SelectMany(q => q).Select(yItem => Tuple.Create((T)null, yItem)));
            return pairs;
        }
    }
}
