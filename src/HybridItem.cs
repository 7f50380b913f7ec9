/*
 * Stores a text value that may carry a numeric ID, packed as "ID|text" in HybridText, and converts
 * the text part to other types through FormDataList helpers. SerializationWrite and
 * SerializationRead must keep the same order: the text string first, then the ID as a 64-bit
 * integer.
 */
using System;
using System.IO;

namespace MelraBex
{
	/// <summary>
	/// HybridItem is data hybrid text and ID
	/// </summary>
	[Serializable]
	public class HybridItem
	{
		long m_DataID;
		string m_Value;

		public HybridItem(object obj)
		{
			if (obj == null)
			{
				HybridText = "";
				return;
			}
			HybridText = obj.ToString();
		}
		public HybridItem(string text)
		{
			HybridText = text;
		}

		// HybridText is [ID+|+Text]
		public string HybridText
		{
			get
			{
				// The ID is always prefixed, so a new item set from "abc" reads back as "0|abc".
				return m_DataID.ToString() + "|" + m_Value;
			}
			set
			{
				var text = value;
				var index = text.IndexOf("|");
				// Only a '|' after the first character splits: "42|abc" sets ID 42 and text "abc",
				// while "|abc" or "abc" keeps the whole string as text and leaves the ID
				// unchanged.
				if (index > 0)
				{
					m_Value = text.Substring(0, index);
					m_DataID = FormDataList.ConvertLong(m_Value);
					m_Value = text.Substring(index + 1);
				}
				else
				{
					m_Value = text;
				}
			}
		}
		public long ItemDataID
		{
			get
			{
				return m_DataID;
			}
			set
			{
				m_DataID = value;
			}
		}

		public string ItemDataIDText { get { return m_DataID.ToString(); } set { m_DataID = FormDataList.ConvertLong(value); } }

		// Text is without ID
		public string Text
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}
		public double ToDouble()
		{
			return FormDataList.ConvertDouble(m_Value);
		}
		public int ToInteger()
		{
			return FormDataList.ConvertInt(m_Value);
		}
		public DateTime ToDateTime()
		{
			return FormDataList.ConvertDateTime(m_Value);
		}
		public long ToLong()
		{
			return FormDataList.ConvertLong(m_Value);
		}
		/// <summary>
		/// Compares case-insensitively through ToUpper; any text other than true or false makes
		/// both IsTrue and IsFalse return false.
		/// </summary>
		public bool IsTrue()
		{
			if (Text.ToUpper() == "TRUE")
				return true;
			return false;
		}
		public bool IsFalse()
		{
			if (Text.ToUpper() == "FALSE")
				return true;
			return false;
		}
		public void SerializationWrite(SerializationWriter sw)
		{
			((BinaryWriter)sw).Write(m_Value);
			((BinaryWriter)sw).Write(m_DataID);
		}

		public void SerializationRead(SerializationReader sr)
		{
			m_Value = sr.ReadString();
			m_DataID = sr.ReadInt64();
		}
	}
}
