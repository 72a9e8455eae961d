/*
 * A list backed by an array that is rebuilt at its exact size on every add or remove. It stays
 * null when empty, so Count, Contains and the indexer treat null as an empty list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CList<T>
{
	private T[] array;
	
	public CList()
	{
		array = null;
	}
	
	public void Add(T item)
	{
		if(array != null)
		{
			// Every Add copies the whole array into a new one a single slot longer, so each call
			// costs time in proportion to Count.
			T[] newArray = new T[array.GetLength(0) + 1];
		
			for (int Index = 0; Index < array.GetLength(0); Index++)
			{
				newArray[Index] = array[Index];
			}
		
			newArray[array.GetLength(0)] = item;
		
			array = newArray;
		}
		else
		{
			array = new T[1];
			array[0] = item;
		}
		
	}
	
	public void AddRange(T[] items)
	{
		if(array != null)
		{	
			T[] newArray = new T[array.GetLength(0) + items.GetLength(0)];
			for (int Index = 0; Index < array.GetLength(0); Index++)
			{
				newArray[Index] = array[Index];
			}
		
			for (int Index = 0; Index < items.GetLength(0); Index++)
			{
				newArray[Index + array.GetLength(0)] = items[Index];
			}
		
			array = newArray;
		}
		else
		{
			array = new T[items.GetLength(0)];
			for (int Index = 0; Index < items.GetLength(0); Index++)
			{
				array[Index] = items[Index];
			}
		}
	}
	
	public void AddRange(CList<T> items)
	{
		if(array != null)
		{	
			T[] newArray = new T[array.GetLength(0) + items.Count];
			for (int Index = 0; Index < array.GetLength(0); Index++)
			{
				newArray[Index] = array[Index];
			}
		
			for (int Index = 0; Index < items.Count; Index++)
			{
				newArray[Index + array.GetLength(0)] = items[Index];
			}
		
			array = newArray;
		}
		else
		{
			array = new T[items.Count];
			for (int Index = 0; Index < items.Count; Index++)
			{
				array[Index] = items[Index];
			}
		}
	}
	
	public void AddRange(Dictionary<T, GameObject>.KeyCollection keyCollection)
	{
		// The keys are first copied into an array so that the array overload of AddRange can be
		// reused.
		T[] keyArray = new T[keyCollection.Count];
		
		int i = 0;
		foreach (T key in keyCollection)
		{
			keyArray[i] = key;
			++i;
		}
		
		AddRange(keyArray);
	}
	
	public void Remove( T item )
	{
		if( array == null || array.GetLength(0) == 0 )
		{
			return;
		}
		bool foundItem = false;
		// Builds the result one slot shorter, expecting exactly one match to be dropped.
		T[] newArray = new T[array.GetLength(0) - 1];
		
		int index = 0;
		for (int Index = 0; Index < array.GetLength(0); Index++)
		{
			bool addItem = false;
			// Only the first equal element is dropped; later duplicates stay in the list.
			if( array[Index].Equals(item) && foundItem == false )
			{
				foundItem = true;
				addItem = true;
			}
			else
			{
				// If nothing has matched by the time the new array is full, the item is not in the
				// list, and stopping here avoids writing past the end.
				if( index == newArray.GetLength(0) )
				{
					break;
				}
			}
			
			if(addItem == false)
			{
				newArray[index] = array[Index];
				index++;
			}
		}
	
		// When nothing matched, the original array is kept unchanged.
		if(foundItem == true)
		{
			array = newArray;
		}
	}
	
	public bool Contains( T item )
	{
		if( array == null )
		{
			return false;
		}
		for (int Index = 0; Index < array.GetLength(0); Index++)
		{
			if( array[Index].Equals(item) == true )
			{
				return true;
			}
		}
		return false;
	}
	
	public T[] GetRange( int startIndex, int numElements )
	{
		if( array == null || numElements <= 0 || startIndex >= array.GetLength(0))
		{
			return null;
		}
		
		// Clamps the length to what is left; for example, with Count 5, GetRange(3, 10) returns 2
		// elements.
		int elementsInSegment = Mathf.Min(numElements, array.GetLength(0) - startIndex);
		
		T[] newArray = new T[elementsInSegment];
		for(int i = 0; i < elementsInSegment; ++i)
		{
			newArray[i] = array[startIndex + i];
		}
		
		return newArray;
		
	}
	
	public T this [int key]
	{
		get
		{
			// Reading from an empty list returns default(T) for any index instead of throwing.
			if( array == null )
			{
				return default(T);
			}
			return array[key];
		}
		set
		{
			// Writing to an empty list is silently ignored.
			if( array != null )
			{
				array[key] = value;
			}
		}
	}
	
	public int Count
	{ 	
		get
		{ 
			if( array == null )
			{
				return 0;
			}
			return array.GetLength(0); 
		} 
	}
	
	public void Sort()
	{
		if( array == null )
		{
			return;
		}
		Array.Sort(array);
	}
	
	public void Clear()
	{
		array = null;
	}
}
