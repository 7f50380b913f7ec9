using System;
using System.Collections.Generic;

namespace MelraBex
{
    /// <summary>
    /// The rows of a query result, one FormDataList per row.
    /// </summary>
    [Serializable]
    public class FormDataContainer
    {
        public List<FormDataList> CacheData { get; set; }

        public FormDataContainer()
        {
            CacheData = new List<FormDataList>();
        }

        public void Add(FormDataList row)
        {
            CacheData.Add(row);
        }
    }
}
