/*
 * Keeps a list of string flags stored as one '|'-joined text and read and written by position.
 * SetData loads the URL-decoded text, and the typed getters return a default for positions past
 * the end. SetFlag grows the list with empty entries as needed.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;

using MelraBex;


namespace MelraBex
{
    public class PageFlagInfo111
    {
        List<string> FlagsArray;
        public string PageFlags { get {
                if (FlagsArray == null) {
                    return "";
                }
                return string.Join("|",FlagsArray);
            } }
        public void SetData(string txt)
        {
            if (string.IsNullOrEmpty(txt)) {
                FlagsArray = null;
                return;
            }
            // Decoding comes before splitting, so an encoded '|' also acts as a separator.
            txt = HttpUtility.UrlDecode(txt);
            FlagsArray = txt.Split('|').ToList();
        }
        /// <summary>
        /// Positions past the end, or no data at all, give FormDataList.DATE1900_01_01.
        /// </summary>
        public DateTime GetFlagDateTime(int index)
        {
            if (FlagsArray == null || index >= FlagsArray.Count) {
                return FormDataList.DATE1900_01_01;
            }

            return Utils.GetObjectDateTimeValue(FlagsArray[index]);
        }

        public string GetFlagString(int index)
        {
            if (FlagsArray==null || index >= FlagsArray.Count) {
                return "";
            }
            if (FlagsArray[index] == null) {
                return "";
            }
            return FlagsArray[index];
        }

        public int GetFlagInt(int index)
        {
            if (FlagsArray == null || index >= FlagsArray.Count) {
                return 0;
            }

            return Utils.GetObjectIntegerValue(FlagsArray[index]);
        }

        public Boolean GetFlagBool(int index)
        {
            if (FlagsArray == null || index >= FlagsArray.Count) {
                return false;
            }
            return Utils.GetObjectBooleanValue(FlagsArray[index]);
        }

        public void SetFlag(int index, Boolean data)
        {
            SetFlag(index, data.ToString());
        }
        public void SetFlag(int index, int data)
        {
            SetFlag(index, data.ToString());
        }

        public void SetFlag(int index, DateTime data)
        {
            SetFlag(index, data.ToString());
        }


        /// <summary>
        /// Pads with empty strings up to index: on an empty list, SetFlag(2, "x") makes PageFlags
        /// "||x". A value containing '|' becomes separate flags on the next SetData.
        /// </summary>
        public void SetFlag(int index, string data)
        {
            if (FlagsArray == null) {
                FlagsArray = new List<string>();
            }

            while (index > FlagsArray.Count) {
                FlagsArray.Add("");
            }

            if (index == FlagsArray.Count) {
                FlagsArray.Add(data);
                return;
            }
            FlagsArray[index] = data;
        }
    }
}
