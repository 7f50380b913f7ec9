using System;
using System.Xml;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // authorisation: page security byte and user level, option bits, rights XML, record id encryption, bad requests
    [Collection("Application")]
    public class RightsTests
    {
        private readonly ActiveUserList App;

        public RightsTests(AppFixture fixture)
        {
            App = fixture.App;
        }

        static XmlElement Node(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        static WebPageLib PageFor(int level, byte security)
        {
            WebPageLib page = FormTests.NewPage();
            page.m_CurrentUser.m_UserLevel = level;
            page.SetPageSecurity(security);
            return page;
        }

        // the page's security byte and the user's level decide view / edit / add / delete / admin as a page checks them
        [Fact]
        public void PageSecurityAndUserLevelDecideWhatTheUserMayDo()
        {
            WebPageLib page = PageFor(18, 0x01 | 0x08);        // an operator on a view + modify page
            Assert.True(page.CANUSERDOVIEW);
            Assert.False(page.CANUSERDOOPERATION);
            Assert.True(page.CANUSERDOMODIFY);
            Assert.False(page.CANUSERDOADD);
            Assert.False(page.CANUSERDODELETE);
            Assert.True(page.CanSaveModifiedForm());
            Assert.True(page.IsOperator());
            Assert.False(page.IsAdmin());
            Assert.False(page.CanThisUserDelete());

            page = PageFor(10, 0x02);                          // operation grants edit, add and delete, not view
            Assert.False(page.CANUSERDOVIEW);
            Assert.True(page.CANUSERDOMODIFY && page.CANUSERDOADD && page.CANUSERDODELETE);
            Assert.True(page.IsAdmin() && page.CanThisUserDelete());
            Assert.False(page.IsSystemController());
            page.DisableDelete();
            Assert.False(page.CANUSERDODELETE);
            Assert.True(page.CANUSERDOADD);

            page = PageFor(20, 0x10);                          // a delete-only byte
            Assert.True(page.CANUSERDODELETE);
            Assert.False(page.CANUSERDOMODIFY || page.CANUSERDOADD || page.CANUSERDOVIEW);
            Assert.False(page.IsOperator());
            Assert.True(page.IsNormalUser());

            ActiveUserList.m_Application.m_ReadOnlyMode = true;                         // a read-only site allows viewing only
            try
            {
                page = PageFor(5, 0xff);
                Assert.True(page.CANUSERDOVIEW);
                Assert.False(page.CANUSERDOOPERATION || page.CANUSERDOMODIFY || page.CANUSERDOADD || page.CANUSERDODELETE);
            }
            finally
            {
                ActiveUserList.m_Application.m_ReadOnlyMode = false;
            }

            ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE = true;    // a locked system keeps only the page's own view bit
            try
            {
                page = PageFor(5, 0x00);
                Assert.False(page.CANUSERDOVIEW);
                page.SetPageSecurity(0x1f);
                Assert.True(page.CANUSERDOVIEW);
                Assert.False(page.CANUSERDOOPERATION || page.CANUSERDOMODIFY);
            }
            finally
            {
                ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE = false;
            }

            // a guest passes a page only when it has no access right or the guest (32) bit, and only under security control
            PageProperties staffOnly = new PageProperties();
            staffOnly.m_AccessRight = 0x01;
            PageProperties open = new PageProperties();
            open.m_AccessRight = 0x21;
            WebPageLib guest = PageFor(UserSessionBase.LEVEL_GUEST, 0x01);
            WebPageLib staff = PageFor(18, 0x01);
            bool securityctrl = ActiveUserList.SYSFLAG_SECURITYCTRL;
            try
            {
                ActiveUserList.SYSFLAG_SECURITYCTRL = false;
                Assert.True(guest.SecurityCheck(staffOnly));
                ActiveUserList.SYSFLAG_SECURITYCTRL = true;
                Assert.False(guest.SecurityCheck(staffOnly));
                Assert.True(guest.SecurityCheck(open));
                Assert.True(guest.SecurityCheck(new PageProperties()));
                Assert.True(staff.SecurityCheck(staffOnly));
            }
            finally
            {
                ActiveUserList.SYSFLAG_SECURITYCTRL = securityctrl;
            }
        }

        // option bits name the levels that may see an item; a topic's options come from its XML tokens
        [Fact]
        public void OptionBitsAndTopicOptionsLimitItemsByUserLevel()
        {
            WebPageLib op = PageFor(18, 0xff), admin = PageFor(10, 0xff), user = PageFor(20, 0xff), reader = PageFor(30, 0xff);
            OptionBits bits = new OptionBits(0ul);
            Assert.True(reader.VerifyOptionState(bits));
            bits.SetBit(60);                                   // never shown
            Assert.False(admin.VerifyOptionState(bits));

            bits = new OptionBits(0ul);
            bits.SetBit(56);                                   // operators and above
            Assert.True(op.VerifyOptionState(bits));
            Assert.False(user.VerifyOptionState(bits));
            bits = new OptionBits(0ul);
            bits.SetBit(57);                                   // below operators only
            Assert.False(op.VerifyOptionState(bits));
            Assert.True(user.VerifyOptionState(bits));
            bits = new OptionBits(0ul);
            bits.SetBit(58);                                   // normal users (19..20) only
            Assert.True(user.VerifyOptionState(bits));
            Assert.False(op.VerifyOptionState(bits));
            Assert.False(reader.VerifyOptionState(bits));
            bits = new OptionBits(0ul);
            bits.SetBit(33);                                   // registered users and above
            Assert.True(user.VerifyOptionState(bits));
            Assert.False(reader.VerifyOptionState(bits));

            TopicSecurityItem topic = new TopicSecurityItem();
            topic.TopicSecuritySetting(Node("<TOPIC TopicsType='7' Title='Staff' Options='isadmin|' Level='3' />"));
            Assert.Equal("7", topic.Key);
            Assert.Equal("Staff", topic.m_Text);
            Assert.Equal(3, topic.m_Level);
            Assert.True(topic.IsOptionOn(55));
            Assert.True(admin.VerifyOptionState(topic.m_Options));
            Assert.False(op.VerifyOptionState(topic.m_Options));
        }

        // SECURITY items fill the rights table; stored access rights round-trip through XML and grant by bit index
        [Fact]
        public void RightsTableAndAccessRightsXmlGrantByBit()
        {
            UserRirgtsItem[] saved = App.m_UserRights;
            try
            {
                Assert.True(App.ScanXMLSettingTag(Node("<SECURITY MAXLENGTH='5'>" +
                    "<ITEM itemid='2' title='Books' option='1F' default='03' always='01' guest='ff' patron='07' />" +
                    "<ITEM itemid='7' title='Lost' />" +
                    "<OTHER itemid='3' /></SECURITY>")));
                Assert.Equal(5, App.m_UserRights.Length);
                UserRirgtsItem books = App.m_UserRights[2];
                Assert.Equal("Books", books.m_Name);
                Assert.Equal(0x1f, books.m_Options);
                Assert.Equal(0x03, books.m_Default);
                Assert.Equal(0x01, books.m_Always);
                Assert.Equal(0x07, books.m_User);
                Assert.True(books.IsPublic);
                Assert.Null(App.m_UserRights[3]);
                Assert.Equal(-1, new UserRirgtsItem("", 0, 0, 0).AppSecurityParsing(Node("<OTHER />"), App));
                Assert.Throws<FormatException>(() => new UserRirgtsItem("", 0, 0, 0).AppSecurityParsing(Node("<ITEM guest='zz' />"), App));
            }
            finally
            {
                App.m_UserRights = saved;
            }

            AccessRights rights = new AccessRights();
            rights.FromXML("<ACCESSRIGHTS Books='5' Loans='2' />");
            AccessRights back = new AccessRights();
            back.FromXML(rights.ToXML());
            Assert.Equal(2, back.Count);
            Assert.Equal(5u, back.GetAccessRights("BOOKS", 9));
            Assert.Equal(9u, back.GetAccessRights("Fines", 9));
            Assert.True(back.IsAccessAble("books", UserRirgtsItem.USERRIRGTS_ADD, 0));       // 5 has bit 2
            Assert.False(back.IsAccessAble("books", UserRirgtsItem.USERRIRGTS_OPERATE, 0xff)); // stored rights replace the default
            Assert.True(back.IsAccessAble("Loans", UserRirgtsItem.USERRIRGTS_OPERATE, 0));
            Assert.True(back.IsAccessAble("fines", UserRirgtsItem.USERRIRGTS_DELETE, 0x10));
            Assert.False(back.IsAccessAble("fines", UserRirgtsItem.USERRIRGTS_VIEW, 0x10));
            back.m_UserLevel = 10;                             // an administrator may do everything
            Assert.True(back.IsAccessAble("loans", UserRirgtsItem.USERRIRGTS_DELETE, 0));
            Assert.Same(AccessRights.FullAccessable, back["anything"]);

            AccessRights broken = new AccessRights();
            broken.FromXML("<ACCESSRIGHTS Books='5'");          // bad XML leaves the list empty
            Assert.Equal(0, broken.Count);
        }

        // record ids in links carry a hash of the id; a changed id is refused unless the session is a developer's
        [Fact]
        public void RecordIdEncryptionRoundTripsAndRefusesTamperedIds()
        {
            WebPageLib page = PageFor(20, 0xff);
            bool encrypt = ActiveUserList.SYSFLAG_ENABLERIDENCRYPTION;
            try
            {
                ActiveUserList.SYSFLAG_ENABLERIDENCRYPTION = false;
                Assert.Equal("123", page.RecordIDEncrypting(123));
                Assert.Equal(0, page.RecordIDDecrypting("123"));

                ActiveUserList.SYSFLAG_ENABLERIDENCRYPTION = true;
                string id = page.RecordIDEncrypting(123);
                Assert.StartsWith("@", id);
                Assert.EndsWith("-123", id);
                Assert.NotEqual(page.RecordIDEncrypting(124).Split('-')[0], id.Split('-')[0]);
                Assert.Equal(123, page.RecordIDDecrypting(id));
                Assert.Equal(123, page.RecordIDDecrypting(id.ToUpper()));
                Assert.False(page.m_DecryptingError);

                string tampered = id.Substring(0, id.Length - 3) + "124";
                Assert.Equal(0, page.RecordIDDecrypting(tampered));
                Assert.True(page.m_DecryptingError);
                Assert.Equal(0, page.RecordIDDecrypting(id + "-1"));
                Assert.Equal(0, page.RecordIDDecrypting("@short-1"));

                page.m_WebUserSession.m_Dev = true;
                Assert.Equal(124, page.RecordIDDecrypting(tampered));
            }
            finally
            {
                ActiveUserList.SYSFLAG_ENABLERIDENCRYPTION = encrypt;
            }
        }

        // bad requests: over 10 make the user anonymous (-90), over 20 deny the session; OpenID users are not counted
        [Fact]
        public void BadRequestsFirstDropTheUserThenDenyTheSession()
        {
            WebPageLib page = PageFor(20, 0xff);
            page.m_CurrentUser.m_USERID = 42;
            for (int i = 0; i < 10; i++)
                page.CheckBadRequestCount();
            Assert.Equal(42, page.m_CurrentUser.m_USERID);
            page.CheckBadRequestCount();
            Assert.Equal(-90, page.m_CurrentUser.m_USERID);
            Assert.False(page.m_WebUserSession.Denied);
            for (int i = 0; i < 10; i++)
                page.CheckBadRequestCount();
            Assert.Equal(21, page.m_WebUserSession.BadRequestCount);
            Assert.True(page.m_WebUserSession.Denied);
            Assert.Equal("8010", page.m_WebUserSession.m_ErrorCode);

            WebPageLib wechat = PageFor(20, 0xff);
            wechat.m_CurrentUser.OpenID = "o-123";
            for (int i = 0; i < 25; i++)
                wechat.CheckBadRequestCount();
            Assert.Equal(0, wechat.m_WebUserSession.BadRequestCount);
            Assert.False(wechat.m_WebUserSession.Denied);
        }
    }
}
