/*
 * Keeps an inverted index from keywords to ids as a list of StringIndexItem entries, compared by
 * ordinal keyword order so that binary searches can find exact and prefix matches. Entries come in
 * through AddItem; SortAndDeduce or GetSortAndDeduce then sort the list and fold the ids of equal
 * keywords into one entry, and the binary searches rely on that sorted order. UpdateItem adds
 * later ids to an existing entry, or to a lock-guarded pending dictionary when the keyword is not
 * in the list. The lookups copy ids from matching list entries and then from matching pending
 * entries into a MemoryCacheList, with no duplicate filtering of their own. Serialization writes
 * only the name and the list entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
namespace MelraBex
{
	/// <summary>
	/// 字符串关键词索引缓存。
	/// 该类在内存中维护一个有序列表，快速从大量数据中查找到匹配记录列表。
	/// </summary>
	[Serializable]
	public class MemoryCacheStringIndex<T> : SerialObjectList<StringIndexItem<T>>, ISerializable where T : ISearchComparable<T>
	{
		/// <summary>
		/// 新产生的交易项列表。
		/// 当要更新交易项的时候，当实体类型和交易类型都相同情况下，查到的时该实体类型的队列。
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		Dictionary<String, StringIndexItem<T>> m_NewUpdateItems;

		/// <summary>
		/// 新增索引项的同步对象
		/// </summary>
		private readonly object m_UpdateLock = new object();

		/// <summary>
		/// 索引名称
		/// </summary>
		public string IndexName
		{
			get;
			set;
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public MemoryCacheStringIndex()
		{
			// The parameterless constructor is the one XmlSerializer uses in
			// StringIndexItem.RestoreCacheFromFile, so a restored index starts with this name
			// unless the XML sets IndexName.
			IndexName = "UNKNOW";
		}


		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="name"></param>
		public MemoryCacheStringIndex(string name)
		{
			IndexName = name;
		}


		/// <summary>
		/// 在存储区内搜索特定的实体的索引表项，使用二分法查找。
		/// </summary>
		/// <param name="word">查找的关键词</param>
		/// <returns>返回索引表项的位置</returns>
		public virtual int FindKeyword(string word)
		{
			// With no comparer given, the search uses StringIndexItem.CompareTo, which compares
			// keywords ordinally. A negative result means the word is absent, and the result only
			// holds while the list is sorted in that same order.
			StringIndexItem<T> item = new StringIndexItem<T>(word);
			//获得项的索引值
			return ObjList.BinarySearch(item);
		}

		/// <summary>
		/// 测试是否已经存在相应的实体关键字的倒排索引实体
		/// 与初始化匹配相同
		/// </summary>
		/// <param name="word">关键字</param>
		/// <returns>如果存在，返回真，否则返回假</returns>
		/// 
		public virtual bool IsMatch(string word)
		{
			// Here IsMatch means the prefix test of IsBeginningMatch; derived classes may override
			// it.
			return IsBeginningMatch(word);
		}


		/// <summary>
		/// 测试是否已经存在相应的实体关键字的倒排索引实体
		/// </summary>
		/// <param name="word">关键字</param>
		/// <returns>如果存在，返回真，否则返回假</returns>
		/// <remarks>开头匹配</remarks>
		public bool IsBeginningMatch(string word)
		{
			StringIndexItem<T> item = new StringIndexItem<T>(word);
			// The prefix comparer returns 0 once the list entry's keyword, its first argument,
			// starts with word, so a search for "ab" succeeds on an entry "abc". Keywords sharing
			// a prefix sit together in ordinal order, which lets the binary search land inside
			// that block.
			int idx = ObjList.BinarySearch(item, new IndexCompareStartMatch<T>());
			if (idx < 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 用关键字查找索引表项
		/// </summary>
		/// <param name="word">关键词</param>
		/// <returns>如果找到，返回索引表项，否则返回空</returns>
		public StringIndexItem<T> GetIndexEntry(string word)
		{
			StringIndexItem<T> item = new StringIndexItem<T>(word);
			// The exact comparer equals CompareTo, so this returns the entry whose keyword equals
			// word ordinally; UpdateItem and RemoveEntry use it to reach an existing entry.
			int idx = ObjList.BinarySearch(item, new IndexCompareExactMatch<T>());
			if (idx < 0)
			{
				return null;
			}
			else
			{
				return this[idx];
			}
		}

		/// <summary>
		/// 测试是否已经存在相应的实体关键字的倒排索引实体
		/// </summary>
		/// <param name="word">关键字</param>
		/// <returns>如果存在，返回真，否则返回假</returns>
		/// <remarks>完全匹配</remarks>
		public bool IsExactMatch(string word)
		{
			StringIndexItem<T> item = new StringIndexItem<T>(word);
			int idx = ObjList.BinarySearch(item, new IndexCompareExactMatch<T>());
			if (idx < 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 将新索引添加到索引数组中。索引数组是倒排的表
		/// </summary>
		/// <param name="word">索引的名称</param>
		/// <param name="index">索引</param>
		/// <remarks>按照字符序排列</remarks>
		public virtual void AddItem(string word, T index)
		{
			// Null or empty keywords are dropped silently, so no entry added here has a null
			// Keyword for the StartsWith and Contains scans in LoadObjectList.
			if (String.IsNullOrEmpty(word))
			{
				return;
			}

			AddByOrder(new StringIndexItem<T>(word, index));
		}

		/// <summary>
		/// 将索引项排序，并去掉重复的项。
		/// 并返回新集合。
		/// </summary>
		/// <remarks>删除重复之后应该减少索引列表</remarks>
		/// <returns></returns>
		public virtual MemoryCacheStringIndex<T> GetSortAndDeduce()
		{
			// The result keeps this index's name. A Count below 2 needs no merging: zero entries
			// give an empty copy, and one entry is copied as is.
			MemoryCacheStringIndex<T> newlist = new MemoryCacheStringIndex<T>(IndexName);
			try
			{
				if (Count < 2)
				{
					if (Count == 1)
					{
						newlist.AddByOrder(this[0]);
					}
					return newlist;
				}

				// Sorts this index in place before copying, so the caller's own list is also
				// reordered; equal keywords become neighbours, which the single pass below needs.
				Sort();
				int i = 1;

				StringIndexItem<T> item;

				StringIndexItem<T> lastItem = this[0];
				newlist.AddByOrder(lastItem);
				while (i < Count)
				{
					item = this[i++];

					// lastItem is the same object that was added to newlist and still sits in this
					// list, so merging ids into it changes both. For example, a(1), a(2), b(3)
					// gives newlist a(1,2), b(3).
					if (item.CompareTo(lastItem) == 0)
					{
						//重复的,合并索引
						lastItem.AddIndex(item.IDList);
					}
					else
					{
						lastItem = item;
						newlist.AddByOrder(lastItem);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception ends the pass, and the partial copy built so far is still
				// returned.
				Debug.WriteLine(ex.Message);
			}
			return newlist;
		}

		/// <summary>
		/// 将索引项排序，并去掉重复的项
		/// </summary>
		/// <remarks>删除重复之后应该减少索引列表</remarks>
		public virtual void SortAndDeduce()
		{
			try
			{
				if (Count < 2)
				{
					return;
				}

				Sort();
				int i = 1;

				StringIndexItem<T> item;

				StringIndexItem<T> lastItem = this[0];
				// i advances only on a new keyword, because RemoveAt shifts the next entry into
				// slot i. For example, a,a,a,b: two removals at i=1, then b becomes lastItem and i
				// moves to 2, leaving a with all three id lists merged, followed by b.
				while (i < Count)
				{
					item = this[i];

					if (item.CompareTo(lastItem) == 0)
					{
						//重复的,合并索引
						lastItem.AddIndex(item.IDList);
						RemoveAt(i);
					}
					else
					{
						lastItem = item;
						i++;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors only reach the debug output, and the list may be left partly merged.
				Debug.WriteLine(ex.Message);
			}
		}


		/// <summary>
		/// 联合两个关键字的索引号队列为一个实体索引号队列
		/// </summary>
		/// <param name="listA">一个实体的索引号队列，联合后的实体也加入该实体</param>
		/// <param name="indexitem">实体的关键字索引节点</param>
		/// <returns>关键字的实体数量</returns>
		public static int CombinObjectList(MemoryCacheList<T> listA, StringIndexItem<T> indexitem)
		{
			// This loop does no duplicate check of its own, so a record reached through several
			// keywords can appear several times. The return value is the entry's id count, not the
			// number of new ids.
			foreach (T t in indexitem.IDList)
			{
				listA.Add(t);
			}

			return indexitem.Count;
		}

		/// <summary>
		/// 取出所有符合关键词表中的任一关键词的记录的索引
		/// 有可能重复
		/// </summary>
		/// <param name="ketwordlist">关键词表</param>
		/// <param name="matchtype">匹配方式，0:完全匹配(Exact Match),1:开头匹配(Start With),2:部分匹配(Included)</param>
		/// <returns>实体列表</returns>
		public MemoryCacheList<T> GetObjectList(List<string> ketwordlist, int matchtype)
		{
			MemoryCacheList<T> list = new MemoryCacheList<T>();

			foreach (string aKetword in ketwordlist)
			{
				// Each keyword goes through LoadObjectList, pending items included, and the
				// results are appended in keyword order.
				LoadObjectList(list, aKetword, matchtype);
			}
			return list;
		}

		/// <summary>
		/// 取出从start开始的max个索引项的记录
		/// 有可能重复
		/// </summary>
		/// <param name="start">从这个路记录开始</param>
		/// <param name="max">多少条</param>
		/// <returns>实体列表</returns>
		public MemoryCacheList<T> GetObjectList(int start, int max)
		{
			int matchcount = 0;
			MemoryCacheList<T> list = new MemoryCacheList<T>();

			// Walks at most max entries from start and stops early at the end of the list; for
			// example, start 8 and max 5 on 10 entries copies entries 8 and 9.
			for (; max > 0 && start < Count; max--)
			{
				matchcount += CombinObjectList(list, this[start++]);
			}
			return list;
		}

		/// <summary>
		/// 取出strKey匹配的记录
		/// 有可能重复
		/// </summary>
		/// <param name="strKey">关键词表</param>
		/// <param name="matchtype">匹配方式，0:完全匹配(Exact Match),1:开头匹配(Start With),2:部分匹配(Included)</param>
		/// <returns>实体列表</returns>
		public MemoryCacheList<T> GetObjectList(string strKey, int matchtype)
		{
			MemoryCacheList<T> list = new MemoryCacheList<T>();
			LoadObjectList(list, strKey, matchtype);
			return list;
		}

		/// <summary>
		/// 取出多个匹配的实体索引列表到指定的那个位置
		/// </summary>
		/// <param name="list">目标队列</param>
		/// <param name="strKey">关键字</param>
		/// <param name="matchtype">匹配方式，0:完全匹配, 1:开头匹配(缺省情况), 2:部分匹配</param>
		/// <returns>匹配的数量</returns>
		/// <remarks>索引列表中不能有重复的实体索引号</remarks>
		public int LoadObjectList(MemoryCacheList<T> list, string strKey, int matchtype)
		{
			int matchcount = 0;
			int idx;
			StringIndexItem<T> item = new StringIndexItem<T>(strKey);
			if (matchtype == 0)
			{
				//完全匹配
				idx = DirectSearch(item, new IndexCompareExactMatch<T>());
				// A non-negative DirectSearch result is taken as the position of the entry whose
				// keyword equals strKey.
				if (idx >= 0)
				{
					matchcount += CombinObjectList(list, this[idx]);
				}
			}
			else if (matchtype == 1)
			{
				//开头匹配
				idx = DirectSearch(item, new IndexCompareStartMatch<T>());
				// The prefix search lands on some entry inside the block of keywords starting with
				// strKey, not necessarily the first one. The loops therefore scan forward and then
				// backward from idx until a keyword no longer starts with strKey. For "ab" over
				// ab, abc, abd, b, landing on abc collects abc, then abd, then ab.
				if (idx >= 0)
				{
					matchcount += CombinObjectList(list, this[idx]);
					//并且将往上向下的匹配也加入
					int idx1 = idx + 1;
					while (idx1 < Count)
					{
						item = this[idx1++];
						if (!item.Keyword.StartsWith(strKey))
						{
							break;
						}
						matchcount += CombinObjectList(list, item);
					}
					idx1 = idx - 1;
					while (idx1 >= 0)
					{
						item = this[idx1--];
						if (!item.Keyword.StartsWith(strKey))
						{
							break;
						}
						matchcount += CombinObjectList(list, item);
					}
				}
			}
			else if (matchtype == 2)
			{
				//部分匹配
				foreach (StringIndexItem<T> keyinfo in ObjList)
				{
					// A substring match cannot use the sort order, so every entry is checked.
					if (keyinfo.Keyword.Contains(strKey))
					{
						matchcount += CombinObjectList(list, keyinfo);
					}
				}
			}
			//然后再叠加内存缓冲区内的新增加索引项
			AppendNewUpdateItem(list, strKey, matchtype);
			// The count covers sorted-list entries only; ids appended from pending items are not
			// counted. Any matchtype other than 0, 1 or 2 adds nothing and returns 0.
			return matchcount;
		}

		/// <summary>
		/// 更新过的交易项(第一个是原索引，第二个更新后的索引)
		/// 更新一个索引队列中的索引值
		/// </summary>
		/// <param name="newKey">新索引</param>
		/// <param name="index">更新的实体索引值</param>
		/// <remarks>旧索引保持不变,不能更新在结构中的内容，但可更新新加入的内容</remarks>
		public virtual void UpdateItem(string newKey, T index)
		{
			try
			{
				if (String.IsNullOrEmpty(newKey))
				{
					return;
				}
				//先在本地列表中搜索

				StringIndexItem<T> newitem = GetIndexEntry(newKey);

				// A keyword already in the sorted list gets the id directly, and its id list is
				// re-sorted. Only keywords not yet there go to the pending dictionary, which
				// lookups read through AppendNewUpdateItem.
				if (newitem != null)
				{
					//修改新绑定的关键词索引
					newitem.AddIndex(index);
					newitem.SortIndex();
				}
				else
				{
					lock (m_UpdateLock)
					{
						//初始化多线程使用的队列
						if (m_NewUpdateItems == null)
						{
							// The dictionary is created lazily under the lock. The first keyword
							// is stored with its id and the method returns at once; the AddIndex
							// below would otherwise add the id a second time.
							m_NewUpdateItems = new Dictionary<string, StringIndexItem<T>>();
							m_NewUpdateItems.Add(newKey, new StringIndexItem<T>(newKey, index));
							return;
						}

						if (m_NewUpdateItems.TryGetValue(newKey, out newitem))
						{
							//原来已经存在的
						}
						else
						{
							//没有则创建
							newitem = new StringIndexItem<T>(newKey);
							m_NewUpdateItems.Add(newKey, newitem);
						}

						//增加新的实体
						newitem.AddIndex(index);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are only written to the debug output; the id may not have been
				// recorded.
				Debug.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// 删除索引项
		/// </summary>
		/// <param name="oldKey">删除的项的关键词</param>
		/// <param name="index">索引项</param>
		public virtual void RemoveEntry(string oldKey, T index)
		{
			// Removes the id from the sorted entry and also from a pending entry with the same
			// keyword; StringIndexItem.RemoveEntry drops only the last matching occurrence in
			// each.
			StringIndexItem<T> item = GetIndexEntry(oldKey);
			if (null != item)
			{
				item.RemoveEntry(index);
			}

			lock (m_UpdateLock)
			{
				// oldKey is checked because Dictionary.TryGetValue throws on a null key.
				if (m_NewUpdateItems != null && oldKey != null && m_NewUpdateItems.TryGetValue(oldKey, out item))
				{
					item.RemoveEntry(index);
				}
			}
		}

		/// <summary>
		/// 将待更新的项追加到队列里
		/// </summary>
		/// <param name="list">要追加的目标队列</param>
		/// <param name="keyList">匹配的关键词</param>
		/// <param name="matchtype">匹配方式，0:完全匹配(Exact Match),1:开头匹配(Start With),2:部分匹配(Included)</param>
		/// <remarks>更新在交易过程中累加的新的交易项，这些项还没有加入到队列中，但队列中不能有重复的交易项</remarks>
		public virtual void AppendNewUpdateItem(MemoryCacheList<T> list, List<string> keyList, int matchtype)
		{
			//增加动态更新的交易项
			foreach (string aKetword in keyList)
			{
				AppendNewUpdateItem(list, aKetword, matchtype);
			}
		}



		/// <summary>
		/// 将几个更新过的和原来的交易项都合并到一个实体队列里
		/// 更新的交易项经过了交易，不在数组里
		/// </summary>
		/// <param name="list">要追加的目标队列</param>
		/// <param name="strKey">匹配的关键词</param>
		/// <param name="matchtype">匹配方式，0:完全匹配(Exact Match),1:开头匹配(Start With),2:部分匹配(Included)</param>
		/// <remarks>更新在交易过程中累加的新的交易项，这些项还没有加入到队列中，但队列中不能有重复的交易项</remarks>
		public virtual void AppendNewUpdateItem(MemoryCacheList<T> list, string strKey, int matchtype)
		{
			lock (m_UpdateLock)
			{
				// With nothing pending there is nothing to add. The check runs under the same lock
				// that UpdateItem and RemoveEntry use to change the dictionary.
				if (m_NewUpdateItems == null || m_NewUpdateItems.Count == 0)
				{
					return;
				}

				StringIndexItem<T> inputItem;
				if (matchtype == 0)
				{
					//完全匹配
					if (m_NewUpdateItems.TryGetValue(strKey, out inputItem))
					{
						CombinObjectList(list, inputItem);
					}
				}
				else if (matchtype == 1)
				{
					//开头匹配
					foreach (string item in m_NewUpdateItems.Keys)
					{
						// Pending keys have no order, so prefix and substring matches scan every
						// key.
						if (item.StartsWith(strKey))
						{
							inputItem = m_NewUpdateItems[item];
							CombinObjectList(list, inputItem);
						}
					}
				}
				else if (matchtype == 2)
				{
					//部分匹配
					foreach (string item in m_NewUpdateItems.Keys)
					{
						if (item.Contains(strKey))
						{
							inputItem = m_NewUpdateItems[item];
							CombinObjectList(list, inputItem);
						}
					}
				}
			}
		}


		/// <summary>
		/// Copies the ids of entries between the bounds found for from and to into list and returns
		/// their total id count. If IsOverlay reports no overlap it returns 0; a negative lower
		/// bound starts at entry 0, and an upper bound below 1 extends to the last entry. Pending
		/// items are not included.
		/// </summary>
		public int GetMatchedRange(MemoryCacheList<T> list, StringIndexItem<T> from, StringIndexItem<T> to)
		{
			//两个区间如果没有重叠部分则返回
			if (!IsOverlay(from, to))
			{
				return 0;
			}

			int counter = 0;
			int fromindex = FindIndexLowerBound(from);
			if (fromindex < 0)
			{
				fromindex = 0;
			}
			int toindex = FindIndexUpperBound(to);
			if (toindex < 1)
			{
				toindex = Count - 1;
			}

			while (fromindex <= toindex)
			{
				counter += CombinObjectList(list, this[fromindex++]);
			}
			return counter;
		}
		#region 序列化相关


		/// <summary>
		/// 序列化方法
		/// </summary>
		/// <param name="info"></param>
		/// <param name="ctxt"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			// Writes the name, the entry count and then each entry; the deserializing constructor
			// reads them back in exactly this order. Pending items in m_NewUpdateItems are not
			// written.
			SerializationWriter writer = SerializationWriter.GetWriter();
			writer.Write(IndexName);
			writer.Write(Count);
			foreach (StringIndexItem<T> item in ObjList)
			{
				writer.WriteObject(item);
			}

			writer.AddToInfo(info);
		}

		/// <summary>
		/// 反序列方法
		/// </summary>
		/// <param name="info"></param>
		/// <param name="ctxt"></param>
		public MemoryCacheStringIndex(SerializationInfo info, StreamingContext ctxt)
		{
			SerializationReader reader = SerializationReader.GetReader(info);
			IndexName = reader.ReadString();
			int count = reader.ReadInt32();

			// A negative count leaves the index empty.
			if (count < 0)
			{
				return;
			}

			for (int i = 0; i < count; i++)
			{
				var item = (StringIndexItem<T>)reader.ReadObject();
				// Entries are re-added one by one through AddByOrder.
				AddByOrder(item);
			}
		}
		#endregion
		/// <summary>
		/// 以下的比较函数都是按字符序的
		/// </summary>
		public class IndexCompareExactMatch<M> : IComparer<StringIndexItem<M>> where M : ISearchComparable<M>
		{
			/// <summary>
			/// 实现(IComparer)的Compare方法
			/// </summary>
			/// <param name="objA"></param>
			/// <param name="objB"></param>
			/// <returns></returns>
			public int Compare(StringIndexItem<M> objA, StringIndexItem<M> objB)
			{
				// Same ordinal comparison as StringIndexItem.CompareTo, so it agrees with the
				// default ordering of entries.
				return string.CompareOrdinal(objA.Keyword, objB.Keyword);
			}
		}

		/// <summary>
		/// 比较函数：以“开头匹配方式”比较两个索引项
		/// </summary>
		public class IndexCompareStartMatch<M> : IComparer<StringIndexItem<M>> where M : ISearchComparable<M>
		{
			public int Compare(StringIndexItem<M> objA, StringIndexItem<M> objB)
			{
				// Returns 0 when the first keyword starts with the second, for example "abc"
				// against "ab". Otherwise it falls back to ordinal order, so entries that do not
				// match still steer a binary search.
				if (objA.Keyword.StartsWith(objB.Keyword))
				{
					return 0;
				}
				return string.CompareOrdinal(objA.Keyword, objB.Keyword);
			}
		}
	}
}
