/*
 * Carries one piece of input from outside the page flow: a Type tag, the PageInfo it belongs to
 * and its raw text. It also offers a check, computed once on first use, for whether the text holds
 * RFID content.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace MelraBex
{
    [Serializable]
    [DebuggerDisplay("Data={Data}, DataType={DataType}")]
    public class ExternalData
    {
        /// <summary>
        /// Cached answer for IsRFIDData. It stays null until the property is first read, and Data
        /// changes after that point are not picked up.
        /// </summary>
        private bool? bRFIDData;

        public Type DataType { get; set; }
        public PageInfo PageInfo { get; set; }
        public String Data { get; set; }

        public ExternalData(Type t, PageInfo p, string d)
        {
            DataType = t;
            this.PageInfo = p;
            Data = d;
        }
        public bool IsRFIDData
        {
            get
            {
                if (!bRFIDData.HasValue)
                {
                    // Matches "RFID:" anywhere in Data, not only at the start, and the match is
                    // case-sensitive.
                    if (Data.Contains("RFID:"))
                        bRFIDData = true;
                    else
                        bRFIDData = false;
                }
                return bRFIDData.Value;
            }
        }
        /// <summary>
        /// Members have explicit, non-contiguous values, so any new member needs a number that is
        /// not already in use.
        /// </summary>
        public enum Type
        {
            NONE = 0,
            RFID = 1,
            SELECTUSERID = 2,
            WEBCAME = 3,
            PATRONCHECKIN = 4,
            PATRONCHECKOUT = 5,
            EXTERNALPAGEREDIRECT = 6,
            PATRONCHECKINCHECKOUT = 7,
            EXTERNALCHANGELOCATION = 8,
            TERMINALSETTING = 9,
            USERACCOUNTID = 10,
            PATRONBARCODE = 20,
            身份证号码 = 21,
            UNKNOWNBARCODE = 22,
            AJAXACTION = 23,
            DISPLAYCHANGE = 24,
            EDITPATRON = 25,
            CSLNONEURL = 26,
            DOOR_OPEN = 70,
            DOOR_CLOSE = 71,
            IDLETIMEOUT = 78,
            身份证 = 80,
            公民身份信息 = 81,
            RFID条形码 = 84,
            USERTOKEN = 88,
            社保卡 = 380,
            EXTERNALLOGIN = 89,
            OPENTERMINAL = 90,
            RESETUSERSESSION = 98,
            CLOSETERMINAL = 99,
            APPCLOSED = 999,
        }
    }
}
