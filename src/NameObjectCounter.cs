/*
 * Keyed and positional collections for form data. NameObjectCounter wraps NameObjectCollectionBase
 * with add-if-absent, upsert and a per-instance ID drawn from a static counter, and
 * RefDataObjectList keys RefDataObject row lists by name. RefDataObject picks one FormDataList row
 * by index, by first or last position, or by creation time, and turns any lookup failure into an
 * empty string. StringSearchList parses comma-separated name|value text into a lookup.
 * SortedObjectList finds items by binary search over ordinal keys, so it must be sorted before any
 * lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;


namespace MelraBex
{
	// All objects need unique identifier
	[Serializable]
	[System.Diagnostics.DebuggerDisplayAttribute("Count={Count}")]
	public class  NameObjectCounter : NameObjectCollectionBase
	{
		private static int ObjectCounter;
		public int m_ObjectID;
		public bool IsBuilded;

		public NameObjectCounter() : this( 0){}
		public NameObjectCounter( int capacity)
		{
			// Interlocked.Increment keeps IDs unique across threads, and the first instance gets
			// 1.
			m_ObjectID = Interlocked.Increment(ref ObjectCounter);
		}
		
		/// <summary>
		/// Copies every entry, casting each key to string, and sets the read-only flag only after
		/// loading, since BaseAdd throws on a read-only collection.
		/// </summary>
		public NameObjectCounter(IDictionary d,bool bReadOnly) 
		{ 
			m_ObjectID = Interlocked.Increment(ref ObjectCounter);
			foreach (DictionaryEntry ent in d)
			{
				BaseAdd ((string)ent.Key, ent.Value);
			}
			
			IsReadOnly = bReadOnly;
		}


		public object this[int index] { get { return BaseGet(index); } }

		private DictionaryEntry _de;
		/// <summary>
		/// DictionaryEntry is a struct, so each caller receives its own copy of the reused field.
		/// </summary>
		public DictionaryEntry GetEntry(int index)
		{ 
			_de.Key = BaseGetKey(index);
			_de.Value = BaseGet(index);
			return _de;
		}

		public	object this[ string key] { 
			get { return BaseGet(key); } 
			set { BaseSet(key, value);	}		 
		}
		
		public string[] AllKeys {  get { return BaseGetAllKeys();  } }
		public Array AllValues {	get { return BaseGetAllValues(); } }
		public Array Values {		get { return BaseGetAllValues(); } }
		
		public T[] GetArray<T>()
		{
			return (T[])Array.ConvertAll(BaseGetAllValues(), element => (T)element);
		}

		public string[] AllStringValues {
			get { return (string[])BaseGetAllValues(typeof( System.String)); }
		}

		public object[] GetAllValues<T>()
		{
			return BaseGetAllValues(typeof(T));
		}

		
		public bool HasKeys {  get { return BaseHasKeys();  } }

		/// <summary>
		/// Adds only when no non-null value is stored under the key, and reports whether it added;
		/// a key holding null counts as absent.
		/// </summary>
		public bool Add( string key, object value) 
		{ 
			if ( BaseGet( key) != null) return false;
			BaseAdd( key, value); 
			return true;
		}
		
		public void Remove( string key) 
		{			
			BaseRemove( key);
		}
		public void Remove (int index) 
		{
			BaseRemoveAt(index);
		}

		public void RemoveAt (int index) 
		{
			BaseRemoveAt(index);
		}
		
		public virtual void Clear() 
	    {
			BaseClear();
		}
	
		public bool ItemExist( string key)
		{
			if (BaseGet( key) == null)
				return false;
			
			return true;
		}

		/// <summary>
		/// Adds when the key is absent or holds null, and otherwise overwrites the stored value.
		/// </summary>
		public void UpdateItem(string key, object value)
		{
			if (BaseGet( key) == null)
				BaseSet( key, value);
			else
				BaseSet (key, value);
		}
		
		/// <summary>
		/// Empties the collection and clears IsBuilded, so code that checks the flag knows to fill
		/// it again.
		/// </summary>
		public void Invalidate() 
		{
			this.BaseClear();
			this.IsBuilded = false;
		}
	
	}//END OF CLASS

    public class RefDataObject : List<FormDataList>
    {
		public bool m_OneToMany;

		public RefDataObject() : base()
		{
					
		}

		public FormDataList this[int idx] 
		{
			get
			{
				if (idx < 0 || idx >= Count)
					return null;

				return base[idx];
			}
		}
		 
		FormDataList CurrentRow;

		/// <summary>
		/// Selects the first or last row and remembers it in CurrentRow. Any other position returns
		/// the row kept by the previous call, which is null before any selection.
		/// </summary>
		public FormDataList GetObjectRow( RECORDPOSITION pos)
		{
			if (Count == 0)
				return null;
			
			if (pos == RECORDPOSITION.FIRST)
				CurrentRow = this[0];			
			else if (pos == RECORDPOSITION.LAST)
				CurrentRow = this[Count-1];

			return CurrentRow;
		}

		/// <summary>
		/// Scans from the end and returns the last-positioned row created at or before beforeDate.
		/// For example, rows created at times 10, 20 and 30 with a cutoff of 25 give the row at
		/// index 1; when no row qualifies it returns null.
		/// </summary>
		public FormDataList GetObjectRow(DateTime beforeDate)
		{
			FormDataList p  = null;
			for (int i = Count-1; i >=0; i--)
			{
				p = this[i];
				if (p.m_CreateTime <= beforeDate)
				{
					CurrentRow = p;
					return p;
				}
			}
			return null;
		}

		public object GetObject(string ItemName, int index)
		{
			try
			{
				// The indexer returns null for a bad index, so this call throws and the catch
				// turns the failure into an empty string.
				return this[index].GetObject (ItemName);
			}
			catch(Exception ) { }
			return "";
		}

		public object GetObject(string ItemName, DateTime beforeDate)
		{
			try
			{
				FormDataList p = null;

				// A list that is not one-to-many always reads row 0. With one-to-many, a year
				// after 1900 counts as a real cutoff, while a default DateTime (year 1) falls back
				// to the last row.
				if (m_OneToMany == false)
					p = this[0];
				else if (beforeDate.Year > 1900)
					p = this.GetObjectRow( beforeDate);
				else
					p = this.GetObjectRow( RECORDPOSITION.LAST);

				if (p == null)
					return "";
				return p.GetObject (ItemName);
			}
			catch(Exception ) { }
			return "";
		}

		//when one to many, should have position in order to return matched object
		public object GetObject(string ItemName, RECORDPOSITION pos)
		{
			try
			{
				FormDataList p = null;

				if (m_OneToMany == false)
					p = this[0];
				else
				{
					if (pos == RECORDPOSITION.FIRST || pos == RECORDPOSITION.FIRST)
						p = this.GetObjectRow( pos);
					else
						p = this.GetObjectRow( RECORDPOSITION.LAST);
				}
				return p.GetObject (ItemName);

			}
			catch (Exception ) { }
			return "";
		}

		public string ItemString(string ItemName, int index)
		{
			try
			{
				return this[index].ItemString (ItemName);
			}
			catch (Exception ) { }
			return "";
		}

		public string ItemString(string ItemName, DateTime beforeDate)
		{
			try
			{
				FormDataList p = null;

				if (m_OneToMany == false)
					p = this[0];
				else if (beforeDate.Year > 1900)
					p = this.GetObjectRow( beforeDate);
				else
					p = this.GetObjectRow( RECORDPOSITION.LAST);

				// A null row, from no date match or an empty list, throws here and is caught, so
				// the result is an empty string.
				return p.ItemString (ItemName);
			}
			catch(Exception ) { }
			return "";
		}

		//when one to many, should have position in order to return matched object
		public string ItemString(string ItemName, RECORDPOSITION pos)
		{
			try
			{
				FormDataList p = null;

				if (m_OneToMany == false)
					p = this[0];
				else
				{
					if (pos == RECORDPOSITION.FIRST || pos == RECORDPOSITION.FIRST)
						p = this.GetObjectRow( pos);
					else
						p = this.GetObjectRow( RECORDPOSITION.LAST);
				}
				return p.ItemString(ItemName);
			}
			catch (Exception ) { }
			return "";
		}

	}//end of refdataobject

	public class RefDataObjectList : NameObjectCounter
	{
		public RefDataObject this[int idx] 
		{
			get
			{
				if (idx < 0 || idx >= Count)
					return null;

				return (RefDataObject)base[idx];
			}
		}

		public RefDataObject this[string name] 
		{
			get
			{
				string key = name.ToLower();
				return (RefDataObject)base[key];
			}			
		}

		/// <summary>
		/// Goes through NameObjectCounter.Add, so a name that already holds an entry keeps its
		/// existing list.
		/// </summary>
		public void Add( string name, RefDataObject item)
		{
			base.Add (name, item);
		}
	}


	//for search purpose
	//field name | field format | key for an alias
	//BTN-NEW-REC|T|NEW, BTN-UN-LINK|T|CANCEL
	public class StringSearchList
	{
		NameValueCollection m_List;

		/// <summary>
		/// Each comma-separated token becomes one entry. Tokens are not trimmed, so a space after a
		/// comma stays part of the key.
		/// </summary>
		public StringSearchList( string textlist)
		{
			m_List = new NameValueCollection();
			String[] tokens = textlist.Split( new char[]{','}); 
			
			for (int i=0; i < tokens.Length; i++)
			{
				Add (tokens[i]);
			}
		}

		public string this[int idx] 
		{
			get
			{
				if (idx < 0 || idx >= m_List.Count)
					return null;

				return m_List[idx];
			}
		}

		public string this[string name] 
		{
			get
			{
				string key = name.ToLower();
				return m_List[key];
			}			
		}

		/// <summary>
		/// The text before the first '|' becomes the key and the next part becomes the value. For
		/// example, BTN-NEW-REC|T|NEW stores key BTN-NEW-REC with value T. Parts after the second
		/// are not stored, and a token without '|' gets the value 1.
		/// </summary>
		public void Add( string text)
		{
			string[] tokens = text.Split( new char[]{'|'}); 
			if (tokens.Length > 1)
			{
				// NameValueCollection joins the values of a repeated key with commas.
				m_List.Add( tokens[0], tokens[1]);
			}
			else
				m_List.Add( tokens[0], "1");
		}

		/// <summary>
		/// True when the key is present with a non-null value.
		/// </summary>
		public bool ItemExist( string text)
		{
			if (this[text] != null)
				return true;
		
			return false;
		}

	}//end of class

	
	public class SortedObject : IComparable<SortedObject>
	{
		public string m_SortKey;
		public object m_ObjectItem;

		public SortedObject ( string key)
		{
			m_SortKey = key;
		}

		public SortedObject ( string key, object obj)
		{
			m_SortKey= key;
			m_ObjectItem = obj;
		}

		/// <summary>
		/// Keys are compared ordinally, and any instance sorts after null.
		/// </summary>
		public int CompareTo(SortedObject obj)
		{
			if (obj == null) 
				return 1;

			return String.CompareOrdinal(m_SortKey, obj.m_SortKey);
		}
	}//End of class

	//-------------------------------------------------------
	public class SortedObjectList : List<SortedObject>
	{
		public SortedObject this[int idx] 
		{
			get
			{
				if (idx < 0 || idx >= Count)
					return null;

				return (SortedObject)base[idx];
			}
		}
	
		/// <summary>
		/// BinarySearch needs the list sorted in the same ordinal order, for example after Sort().
		/// A missing key gives a negative index, which the int indexer turns into null.
		/// </summary>
		public SortedObject this[string SortKey] 
		{
			get
			{
				SortedObject obj = new SortedObject( SortKey);
				int idx = BinarySearch(obj);
				return this[idx];
			}
		}

		/// <summary>
		/// Runs the same search as the string indexer and returns the stored object, or null when
		/// the key is not found.
		/// </summary>
		public object GetObject ( string SortKey) 
		{
			SortedObject tmp = new SortedObject( SortKey);
			int idx  = BinarySearch(tmp);

			tmp =  this[idx];
			if (tmp== null) return null;
			return tmp.m_ObjectItem;
		}
	}//End of Class
}
