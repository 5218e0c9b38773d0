using System;
using System.Collections.Generic;

namespace Syverio.Data
{
	public static class Extensions
	{
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
			{
				action(item);
			}
		}

		/// <summary>
		/// Consecutive arrays of size items; the last may be shorter.
		/// </summary>
		public static IEnumerable<T[]> Chunk<T>(this IEnumerable<T> source, int size)
		{
			var chunk = new List<T>(size);
			foreach (var item in source)
			{
				chunk.Add(item);
				if (chunk.Count == size)
				{
					yield return chunk.ToArray();
					chunk.Clear();
				}
			}
			if (chunk.Count > 0)
			{
				yield return chunk.ToArray();
			}
		}

		/// <summary>
		/// Each item with its index.
		/// </summary>
		public static IEnumerable<(T item, int index)> Enumerate<T>(this IEnumerable<T> source)
		{
			int index = 0;
			foreach (var item in source)
			{
				yield return (item, index++);
			}
		}
	}
}
