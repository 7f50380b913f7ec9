/*
 * Keeps a small serializable snapshot of a user's identifiers, group, start URL, level, login flag
 * and last access time, copied from a UserSessionBase through SetSessionInfo.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


#pragma warning disable 0169
namespace MelraBex
{
    //for auto release,cannot be private
    [Serializable]
    public class UserSession
    {
        public int UserID { get; set; }
        public int GroupID { get; set; }
        public int AccessID { get; set; }
        public int Signature { get; set; }
        public DateTime LastAcess { get; set; }
        public String GroupName { get; set; }
        public String StartURL { get; set; }
        public int UserLevel { get; set; }
        public bool Login { get; set; }

        public void SetSessionInfo(UserSessionBase theuser)
        {
            // A null source returns early and leaves every property as it was, so an earlier
            // snapshot survives.
            if(theuser == null)
                return;
            AccessID = theuser.ACCESSID;
            UserID = theuser.USERID;
            GroupID = theuser.GroupID;
            // The group name comes from a method call on the source rather than from a stored
            // field.
            GroupName = theuser.GetGroupName();
            StartURL = theuser.m_StartURL;
            LastAcess = (DateTime)theuser.m_Live;
			UserLevel = theuser.m_UserLevel;
			Login = theuser.m_Login;
            Signature =theuser.m_LinkSignature;
        }
    }
}
#pragma warning restore 0169
