/*
 * Attribute that stores the column name passed to its constructor in ColumnName.
 */
using System;
using System.Runtime.CompilerServices;

namespace MelraBex
{
    public class DataMapping:Attribute 
    {
        public string ColumnName {get;set;}
        public DataMapping(string name)
        {
            this.ColumnName = name;
        }
    }
}
