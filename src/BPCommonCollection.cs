/*
 * Provides small in-memory helpers: a tree whose nodes also feed a flat list of the values added
 * beneath the root, a reflection reader for named properties, and key-sorted indexes for int,
 * DateTime, string and decimal keys. The indexes share one shape: AddCache appends IndexItem pairs
 * unsorted, Sort orders them and records the direction, and Find or FindAll binary-search with the
 * comparer chosen from that recorded direction. Sort must run after the last AddCache and before
 * any lookup, because a binary search on an unsorted or differently ordered list can miss keys
 * that are present.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
	/// <summary>
	/// AddRoot replaces Root and does not put its value in CacheList, so CacheList holds only
	/// values added through a node's AddNode, in call order.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Count={CacheList.Count}")]
	public class CommonCacheTree<T>
	{
		public TreeNode Root { get; set; }

		public void AddRoot(T obj)
		{
			Root = new TreeNode(obj);
		}

		/// <summary>
		/// The nested class has no link to its tree instance, which is why each AddNode takes the
		/// tree as a parameter.
		/// </summary>
		public class TreeNode
		{
			public T Node { get; set; }

			public List<TreeNode> Children { get; set; }
			public TreeNode(T obj)
			{
				Node = obj;
			}

			/// <summary>
			/// Children is created on first use, so a leaf's Children stays null rather than empty
			/// and tree walkers must check for null. The value is also appended to the given tree's
			/// CacheList, which is how the flat list tracks nodes at any depth.
			/// </summary>
			public void AddNode(CommonCacheTree<T> objTree, T obj)
			{
				if (Children == null)
					Children = new List<TreeNode>();
				Children.Add(new TreeNode(obj));
				objTree.CacheList.Add(obj);
			}
			/// <summary>
			/// Attaches an already built node, possibly with its own subtree, but only that node's
			/// value goes into CacheList; values already inside its Children are not added.
			/// </summary>
			public void AddNode(CommonCacheTree<T> objTree, TreeNode obj)
			{
				if (Children == null)
					Children = new List<TreeNode>();
				Children.Add(obj);
				objTree.CacheList.Add(obj.Node);
			}
		}

		public List<T> CacheList = new List<T>();
	}

	/// <summary>
	/// Properties are looked up on typeof(T), the type argument, not on the runtime type of the
	/// cached object, so a property declared only on a derived class is not found.
	/// </summary>
	public class ObjectHelper<T>
	{

		System.Type thisType;
		T Cache;

		// Constructor, expecting an object as a parameter.
		public ObjectHelper(T t)
		{

			thisType = typeof(T);
			Cache = t;
		}


		/// <summary>
		/// Returns null both when no public instance property has that name and when the property's
		/// value is null; the name match is case-sensitive.
		/// </summary>
		public object GetValue(string name)
		{
			var obj = thisType.GetProperty(name);
			if (obj != null)
				return obj.GetValue(Cache, null);

			return null;
		}

	}

	/// <summary>
	/// Lookups build a throwaway IndexItem with default(T) as its value just to carry the search
	/// key to the comparer.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Key={Key}")]
	public class IndexItem<TKet, T>
	{
		public TKet Key { get; set; }
		public T Cache { get; set; }
		public IndexItem(TKet key, T obj)
		{
			Key = key;
			Cache = obj;
		}
	}

	[System.Diagnostics.DebuggerDisplay("Count={Count}")]
	public class CacheIndexing<TKet, T>
	{
		public int Count { get { return Container.Count; } }
		public List<IndexItem<TKet, T>> Container { get; set; }
		/// <summary>
		/// Direction of the last Sort, read by Find and FindAll to pick the matching comparer; it
		/// starts false, so a list never sorted is searched as ascending.
		/// </summary>
		protected bool Descending;


		public CacheIndexing()
		{
			Container = new List<IndexItem<TKet, T>>();
		}
		/// <summary>
		/// Appends without keeping order; call Sort again after adding and before searching.
		/// </summary>
		public void AddCache(TKet key, T obj)
		{
			Container.Add(new IndexItem<TKet, T>(key, obj));
		}

		/// <summary>
		/// The base versions do nothing, return default(T) or return an empty list; the typed
		/// subclasses below override all three.
		/// </summary>
		public virtual void Sort(bool desc) { }
		public virtual T Find(TKet value)
		{
			return default(T);
		}
		public virtual List<T> FindAll(TKet value)
		{
			return new List<T>();
		}
	}
	[System.Diagnostics.DebuggerDisplay("Count={Count}")]
	public class IntCacheIndexing<T> : CacheIndexing<int, T>
	{
		public class CompareAsc : IComparer<IndexItem<int, T>>
		{
			public int Compare(IndexItem<int, T> objA, IndexItem<int, T> objB)
			{
				return objA.Key.CompareTo(objB.Key);
			}
		}
		public class CompareDesc : IComparer<IndexItem<int, T>>
		{
			public int Compare(IndexItem<int, T> objA, IndexItem<int, T> objB)
			{
				return objB.Key.CompareTo(objA.Key);
			}
		}
		public override void Sort(bool desc)
		{
			Descending = desc;
			if (desc)
				Container.Sort(new CompareDesc());
			else
				Container.Sort(new CompareAsc());
		}
		/// <summary>
		/// With duplicate keys BinarySearch returns any one of the equal entries, so which value
		/// comes back among several sharing a key is not fixed; a missing key gives default(T).
		/// </summary>
		public override T Find(int value)
		{
			var obj = new IndexItem<int, T>(value, default(T));
			var idx = Container.BinarySearch(obj, Descending ? new CompareDesc() : new CompareAsc());
			if (idx >= 0)
			{
				return Container[idx].Cache;
			}
			return default(T);
		}
		/// <summary>
		/// BinarySearch lands somewhere inside a run of equal keys, so the run is widened both ways
		/// from the hit. Example with ascending keys [1,3,3,3,5] and value 3 hitting index 2: the
		/// backward loop adds indices 2 and 1 and stops at key 1, then the forward loop adds 3 and
		/// stops at key 5, so results come in order 2,1,3, not list order.
		/// </summary>
		public override List<T> FindAll(int value)
		{
			var lst = new List<T>();
			var obj = new IndexItem<int, T>(value, default(T));
			var idx = Container.BinarySearch(obj, Descending ? new CompareDesc() : new CompareAsc());
			if (idx >= 0)
			{
				// i keeps the slot right after the hit so the forward scan starts there while idx
				// walks backwards.
				int i = idx + 1;
				do
				{
					lst.Add(Container[idx--].Cache);
					// Stops before reading index -1 when the run reaches the start of the list.
					if (idx < 0) break;
				} while (Container[idx].Key == value);

				while ((i < Count) && (Container[i].Key == value))
				{
					lst.Add(Container[i++].Cache);
				}
			}
			return lst;
		}
	}

	[System.Diagnostics.DebuggerDisplay("Count={Count}")]
	public class DateTimeCacheIndexing<T> : CacheIndexing<DateTime, T>
	{
		public class CompareAsc : IComparer<IndexItem<DateTime, T>>
		{
			public int Compare(IndexItem<DateTime, T> objA, IndexItem<DateTime, T> objB)
			{
				return objA.Key.CompareTo(objB.Key);
			}
		}
		public class CompareDesc : IComparer<IndexItem<DateTime, T>>
		{
			public int Compare(IndexItem<DateTime, T> objA, IndexItem<DateTime, T> objB)
			{
				return objB.Key.CompareTo(objA.Key);
			}
		}
		public override void Sort(bool desc)
		{
			Descending = desc;
			if (desc)
				Container.Sort(new CompareDesc());
			else
				Container.Sort(new CompareAsc());
		}
		/// <summary>
		/// Same search scheme as the int index; DateTime equality and CompareTo look only at ticks,
		/// so two values with different Kind but equal ticks are the same key.
		/// </summary>
		public override T Find(DateTime value)
		{
			var obj = new IndexItem<DateTime, T>(value, default(T));
			var idx = Container.BinarySearch(obj, Descending ? new CompareDesc() : new CompareAsc());
			if (idx >= 0)
			{
				return Container[idx].Cache;
			}
			return default(T);
		}
		public override List<T> FindAll(DateTime value)
		{
			var lst = new List<T>();
			var obj = new IndexItem<DateTime, T>(value, default(T));
			var idx = Container.BinarySearch(obj, Descending ? new CompareDesc() : new CompareAsc());
			if (idx >= 0)
			{
				int i = idx + 1;
				do
				{
					lst.Add(Container[idx--].Cache);
					if (idx < 0) break;
				} while (Container[idx].Key == value);

				while ((i < Count) && (Container[i].Key == value))
				{
					lst.Add(Container[i++].Cache);
				}
			}
			return lst;
		}
	}

	[System.Diagnostics.DebuggerDisplay("Count={Count}")]
	public class StringCacheIndexing<T> : CacheIndexing<string, T>
	{
		public class CompareAsc : IComparer<IndexItem<string, T>>
		{
			public int Compare(IndexItem<string, T> objA, IndexItem<string, T> objB)
			{
				return objA.Key.CompareTo(objB.Key);
			}
		}
		public class CompareDesc : IComparer<IndexItem<string, T>>
		{
			public int Compare(IndexItem<string, T> objA, IndexItem<string, T> objB)
			{
				return objB.Key.CompareTo(objA.Key);
			}
		}
		public override void Sort(bool desc)
		{
			Descending = desc;
			if (desc)
				Container.Sort(new CompareDesc());
			else
				Container.Sort(new CompareAsc());
		}
		public override T Find(string value)
		{
			var obj = new IndexItem<string, T>(value, default(T));
			var idx = Container.BinarySearch(obj, Descending ? new CompareDesc() : new CompareAsc());
			if (idx >= 0)
			{
				return Container[idx].Cache;
			}
			return default(T);
		}
		/// <summary>
		/// Equality here uses CompareTo rather than == so the scan agrees with the comparers, which
		/// use culture-sensitive string.CompareTo; strings that compare equal under the current
		/// culture are gathered together.
		/// </summary>
		public override List<T> FindAll(string value)
		{
			var lst = new List<T>();
			var obj = new IndexItem<string, T>(value, default(T));
			var idx = Container.BinarySearch(obj, Descending ? new CompareDesc() : new CompareAsc());
			if (idx >= 0)
			{
				int i = idx + 1;
				do
				{
					lst.Add(Container[idx--].Cache);
					if (idx < 0) break;
				} while (Container[idx].Key.CompareTo(value) == 0);

				while ((i < Count) && (Container[i].Key.CompareTo(value) == 0))
				{
					lst.Add(Container[i++].Cache);
				}
			}
			return lst;
		}
	}

	[System.Diagnostics.DebuggerDisplay("Count={Count}")]
	public class DecimalCacheIndexing<T> : CacheIndexing<decimal, T>
	{
		public class CompareAsc : IComparer<IndexItem<decimal, T>>
		{
			public int Compare(IndexItem<decimal, T> objA, IndexItem<decimal, T> objB)
			{
				return objA.Key.CompareTo(objB.Key);
			}
		}
		public class CompareDesc : IComparer<IndexItem<decimal, T>>
		{
			public int Compare(IndexItem<decimal, T> objA, IndexItem<decimal, T> objB)
			{
				return objB.Key.CompareTo(objA.Key);
			}
		}
		public override void Sort(bool desc)
		{
			Descending = desc;
			if (desc)
				Container.Sort(new CompareDesc());
			else
				Container.Sort(new CompareAsc());
		}
		public override T Find(decimal value)
		{
			var obj = new IndexItem<decimal, T>(value, default(T));
			var idx = Container.BinarySearch(obj, Descending ? new CompareDesc() : new CompareAsc());
			if (idx >= 0)
			{
				return Container[idx].Cache;
			}
			return default(T);
		}
		/// <summary>
		/// decimal equality ignores trailing zeros, so keys 1.0 and 1.00 count as the same key for
		/// both the sort and this scan.
		/// </summary>
		public override List<T> FindAll(decimal value)
		{
			var lst = new List<T>();
			var obj = new IndexItem<decimal, T>(value, default(T));
			var idx = Container.BinarySearch(obj, Descending ? new CompareDesc() : new CompareAsc());
			if (idx >= 0)
			{
				int i = idx + 1;
				do
				{
					lst.Add(Container[idx--].Cache);
					if (idx < 0) break;
				} while (Container[idx].Key == value);

				while ((i < Count) && (Container[i].Key == value))
				{
					lst.Add(Container[i++].Cache);
				}
			}
			return lst;

		}
	}

}
