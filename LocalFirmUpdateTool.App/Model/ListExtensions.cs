using System.Collections.Generic;

namespace LocalFirmUpdateTool.App.Model
{
	public static class ListExtensions
	{
		/// <summary>
		/// Peeks the top item of the stack.
		/// </summary>
		public static T Peek<T>(this IList<T> self)
		{
			return self[0];
		}

		public static T Pop<T>(this IList<T> self)
		{
			var item = self[0];
			self.RemoveAt(0);
			return item;
		}

		/// <summary>
		/// Pushes an item onto the stack.
		/// </summary>
		public static void Push<T>(this IList<T> self, T item)
		{
			self.Insert(0, item);
		}
	}
}
