/*
 * Maps a type's public properties by upper-cased name and copies values between an object of that
 * type and either a FormData.List or a DataRow. The constructor builds the name map once, and the
 * instance name lookup serves all three copy methods, so form names and column names match without
 * regard to case. Each copy method works item by item inside its own try, so a name with no
 * property, a bad cast or a failed conversion skips only that item and the rest still copy. The
 * FormData methods switch on the property's TypeCode and leave Object-coded properties alone;
 * Nullable types fall under that code.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
namespace MelraBex
{
    public class ReflectionUtils
    {
        /// <summary>
        /// Upper-cased property name to property, built in the constructor for the single type this
        /// instance serves.
        /// </summary>
        Dictionary<string, PropertyInfo> ObjectProperty;
        public ReflectionUtils(Type ObjectType)
        {
            ObjectProperty = GetPropertyInfo(ObjectType);
        }
        /// <summary>
        /// Adds each public property that GetProperties returns; when two names differ only by
        /// case, the first one met keeps the key and later ones are dropped. Any exception,
        /// including the one from a null type, is swallowed and the entries gathered so far are
        /// returned, so the result may be empty but is never null.
        /// </summary>
        public static Dictionary<string, PropertyInfo> GetPropertyInfo(Type ThisObjectType)
        {
            Dictionary<string, PropertyInfo> list = new Dictionary<string, PropertyInfo>();
            try
            {
                foreach (PropertyInfo val in ThisObjectType.GetProperties())
                {
                    string key = val.Name.ToUpper();
                    if (!list.ContainsKey(key))
                    {
                        list.Add(key, val);
                    }
                }

            }
            catch (Exception)
            {
            }
            return list;
        }
        /// <summary>
        /// Upper-cases the name the same way the keys were built and returns null when nothing
        /// matches, which the copy methods treat as a skip. A null name throws here.
        /// </summary>
        public PropertyInfo GetPropertyInfo(string name)
        {
            PropertyInfo result;
            ObjectProperty.TryGetValue(name.ToUpper(), out result);
            return result;
        }
        /// <summary>
        /// Copies property values from Source into the Val of each FormData whose Name matches a
        /// property, reading with GetValue and unboxing to the property's own type.
        /// </summary>
        public void GetObjectValue(object Source, FormData.List listFormData)
        {
            foreach (FormData data in listFormData)
            {
                // The try is per item: a read that throws, for example from a throwing getter,
                // leaves this Val unchanged and the loop moves on.
                try
                {

                    PropertyInfo prop = GetPropertyInfo(data.Name);
                    if (prop != null)
                    {
                        switch (Type.GetTypeCode(prop.PropertyType))
                        {
                            // Object, Empty and DBNull codes are not copied, so Val keeps whatever
                            // it held; this covers class-typed and Nullable properties.
                            case TypeCode.Empty:
                            case TypeCode.Object:
                            case TypeCode.DBNull:
                                break;
                            case TypeCode.Boolean:
                                data.Val = ((bool)prop.GetValue(Source, null));
                                break;
                            case TypeCode.Char:
                                data.Val = ((char)prop.GetValue(Source, null));
                                break;
                            case TypeCode.SByte:
                                data.Val = ((sbyte)prop.GetValue(Source, null));
                                break;
                            case TypeCode.Byte:
                                data.Val = ((byte)prop.GetValue(Source, null));
                                break;
                            case TypeCode.Int16:
                                data.Val = ((short)prop.GetValue(Source, null));
                                break;
                            case TypeCode.UInt16:
                                data.Val = ((ushort)prop.GetValue(Source, null));
                                break;
                            case TypeCode.Int32:
                                data.Val = ((int)prop.GetValue(Source, null));
                                break;
                            case TypeCode.UInt32:
                                data.Val = ((uint)prop.GetValue(Source, null));
                                break;
                            case TypeCode.Int64:
                                data.Val = ((long)prop.GetValue(Source, null));
                                break;
                            case TypeCode.UInt64:
                                data.Val = ((ulong)prop.GetValue(Source, null));
                                break;
                            case TypeCode.Single:
                                data.Val = ((float)prop.GetValue(Source, null));
                                break;
                            case TypeCode.Double:
                                data.Val = ((double)prop.GetValue(Source, null));
                                break;
                            case TypeCode.Decimal:
                                data.Val = ((decimal)prop.GetValue(Source, null));
                                break;
                            case TypeCode.DateTime:
                                data.Val = ((DateTime)prop.GetValue(Source, null));
                                break;
                            case TypeCode.String:
                                data.Val = ((string)prop.GetValue(Source, null));
                                break;
                        }

                    }

                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Reverse of GetObjectValue: writes the Val of each matching FormData into Target.
        /// </summary>
        public void SetObjectValue(object Target, FormData.List listFormData)
        {
            foreach (FormData data in listFormData)
            {
                try
                {

                    PropertyInfo prop = GetPropertyInfo(data.Name);
                    if (prop != null)
                    {
                        switch (Type.GetTypeCode(prop.PropertyType))
                        {
                            // Where Val is cast directly, the write happens only if the cast
                            // succeeds; a failing cast throws, is caught below, and leaves the
                            // property unchanged.
                            case TypeCode.Boolean:
                                prop.SetValue(Target, (bool)(data.Val), null);
                                break;
                            case TypeCode.Char:
                                prop.SetValue(Target, (char)data.Val, null);
                                break;
                            case TypeCode.SByte:
                                prop.SetValue(Target, (sbyte)data.Val, null);
                                break;
                            case TypeCode.Byte:
                                prop.SetValue(Target, (byte)data.Val, null);
                                break;
                            case TypeCode.Int16:
                                // 16- and 32-bit integer kinds go through
                                // Utils.GetObjectIntegerValue first, and the result is then cast
                                // to the property's type.
                                prop.SetValue(Target, (short)Utils.GetObjectIntegerValue(data.Val), null);
                                break;
                            case TypeCode.UInt16:
                                prop.SetValue(Target, (ushort)Utils.GetObjectIntegerValue(data.Val), null);
                                break;
                            case TypeCode.Int32:
                                prop.SetValue(Target, Utils.GetObjectIntegerValue(data.Val), null);
                                break;
                            case TypeCode.UInt32:
                                prop.SetValue(Target, (uint)Utils.GetObjectIntegerValue(data.Val), null);
                                break;
                            case TypeCode.Int64:
                                prop.SetValue(Target, (long)data.Val, null);
                                break;
                            case TypeCode.UInt64:
                                prop.SetValue(Target, (ulong)data.Val, null);
                                break;
                            case TypeCode.Single:
                                prop.SetValue(Target, (float)data.Val, null);
                                break;
                            case TypeCode.Double:
                                // Double, Decimal and DateTime also convert through Utils helpers
                                // rather than a direct cast.
                                prop.SetValue(Target, Utils.GetObjectFloatValue(data.Val), null);
                                break;
                            case TypeCode.Decimal:
                                prop.SetValue(Target, Utils.GetObjectDecimalValue(data.Val), null);
                                break;
                            case TypeCode.DateTime:
                                prop.SetValue(Target, Utils.GetObjectDateTimeValue(data.Val), null);
                                break;
                            case TypeCode.String:
                                prop.SetValue(Target, (string)data.Val, null);
                                break;
                            case TypeCode.Empty:
                            case TypeCode.Object:
                            case TypeCode.DBNull:
                                break;
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Fills Target from a DataRow by matching each column name to a property, ignoring case;
        /// columns with no matching property are skipped.
        /// </summary>
        public void SetObjectValue(object Target, DataRow row)
        {
            foreach (DataColumn colm in row.Table.Columns)
            {
                try
                {
                    PropertyInfo prop = GetPropertyInfo(colm.ColumnName);
                    if (prop != null)
                    {
                        object objValue = row[colm];
                        // A DBNull cell is skipped rather than written, so the property keeps its
                        // current value instead of being set to null.
                        if (objValue != DBNull.Value)
                        {
                            // Unwraps Nullable<T> so conversion targets T. For example, an Int64
                            // cell holding 5 bound to an int? property gives propType int; the
                            // long is not an int, so Convert.ChangeType yields 5 as an int, which
                            // SetValue accepts for int?.
                            Type propType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                            // Conversion runs only when it is needed and possible: values already
                            // of the target type and values that are not IConvertible pass through
                            // unchanged, and enum targets are never converted. A conversion that
                            // fails, such as text that is not a number, throws and that column is
                            // skipped.
                            if (!propType.IsEnum && !propType.IsInstanceOfType(objValue) && objValue is IConvertible)
                            {
                                objValue = Convert.ChangeType(objValue, propType);
                            }
                            prop.SetValue(Target, objValue, null);
                        }
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
