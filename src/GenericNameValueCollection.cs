/*
 * A typed name-keyed collection over NameObjectCollectionBase whose indexers cast stored objects
 * to valueT, plus a reflection helper that copies same-named public property values between
 * objects. Add allows duplicate keys. Values loaded from a dictionary are not checked against
 * valueT, so a wrong type shows up only as a cast failure when the value is read.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;


namespace MelraBex
{
    public class GenericNameValueCollection<valueT> : NameObjectCollectionBase
    {
        public GenericNameValueCollection()
        {

        }

        /// <summary>
        /// Keys are converted with ToString. IsReadOnly is set after loading because BaseAdd throws
        /// on a read-only collection.
        /// </summary>
        public GenericNameValueCollection(System.Collections.IDictionary dic, bool readOnly)
        {
            foreach (System.Collections.DictionaryEntry dictionaryEntry in dic)
            {
                BaseAdd(dictionaryEntry.Key.ToString(), dictionaryEntry.Value);
            }

            IsReadOnly = readOnly;
        }


        public valueT this[int index]
        {
            get { return (valueT)this.BaseGet(index); }
        }

        /// <summary>
        /// A missing key yields null, so the cast throws when valueT is a non-nullable value type.
        /// </summary>
        public valueT this[string key]
        {
            get { return (valueT)this.BaseGet(key); }
            set { BaseSet(key, value); }
        }

        public string[] AllKeys
        {
            get { return this.BaseGetAllKeys(); }
        }

        public object[] AllValues
        {
            get { return this.BaseGetAllValues(); }
        }



        public bool HasKeys
        {
            get { return this.BaseHasKeys(); }
        }



        public void Add(string key, valueT value)
        {
            this.BaseAdd(key, value);
        }

        public void Remove(string key)
        {
            this.BaseRemove(key);
        }

        public void Remove(int index)
        {
            this.BaseRemoveAt(index);
        }

        public void Clear()
        {
            base.BaseClear();
        }

        /// <summary>
        /// Copies each writable public property of target that source also has by name. The first exception
        /// ends the copy silently, and the properties copied before it keep their new values.
        /// </summary>
        public static void ObjectCopy(Object target, Object source)
        {
            try
            {
                PropertyInfo[] temp1 = target.GetType().GetProperties();
                foreach (PropertyInfo item in temp1)
                {

                    PropertyInfo temp2 = source.GetType().GetProperty(item.Name);
                    if (temp2 != null && item.CanWrite)
                    {
                        object vlaue = null;
                        vlaue = temp2.GetValue(source, null);
                        item.SetValue(target, vlaue, null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

   
    }
}
