/*
 * Defines a serializable member record holding a title, record ID, type, manager level and flag,
 * and a list of such records searched linearly by RecordID.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    [Serializable]
    public class GroupMember
    {

        private string _Title;
        private int _RecordID;
        private int _RecordType;
        private int _MgrLevel;
        private int _Flag;
        public GroupMember()
        {
        }

        public string Title
        {
            get
            {
                return this._Title;
            }
            set
            {
                this._Title = value;
            }
        }

        public int RecordID
        {
            get
            {
                return this._RecordID;
            }
            set
            {
                this._RecordID = value;
            }
        }
        public int RecordType
        {
            get
            {
                return this._RecordType;
            }
            set
            {
                this._RecordType = value;
            }
        }

        public int MgrLevel
        {
            get
            {
                return this._MgrLevel;
            }
            set
            {
                this._MgrLevel = value;
            }
        }

        public int Flag
        {
            get
            {
                return this._Flag;
            }
            set
            {
                this._Flag = value;
            }
        }

        /// <summary>
        /// Sets each value through its property, which only stores it in the backing field.
        /// </summary>
        public GroupMember(string title, int recid, int type, int level, int flag)
        {
            Title = title;
            RecordID = recid;
            RecordType = type;
            MgrLevel = level;
            Flag = flag;
        }
    }
    [Serializable]
    public class GroupMemberList : List<GroupMember>
    {
        /// <summary>
        /// Returns the title of the first member with that RecordID, or an empty string when none
        /// matches.
        /// </summary>
        public string GetElementTitle(int key)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].RecordID == key)
                    return this[i].Title;
            return "";
        }
        /// <summary>
        /// On a miss it returns a fresh default GroupMember, not null, and does not add it to the
        /// list, so callers cannot tell a miss from a real member with default values except by
        /// checking fields such as RecordID or Title.
        /// </summary>
        public GroupMember GetGroupMember(int key)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].RecordID == key)
                    return this[i];
            return new GroupMember();
        }
        public void AddGroupMember(string title, int recid, int type, int level, int flag)
        {
            Add(new GroupMember(title, recid, type, level, flag));
        }
    }
}
