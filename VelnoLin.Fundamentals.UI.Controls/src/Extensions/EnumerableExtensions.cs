/*
 * Runs an action on each item of a sequence in enumeration order; the second overload also passes
 * a running index.
 */
using System;
using System.Collections.Generic;

namespace VelnoLin.Fundamentals.UI.Controls.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // The sequence is enumerated once, and an exception thrown by the action ends the
            // loop, leaving later items unvisited.
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Also passes each item's position, counted from 0.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            var index = 0;
            foreach (var item in source)
            {
                action(item, index++);
            }
        }
    }
}
