using System;
using System.Collections.Generic;

namespace talnerex.Portal.Common.Utility
{
	/// <summary>
	/// Walks item trees (cart items, bookings, combined services and their children) depth first,
	/// each item before its children; a null list of items or children is an empty one.
	/// </summary>
	public static class Hierarchy
	{
		public static void Visit<T>(IEnumerable<T> items, Func<T, IEnumerable<T>> children, Action<T> action)
		{
			if (items == null)
				return;
			foreach (var item in items)
			{
				action(item);
				Visit(children(item), children, action);
			}
		}

		public static void PassThrougHierarchy<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children, Action<T> action)
		{
			Visit(items, children, action);
		}
	}
}
