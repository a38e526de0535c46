// List helpers: take the first element, shallow copy.
using System.Collections.Generic;

public static class ListExtensions
{
	//-------------------------------------------------------------
	// Removes and returns the first element.
	public static T Unshift<T>(this List<T> list)
	{
		T first = list[0];
		list.RemoveAt(0);
		return first;
	}

	//-------------------------------------------------------------
	public static List<T> CopyAll<T>(this List<T> list)
	{
		return new List<T>(list);
	}
}
