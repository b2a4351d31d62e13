using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.SEM.Infrastructure
{
    public static class ListExtensions
    {
        /// <summary>
        /// Splits the list into runs of consecutive items that have the same key.
        /// </summary>
        public static List<List<T>> Split<T, TKey>(this List<T> list, Func<T, TKey> key)
        {
            var runs = new List<List<T>>();
            foreach (T item in list)
            {
                if (runs.Count == 0 || !EqualityComparer<TKey>.Default.Equals(key(runs.Last()[0]), key(item)))
                    runs.Add(new List<T>());
                runs.Last().Add(item);
            }
            return runs;
        }
    }
}
