/*
 * Holds two small lookup collections: a string-keyed dictionary of DataPair items that can be
 * filled from a comma-separated key=value string, and a list of name and integer pairs that
 * records its creation time and a global ordinal for runtime caching. The dictionary is parsed by
 * BuildList and read through GetKeyValue; the list is filled through Add or SetData and searched
 * linearly by name or by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MelraBex
{
	[Serializable]
	public class DataPairDictionary : Dictionary<string, DataPair>
	{
		public DataPairDictionary()
			: base()
		{

		}
		public DataPairDictionary(string text)
		{
			BuildList(text);
		}
		/// <summary>
		/// Serialization constructor that lets the Dictionary base restore its contents when
		/// deserialized.
		/// </summary>
		protected DataPairDictionary(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}
		public string GetKeyValue(string key)
		{
			DataPair obj;
			if (TryGetValue(key, out obj))
				return obj.Value;

			return null;
		}
		public void Add(string k, string v)
		{
			Add(k, new DataPair(k, v));
		}
		//keyname1=value1,keyname2=value2...
		public void BuildList(string text)
		{
			try
			{
				// Lowercasing the whole text makes keys and values lowercase: "Color=Red, Size=10"
				// yields color=red and size=10 after trimming.
				var items = text.ToLower().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var item in items)
				{
					var obj = item.Split(new char[] { '=' });
					// Items without '=' are skipped and text after a second '=' is dropped, so
					// "a=b=c" gives key "a", value "b". Add throws on a key already present; the
					// catch logs it and stops, so items after a duplicate are not loaded.
					if (obj.Length > 1)
						Add(obj[0].Trim(), obj[1].Trim());
				}
			}
			catch (Exception ex)
			{
				DataProcessorsBase.DumpError(ex);
			}
		}
	}
	[Serializable]
	public class NameValuePairCache : List<NameValuePair>, IRuntimeCache
	{
		public uint OrdinalID { get; set; }
		public CacheAging Aging;
		public DOCTYPE CacheType { get; set; }

		public NameValuePairCache()
			: base()
		{
			Aging = DateTime.Now;
			OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
		}


		/// <summary>
		/// Returns 0 when no name matches, the same as a stored value 0; the first match wins.
		/// </summary>
		public int GetValue(string key)
		{
			return this.Where(x => x.m_Name == key).Select(x => x.m_Value).FirstOrDefault();
		}
		public string GetName(int value)
		{
			return this.Where(x => x.m_Value == value).Select(x => x.m_Name).FirstOrDefault();
		}

		public int FindValueIndex(int value)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].m_Value == value)
					return i;
			}
			return -1;
		}

		public int FindNameIndex(string key)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].m_Name == key)
					return i;
			}
			return -1;
		}
		public void Add(string k, int v)
		{
			base.Add(new NameValuePair(k, v));
		}
		/// <summary>
		/// Reads alternating name,value items: "a,1,b,2" adds (a,1) and (b,2); a trailing name
		/// without a value is ignored because the loop runs Length/2 times. Items are not trimmed.
		/// </summary>
		public void SetData(string TextList)
		{
			var items = TextList.Split(',');
			for (int i = 0; i < items.Length / 2; i++)
			{
				if (i * 2 + 1 >= items.Length)
					return;

				Add(new NameValuePair(items[i * 2], Utils.GetObjectIntegerValue(items[i * 2 + 1])));
			}
		}

	}
}
