using System;
using System.Collections.Generic;

// Compares items by one property (e.g. sorting scores by value), ascending or descending.
public class PropertyComparer<T, TKey> : IComparer<T>
{
	public enum SortMethod
	{
		Ascending,
		Descending
	}

	private readonly Func<T, TKey> _property;
	private readonly SortMethod _sortMethod;

	public PropertyComparer(Func<T, TKey> property, SortMethod sortMethod)
	{
		_property = property;
		_sortMethod = sortMethod;
	}

	public int Compare(T x, T y)
	{
		int result = Comparer<TKey>.Default.Compare(_property(x), _property(y));
		return _sortMethod == SortMethod.Descending ? -result : result;
	}
}
