/*
 * Holds items in insertion order and trims them in batches, then lets a predicate walk them
 * starting from the oldest or the newest. Each walk returns how many items it visited, and a
 * callback that returns false stops it.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
	public class LimitSizeContainer<T>
	{
		int MaxItems;
		int LimitSize;

		public int Count { get { return Container.Count; } }
		
		List<T> Container;

		/// <summary>
		/// The extra room defaults to a quarter of max; for example, 100 gives 25.
		/// </summary>
		public LimitSizeContainer(int max) : this(max, max/4)
		{}

		public LimitSizeContainer(int max, int Limit)
		{
			MaxItems = max;
			LimitSize = Limit;
			Container = new List<T>();
		}

		public void Clear()
		{
			Container.Clear();
		}

		public void Add(T item)
		{
			Container.Add( item);
			// Trimming waits until the count reaches MaxItems + LimitSize (125 in the example
			// above), so the list is not rebuilt on every add. The list is then replaced by what
			// Utils.GetListLastRange returns for MaxItems.
			if (Container.Count < MaxItems + LimitSize) return;

			Container = Utils.GetListLastRange<T>(Container, MaxItems);
		}

		public int NavigatorObjects(Predicate<T> callback)
		{
			return NavigatorObjects(0, 0, callback);
		}

		public int NavigatorObjects(int start, int total, Predicate<T> callback)
		{
			int Result = 0;
			// A total of 0, or a range running past the end, walks to the last item. The count
			// includes the item whose callback returned false, and a callback exception moves on
			// to the next item.
			int End = start+total;
			
			if (total == 0 || End > Container.Count) 
				End = Container.Count;
			
			try
			{
				for (int i = start; i < End; i++)
				{
					T obj = Container[i];
					Result++;
					try
					{
						if (callback(obj) == false)
							break;
					}
					catch (Exception) { }
				}
			}
			catch (Exception) { }
			
			return Result;
		}

		public int ReverseNavigatorObjects(Predicate<T> callback)
		{
			return ReverseNavigatorObjects(0, callback);
		}

		public int ReverseNavigatorObjects(int total, Predicate<T> callback)
		{
			int Result = 0;
			
			try
			{
				for (int i = Container.Count-1; i >=0; i--)
				{
					T obj = Container[i];
					Result = Result + 1;
					try
					{
						if (callback(obj) == false)
							break;
					}
					catch (Exception ) { }
			
					// A total of 0 visits every item. For example, 10 items with a total of 3
					// visits indices 9, 8 and 7 and returns 3.
					if (total > 0 && Result >= total)
						break;
				}
			}
			catch (Exception) { }
			return Result;
		}

	}//end of class

}//end of namespace
