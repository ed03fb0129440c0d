/*
 * Enumeration helpers. Empty returns a zero-length array. LazyEach calls fn on each item only as
 * the result is enumerated, and again on every re-enumeration. Both Each overloads run fn at once;
 * the second also passes a zero-based index.
 */
using System;
using System.Collections.Generic;

namespace RSG.Promises
{
	public static class EnumerableExt
	{
		public static IEnumerable<T> Empty<T>() {
			return new T[0];
		}

		public static IEnumerable<T> LazyEach<T>(this IEnumerable<T> source, Action<T> fn)
		{
			foreach (var item in source)
			{
				fn(item);
				yield return item;
			}
		}

		public static void Each<T>(this IEnumerable<T> source, Action<T> fn)
		{
			foreach (var item in source)
			{
				fn(item);
			}
		}

		public static void Each<T>(this IEnumerable<T> source, Action<T, int> fn)
		{
			int i = 0;
			foreach (var item in source)
			{
				fn(item, i);
				++i;
			}
		}
	}
}
