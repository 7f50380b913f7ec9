using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
namespace MelraBex
{
	/// <summary>
	/// 字符串关键词索引项
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("Keyword={Keyword}, Count={Count}")]
	public class StringIndexItem<T> : IComparable<StringIndexItem<T>>, ISerializable where T : ISearchComparable<T>
	{
		/// <summary>
		/// 默认构造
		/// </summary>
		public StringIndexItem()
		{
			Keyword = "";
			IDList = new MemoryCacheList<T>();
		}

		/// <summary>
		/// 构造
		/// </summary>
		/// <param name="word"></param>
		public StringIndexItem(string word)
		{
			Keyword = word;
			IDList = new MemoryCacheList<T>();
		}

		/// <summary>
		/// 构造
		/// </summary>
		/// <param name="word"></param>
		/// <param name="index"></param>
		public StringIndexItem(string word, T index)
			: this(word)
		{
			Keyword = word;
			IDList.Add(index);
		}

		/// <summary>
		/// 返回关键词
		/// </summary>
		public string Keyword
		{
			get;
			set;
		}

		/// <summary>
		/// 返回索引表
		/// </summary>
		public MemoryCacheList<T> IDList
		{
			get;
			set;
		}

		/// <summary>
		/// 返回索引个数
		/// </summary>
		public int Count
		{
			get
			{
				return IDList.Count;
			}
		}

		/// <summary>
		/// 修改当前的索引表
		/// </summary>
		/// <param name="index">增加的索引</param>
		public void AddIndex(T index)
		{
			IDList.Add(index);
		}

		/// <summary>
		/// 排序索引表
		/// </summary>
		public void SortIndex()
		{
			IDList.Sort();
		}

		/// <summary>
		/// 修改当前索引表
		/// </summary>
		/// <param name="list">要增加或者修改的索引表</param>
		/// <remarks>注意：本身的索引表应该是已经排序过的，而参数表只用一次循环过滤并合并进来，应该比较排序</remarks>
		public void AddIndex(List<T> list)
		{
			foreach (T item in list)
			{
				IDList.Add(item);
			}
		}

		/// <summary>
		/// 小于0 : 当前实例在排序顺序中位置在 strB 之前。
		/// 0 : 当前实例与 strB 在排序顺序中处于相同位置。
		/// 大于 0 : 当前实例在排序顺序中位置在 strB 之后。
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(StringIndexItem<T> obj)
		{
			return string.CompareOrdinal(Keyword, obj.Keyword);
		}

		/// <summary>
		/// 将字符串中的标点符号替换为空格，并合并连续的空格
		/// </summary>
		/// <param name="str">输入的字符串</param>
		/// <returns>输出的字符串</returns>
		public static string RemovePunctuation(string str)
		{
			StringBuilder sb = new StringBuilder();
			char prechar = 'A';

			foreach (char c in str)
			{
				if (char.IsPunctuation(c))
				{
					if (prechar != (' '))
					{
						prechar = ' ';
						sb.Append(prechar);
					}
				}
				else
				{
					if (c != (' ') || prechar != (' '))
					{
						sb.Append(c);
						prechar = c;
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// 删除指定的索引号
		/// </summary>
		/// <param name="index">要删除的索引项</param>
		/// <returns>剩余的索引数</returns>
		public int RemoveEntry(T index)
		{
			try
			{
				lock (IDList)
				{
					for (int i = IDList.Count - 1; i >= 0; i--)
					{
						if (IDList[i].CompareTo(index, 0) == 0)
						{
							IDList.RemoveAt(i);
							break;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return IDList.Count;
		}

		/// <summary>
		/// 从文件还原缓存
		/// </summary>
		/// <param name="CacheFile"></param>
		/// <returns></returns>
		public static MemoryCacheStringIndex<T> RestoreCacheFromFile(string CacheFile)
		{
			try
			{
				StreamReader sr = new StreamReader(CacheFile);
				string filestring = sr.ReadToEnd();
				sr.Close();

				XmlSerializer ser = new XmlSerializer(typeof(MemoryCacheStringIndex<T>));
				MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(filestring));
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				return (MemoryCacheStringIndex<T>)ser.Deserialize(XmlReader.Create(ms, settings));
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// 备份缓存到文件
		/// </summary>
		/// <param name="CacheFile"></param>
		/// <returns></returns>
		public static bool BackupCache(MemoryCacheStringIndex<T> index, string CacheFile)
		{
			try
			{
				XmlSerializer ser = new XmlSerializer(typeof(MemoryCacheStringIndex<T>));

				Stream stream = new FileStream(CacheFile, FileMode.Create);
				ser.Serialize(stream, index);
				stream.Close();

				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		#region 序列化相关


		/// <summary>
		/// 序列化方法
		/// </summary>
		/// <param name="info"></param>
		/// <param name="ctxt"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			SerializationWriter writer = SerializationWriter.GetWriter();
			writer.Write(Keyword);
			writer.Write<T>(IDList);
			writer.AddToInfo(info);
		}

		/// <summary>
		/// 反序列方法
		/// </summary>
		/// <param name="info"></param>
		/// <param name="ctxt"></param>
		public StringIndexItem(SerializationInfo info, StreamingContext ctxt)
		{
			SerializationReader reader = SerializationReader.GetReader(info);
			Keyword = reader.ReadString();
			IList<T> list = reader.ReadList<T>();
			IDList = new MemoryCacheList<T>();
			foreach (T item in list)
			{
				IDList.Add(item);
			}
		}
		#endregion
	}
}
