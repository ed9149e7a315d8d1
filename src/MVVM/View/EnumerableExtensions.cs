/*
 * Runs an action on each element of a sequence that passes a filter, checking every argument for
 * null before any element is read.
 */
namespace medicine.MVVM.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExtensions
    {
        public static void SetAll<T>(this IEnumerable<T> source, Func<T, bool> predicate, Action<T> setter)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            if (setter == null) throw new ArgumentNullException(nameof(setter));

            // The filter is lazy, so each item's predicate check and setter call alternate, and
            // setter side effects can change later checks.
            foreach (var item in source.Where(predicate))
            {
                setter(item);
            }
        }
    }
}
