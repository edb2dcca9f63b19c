using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZenviNia.STEP
{
	/// <summary>
	/// An unordered collection attribute: an item is held once. Changes are announced through
	/// CollectionChanged, which entities use to keep inverse attributes.
	/// </summary>
	[Serializable]
	public class SET<T> : ObservableCollection<T>
	{
		public SET() : base() { }
		public SET(IEnumerable<T> items) : base() { AddRange(items); }
		/// <summary>Adds the item unless it is held already; false when it was.</summary>
		public bool AddItem(T item)
		{
			if (Contains(item))
				return false;
			Add(item);
			return true;
		}
		protected override void InsertItem(int index, T item)
		{
			if (!Contains(item))
				base.InsertItem(index, item);
		}
		public void AddRange(IEnumerable<T> items)
		{
			foreach (T item in items.ToList())
				Add(item);
		}
		public List<U> ConvertAll<U>(Converter<T, U> converter) { return this.Select(x => converter(x)).ToList(); }
	}

	/// <summary>An ordered collection attribute; changes are announced through CollectionChanged.</summary>
	[Serializable]
	public class LIST<T> : ObservableCollection<T>
	{
		public LIST() : base() { }
		public LIST(IEnumerable<T> items) : base() { AddRange(items); }
		public void AddRange(IEnumerable<T> items)
		{
			foreach (T item in items.ToList())
				Add(item);
		}
		public List<U> ConvertAll<U>(Converter<T, U> converter) { return this.Select(x => converter(x)).ToList(); }
	}
}
