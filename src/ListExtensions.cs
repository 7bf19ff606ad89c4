/*
 * Removes and returns a list's first element, or default(T) when the list is empty, shifting every
 * later element down.
 */
using System.Collections.Generic;

namespace QuaraNo.Common
{
    public static class ListExtensions
    {
        public static T? PopFirstOrDefault<T>(this List<T> list)
        {
            if (list.Count == 0)
            {
                return default;
            }

            var first = list[0];
            list.RemoveAt(0);
            return first;
        }
    }
}
