/*
 * Converts between JSON text and ExpandoObject trees. ToExpando parses text with
 * JavaScriptSerializer into a dictionary and hands it to Expando, which rebuilds nested
 * dictionaries as nested ExpandoObjects and collections as lists of ExpandoObjects. ToJson walks
 * an ExpandoObject and writes it back as text, recursing into nested ExpandoObjects and passing
 * every other value to the serializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;
using System.Web.Script.Serialization;

namespace MelraBex
{
    public static class ExpandoObjectExtensions
    {
        /// <summary>
        /// Builds the object text by hand so that nested ExpandoObjects recurse through this
        /// method. Keys are serialized as JSON strings and the pairs are joined with commas, so a
        /// single entry a=1 comes out as {"a": 1} and an empty expando as {}.
        /// </summary>
        public static string ToJson(this ExpandoObject expando)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            StringBuilder sb = new StringBuilder();
            List<string> props = new List<string>();

            ExpandoObject root = expando;
            sb.Append("{");
            foreach (KeyValuePair<string, object> item in root)
            {
                if (item.Value is ExpandoObject)
                {
                    props.Add(string.Format("{0}: {1}", serializer.Serialize(item.Key), ((ExpandoObject)item.Value).ToJson()));
                }
                else
                {
                    props.Add(string.Format("{0}: {1}", serializer.Serialize(item.Key), serializer.Serialize(item.Value)));
                }
            }

            sb.Append(string.Join(",", props.ToArray()));
            sb.Append("}");

            return sb.ToString();
        }


        public static ExpandoObject ToExpando(this string json)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            dynamic expandoObject = Expando(serializer.Deserialize<IDictionary<string, object>>(json));
            return expandoObject;
        }


        public static ExpandoObject Expando(this IDictionary<string, object> dictionary)
        {
            ExpandoObject eo = new ExpandoObject();
            try
            {
                IDictionary<string, object> foo;
                // Viewing the expando through IDictionary lets keys be added by name at runtime.
                foo = eo;
                foreach (KeyValuePair<string, object> kvp in dictionary)
                {
                    bool matched = false;

                    if (kvp.Value is IDictionary<string, object>)
                    {
                        foo.Add(kvp.Key, Expando((IDictionary<string, object>)kvp.Value));
                        matched = true;
                    }
                    else if (kvp.Value is ICollection)
                    {
                        // Each element of the collection becomes an ExpandoObject: dictionaries
                        // recurse, and anything else is wrapped under the key "Unknown", so [1,2]
                        // becomes two expandos that each hold one Unknown entry.
                        List<object> itens = new List<object>();
                        foreach (object item in (ICollection)kvp.Value)
                        {
                            if (item is IDictionary<string, object>)
                            {
                                itens.Add(Expando((IDictionary<string, object>)item));
                            }
                            else
                                itens.Add(Expando(new Dictionary<string, object> { { "Unknown", item } }));
                        }
                        // An empty collection adds nothing to the list, so it falls through and
                        // its original value is stored unchanged.
                        if (itens.Count > 0)
                        {
                            foo.Add(kvp.Key, itens);
                            matched = true;
                        }
                    }
                    if (!matched)
                        foo.Add(kvp);
                }
            }
            catch (Exception) { throw; }

            return eo;
        }

    }
}
