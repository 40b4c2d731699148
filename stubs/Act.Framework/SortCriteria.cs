// Stand-in for the CRM's data-access assemblies, written from the callers in 001_ObriNia and
// 002_ObriNia: the sort order of record lists.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.ComponentModel;

namespace Act.Shared.Collections
{
	/// <summary>
	/// Orders records by a field's value.
	/// </summary>
	public class SortCriteria
	{
		private readonly DBFieldDescriptor field;
		private readonly ListSortDirection direction;

		/// <summary>
		/// Orders by the field's value in the direction given.
		/// </summary>
		public SortCriteria(DBFieldDescriptor field, ListSortDirection direction)
		{
			this.field = field;
			this.direction = direction;
		}

		/// <summary>
		/// Orders the records by each criterion in turn; without criteria, they keep their order.
		/// </summary>
		internal static List<T> Sort<T>(IEnumerable<T> records, IEnumerable<SortCriteria> criteria)
		{
			IOrderedEnumerable<T> ordered = records.OrderBy(r => 0);
			IComparer<object> comparer = Comparer<object>.Create(Comparer.DefaultInvariant.Compare);
			foreach (SortCriteria criterion in criteria ?? Enumerable.Empty<SortCriteria>())
			{
				SortCriteria c = criterion;
				ordered = c.direction == ListSortDirection.Ascending
					? ordered.ThenBy(r => c.field.GetValue(r), comparer)
					: ordered.ThenByDescending(r => c.field.GetValue(r), comparer);
			}
			return ordered.ToList();
		}
	}
}
