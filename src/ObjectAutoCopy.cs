/*
 * Copies public property values from a source object onto a target object by reflection, matching
 * properties by exact name, and reports through its bool result whether the whole pass finished.
 */
using System;

using System.Reflection;

namespace MelraBex
{
    public class ObjectAutoCopy<TT, ST>
    {
        // Target, Source
        // target = source
        public bool ObjectCopy(TT target, ST source)
        {
            try
            {
                PropertyInfo[] targetProperties = typeof(TT).GetProperties();
                Type sourceType = typeof(ST);

                foreach (PropertyInfo targetProperty in targetProperties)
                {
                    PropertyInfo sourceProperty = sourceType.GetProperty(targetProperty.Name);
                    // Target properties with no same-named source property, or with no setter, are
                    // skipped. A value SetValue cannot assign throws, and the method then returns
                    // false with the earlier properties already written.
                    if (sourceProperty != null && targetProperty.CanWrite)
                    {
                        object sourcevalue = null;
                        sourcevalue = sourceProperty.GetValue(source, null);

                        targetProperty.SetValue(target, sourcevalue, null);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
            }

            return false;
        }
    }
}
