/*
 * Holds one address's access record: the IP string, an integer access setting, a counter, a
 * traffic restrainer, a notify value and a record ID, all settable after construction.
 */
using System;

namespace MelraBex
{
    /// <summary>
    /// IP ACCESS CONTROL LIST 
    /// </summary>
    public class IPAccessCtrl
    {
        public string IPAddr
        {
            get;
            set;
        }
        public int AccessCtrl
        {
            get;
            set;
        }
        public int AccessCount
        {
            get;
            set;
        }
        public DateTime CreateTime
        {
            get;
            set;
        }
        public TrafficRestrainer TrafficCtrl
        {
            get;
            set;
        }
        public int DenialNotify
        {
            get;
            set;
        }
        public int RecordID
        {
            get;
            set;
        }
        public IPAccessCtrl(string ip,int crrl)
        {
            IPAddr = ip;
            AccessCtrl = crrl;
            // Local time, not UTC, so any age check against CreateTime must also use DateTime.Now.
            CreateTime = System.DateTime.Now;
        }
    }


}
