/*
 * Keeps an in-memory keyword index: each entry pairs a keyword with a list of IDs, and every
 * ordering, prefix and containment test goes through the ISearchComparable methods with IndexID
 * passed in, so one keyword type can be compared differently per index. Entries arrive unsorted
 * through AddItem; Sort, SortAndDeduce or GetSortAndDeduce must order them before any
 * binary-search lookup, and the deduplicating forms merge equal keywords into one ID list.
 * UpdateItem keeps later additions in a side dictionary instead of inserting into the sorted list,
 * and LoadObjectList adds matching pending items ahead of indexed results so lookups see them
 * without a re-sort.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace MelraBex
{
	/// <summary>
	/// Any value other than these three matches nothing in LoadObjectList and CombinUpdateItem,
	/// leaving the result list unchanged.
	/// </summary>
	public class INDEXMATCHTYPE
	{
		public const int EXACTMATCH = 0;
		public const int STARTMATCH = 1;
		public const int PARTIALMATCH = 2;
	}
	
	public class MemoryCacheIndex<K, T> : List<MemoryCacheIndexEntry<K, T>>

		where K : ISearchComparable<K>
		where T : ISearchComparable<T>
	{
		public byte IndexID { get; set; }

		/// <summary>
		/// Pending keyword-to-value pairs from UpdateItem, created on first use; its keys use K's
		/// default equality, not CompareTo with IndexID.
		/// </summary>
		Dictionary<K, T> m_NewUpdateItems;
		/// <summary>
		/// base(2000) only presizes the list capacity; the index starts empty.
		/// </summary>
		public MemoryCacheIndex(byte id) :
			base(2000)
		{
			IndexID = id;
		}

		public class IndexCompareExactMatch<M, N> : IComparer<MemoryCacheIndexEntry<M, N>>
			where M : ISearchComparable<M>
			where N : ISearchComparable<N>
		{
			public byte IndexID { get; set; }
			
			public IndexCompareExactMatch(byte id)
			{
				IndexID = id;
			}

			public int Compare(MemoryCacheIndexEntry<M, N> objA, MemoryCacheIndexEntry<M, N> objB)
			{
				return objA.Keyword.CompareTo(objB.Keyword, IndexID);
			}
		}

		public class IndexCompareStartMatch<M, N> : IComparer<MemoryCacheIndexEntry<M, N>>
			where M : ISearchComparable<M>
			where N : ISearchComparable<N>
		{
			public byte IndexID { get; set; }
			public IndexCompareStartMatch(byte id)
			{
				IndexID = id;
			}

			/// <summary>
			/// Counts as equal when objA's keyword begins with objB's; when the stored entry is
			/// objA and the search entry objB, a binary search stops at any one entry with that
			/// prefix, not necessarily the first.
			/// </summary>
			public int Compare(MemoryCacheIndexEntry<M, N> objA, MemoryCacheIndexEntry<M, N> objB)
			{
				if (objA.Keyword.StartsWith(objB.Keyword, IndexID))
					return 0;
				return objA.Keyword.CompareTo(objB.Keyword, IndexID);
			}
		}

		public class IndexSortCompare<M, N> : IComparer<MemoryCacheIndexEntry<M, N>>
			where M : ISearchComparable<M>
			where N : ISearchComparable<N>
		{
			public byte IndexID { get; set; }
			public IndexSortCompare(byte id)
			{
				IndexID = id;
			}

			public int Compare(MemoryCacheIndexEntry<M, N> objA, MemoryCacheIndexEntry<M, N> objB)
			{
				return objA.Keyword.CompareTo(objB.Keyword, IndexID);
			}
		}
		
		/// <summary>
		/// Returns the exact-match position, or the negative complement of the insertion point as
		/// List.BinarySearch does; the list must already be sorted with the same IndexID.
		/// </summary>
		public virtual int FindKeyword(K word)
		{
			var obj = new MemoryCacheIndexEntry<K, T>(word);
			return BinarySearch(obj, new IndexCompareExactMatch<K, T>(IndexID));
		}
		public virtual MemoryCacheIndexEntry<K, T> FindObject(K word)
		{
			var obj = new MemoryCacheIndexEntry<K, T>(word);
			var index = BinarySearch(obj, new IndexCompareExactMatch<K, T>(IndexID));
			if (index < 0)
				return null;
			return this[index];
		}
		public void Sort()
		{
			this.Sort(new IndexSortCompare<K, T>(IndexID));
		}
		public virtual bool IsMatch(K word)
		{
			return IsBeginningMatch(word);
		}

		public bool IsBeginningMatch(K word)
		{
			var obj = new MemoryCacheIndexEntry<K, T>(word);
			var index = BinarySearch(obj, new IndexCompareStartMatch<K, T>(IndexID));

			if (index < 0)
				return false;
			return true;
		}

		public MemoryCacheIndexEntry<K, T> GetIndexEntry(K word)
		{
			var obj = new MemoryCacheIndexEntry<K, T>(word);
			var index = BinarySearch(obj, new IndexCompareStartMatch<K, T>(IndexID));

			if (index < 0)
				return null;
			return this[index];
		}

		public bool IsExactMatch(K word)
		{
			var obj = new MemoryCacheIndexEntry<K, T>(word);
			var index = BinarySearch(obj, new IndexCompareExactMatch<K, T>(IndexID));

			if (index < 0)
				return false;
			return true;
		}

		/// <summary>
		/// Keywords that IsEmpty reports empty for this IndexID are dropped; new entries go to the
		/// end, so the list is unsorted until a sort method runs.
		/// </summary>
		public virtual void AddItem(K word, T index)
		{
			if (word.IsEmpty(IndexID)) 
				return;
			Add(new MemoryCacheIndexEntry<K, T>(word, index, IndexID));
		}
		public virtual void UpdateItem(K newKey, T index)
		{
			try
			{
				if (newKey.IsEmpty(IndexID)) 
					return;

				if (m_NewUpdateItems == null)
					m_NewUpdateItems = new Dictionary<K, T>();
				// Dictionary.Add throws for a key already pending and the catch swallows it, so a
				// second update for the same key is ignored and the first value kept.
				m_NewUpdateItems.Add(newKey, index);
			}
			catch (Exception)
			{

			}
		}

		public virtual void RemoveEntry(K oldKey, T index)
		{
			// Iterates a copy because removing from the dictionary while enumerating it would
			// throw; a pair is removed only when its key (under IndexID) and its value (under
			// comparison id 0) both match.
			if (m_NewUpdateItems != null)
				foreach (var item in new List<KeyValuePair<K, T>>(m_NewUpdateItems))
					if (item.Key.CompareTo(oldKey, IndexID) == 0 && item.Value.CompareTo(index, 0) == 0)
						m_NewUpdateItems.Remove(item.Key);
			var objOld = new MemoryCacheIndexEntry<K, T>(oldKey);
			var cmp = new IndexCompareExactMatch<K, T>(IndexID);
			var index1 = BinarySearch(objOld, cmp);
			if (index1 < 0)
				return;
			// Only the ID is taken from the entry; this method does not remove the entry itself
			// from the list.
			this[index1].RemoveEntry(index);
		}

		/// <summary>
		/// Sorts this list in place and builds a new index with one entry per distinct keyword. The
		/// new list holds the same entry objects, and AddIndex merges duplicates' IDs into them, so
		/// this list's first entry of each run gains those IDs too. An exception ends the merge and
		/// returns what was built so far.
		/// </summary>
		public virtual MemoryCacheIndex<K, T> GetSortAndDeduce()
		{
			var list = new MemoryCacheIndex<K, T>(IndexID);
			try
			{
				if (Count < 1)
					return list;

				Sort(new IndexSortCompare<K, T>(IndexID));
				var indexfrom = 1;
				MemoryCacheIndexEntry<K, T> Item;
				var PrevItem = this[0];
				list.Add(PrevItem);
				while (indexfrom < Count)
				{
					Item = this[indexfrom++];
					if (Item.CompareTo(PrevItem, IndexID) == 0)
					{
						PrevItem.AddIndex(Item.IDList);
					}
					else
					{
						PrevItem = Item;
						list.Add(PrevItem);
					}
				}
			}
			catch (Exception)
			{

			}
			return list;
		}

		public virtual void SortAndDeduce()
		{
			try
			{
				if (Count < 2)
					return;
				Sort(new IndexSortCompare<K, T>(IndexID));
				var indexfrom = 1;
				MemoryCacheIndexEntry<K, T> Item;
				var PrevItem = this[0];
				while (indexfrom < Count)
				{
					Item = this[indexfrom];
					if (Item.CompareTo(PrevItem, IndexID) == 0)
					{
						PrevItem.AddIndex(Item.IDList);
						// RemoveAt shifts the next entry into indexfrom, so the index is not
						// advanced; for keys a, a, b the second a merges into the first and is
						// removed, then b sits at 1 and becomes PrevItem.
						RemoveAt(indexfrom);
					}
					else
					{
						PrevItem = Item;
						indexfrom++;
					}
				}
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Returns the entry's own Count, not a count taken from listA.
		/// </summary>
		public static int CombinObjectList(MemoryCacheList<T> listA, MemoryCacheIndexEntry<K, T> indexitem)
		{
			foreach (var item in indexitem.IDList)
				listA.Add(item);
			
			return indexitem.Count;
		}

		public MemoryCacheList<T> GetObjectList(K strKey)
		{
			return GetObjectList(strKey, INDEXMATCHTYPE.EXACTMATCH);
		}

		public MemoryCacheList<T> GetObjectList(List<K> ketwordlist, int matchtype)
		{
			var lst = new MemoryCacheList<T>();
			foreach (var word in ketwordlist)
			{
				LoadObjectList(lst, (K)word, matchtype);
			}
			return lst;
		}
		
		public MemoryCacheList<T> GetObjectList(K strKey, int matchtype)
		{
			var lst = new MemoryCacheList<T>();
			LoadObjectList(lst, strKey, matchtype);
			return lst;
		}
		/// <summary>
		/// Pending updates are appended first but not counted; the return value counts only indexed
		/// entries passed to CombinObjectList.
		/// </summary>
		public int LoadObjectList(MemoryCacheList<T> list, K strKey, int matchtype)
		{
			int count = 0;
			var obj = new MemoryCacheIndexEntry<K, T>(strKey);
			CombinUpdateItem(list, strKey, matchtype);
			if (matchtype == INDEXMATCHTYPE.EXACTMATCH)
			{
				var index = BinarySearch(obj, new IndexCompareExactMatch<K, T>(IndexID));
				if (index < 0)
					return count;

				count += CombinObjectList(list, this[index]);
			}
			else if (matchtype == INDEXMATCHTYPE.STARTMATCH)
			{
				var index = BinarySearch(obj, new IndexCompareStartMatch<K, T>(IndexID));
				if (index < 0)
					return count;

				count += CombinObjectList(list, this[index]);
				// Sorting keeps every keyword with this prefix adjacent, so the scan walks
				// forward, then backward from the hit, stopping each way at the first keyword
				// without the prefix.
				var i1 = index + 1;
				while (i1 < Count)
				{
					obj = this[i1++];
					if (!(obj.Keyword.StartsWith(strKey, IndexID)))
						break;
					count += CombinObjectList(list, obj);
				}
				i1 = index - 1;
				while (i1 >= 0)
				{
					obj = this[i1--];
					if (!(obj.Keyword.StartsWith(strKey, IndexID)))
						break;
					count += CombinObjectList(list, obj);
				}
			}
			else if (matchtype == INDEXMATCHTYPE.PARTIALMATCH)
			{
				//partialmatch just as contains.
				foreach (var obj1 in this)
				{
					// This mode reads every entry, so it does not depend on the list being sorted.
					if (obj1.Keyword.Contains(strKey, IndexID))
						count += CombinObjectList(list, obj1);
				}
			}

			return count;
		}

		/// <summary>
		/// Checks every pending pair on each lookup, using the same per-mode test as the
		/// sorted-list search.
		/// </summary>
		public virtual void CombinUpdateItem(MemoryCacheList<T> list, K strKey, int matchtype)
		{
			if (m_NewUpdateItems == null)
				return;
			foreach (var item in m_NewUpdateItems)
			{
				if (matchtype == INDEXMATCHTYPE.EXACTMATCH && item.Key.CompareTo(strKey, IndexID) == 0
					|| matchtype == INDEXMATCHTYPE.STARTMATCH && item.Key.StartsWith(strKey, IndexID)
					|| matchtype == INDEXMATCHTYPE.PARTIALMATCH && item.Key.Contains(strKey, IndexID))
					list.Add(item.Value);
			}
		}
	}
}
