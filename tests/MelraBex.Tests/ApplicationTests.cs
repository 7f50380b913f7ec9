using System;
using System.IO;
using System.Threading;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // The application object as Global.asax starts it; its thread pools stop when the collection is done.
    public class AppFixture : IDisposable
    {
        public ActiveUserList App;

        public AppFixture()
        {
            WorkThreadInfo.ShutdownService = false;   // a fresh start: an earlier fixture shut the thread pools down
            App = new ActiveUserList();
            App.SystemInitialize("MelraBexTest", 1, "Test site", "", typeof(ActiveUserList).Assembly);
        }

        public void Dispose()
        {
            DataProcessorsBase.ShutdownAllService();
        }
    }

    [CollectionDefinition("Application")]
    public class ApplicationCollection : ICollectionFixture<AppFixture>
    {
    }

    // settings, IP control, expiry
    [Collection("Application")]
    public class ApplicationTests
    {
        private readonly ActiveUserList App;

        public ApplicationTests(AppFixture fixture)
        {
            App = fixture.App;
        }

        const string AppCfg = @"<APPCFG>
  <APPCONTROL ipcontrol='on' pagelength='30' bottommenu='off' errorreport='off' remoteserver='backup.example' />
  <REDMESSAGE amessage='off' bmessage='on' newpost='yes' />
  <WEBSITE>Reading Room</WEBSITE>
  <SECTION>
    <MAINMENU options='ISADMIN'>
      <MENUTEXT id='Home'>Home</MENUTEXT>
      <MENUURL job='view'>/rpt.aspx?a=1|b=2</MENUURL>
      <MENUTEXT>Old</MENUTEXT>
      <MENUCONDITIONS disable='on' />
      <MENUTEXT>Readers</MENUTEXT>
      <MENUURL>Reader.aspx</MENUURL>
      <MENUCONDITIONS options='ISMEMBER|NEW' level='2' />
    </MAINMENU>
  </SECTION>
  <DOMAINTYPE><DOMAIN NAME='School' MAINMENU='mainmenu' OPTIONS='HOLDING|LOCALDB' /></DOMAINTYPE>
  <PAGEPROPERTIES>
    <PAGE FILENAME='Reader.aspx' OPTIONS='ISADMIN' MENUID='m1' />
    <PAGE FILENAME='Book.aspx' HELP='Book.HTML' />
  </PAGEPROPERTIES>
  <FUNCTIONLIST>
    <FUNCTIONS WEBMENU='Main'>
      <FUNCTION NAME='Favorite' />
      <FUNCTION NAME='HomePage' AJAXCLASS='Home' />
    </FUNCTIONS>
  </FUNCTIONLIST>
</APPCFG>";

        [Fact]
        public void SettingsFileFillsMenusPagesFunctionsAndFlags()
        {
            string file = Path.Combine(Path.GetTempPath(), "melrabex-appcfg-" + Guid.NewGuid().ToString("N") + ".dat");
            File.WriteAllText(file, AppCfg);
            AjaxFunction.Buildins = null; // as at a fresh start: the function list is built once per process
            try
            {
                Assert.True(App.SetAppValue("CfgXmlFile", file));
                Assert.False(App.SetAppValue("nosuchkey", "1"));
                App.LoadSystemSetting();
            }
            finally
            {
                File.Delete(file);
            }

            // flags and values, from attributes and from text elements
            Assert.True(ActiveUserList.SYSFLAG_IPCONTROL);
            Assert.False(ActiveUserList.SYSFLAG_BOTTOMMENU);
            Assert.Equal(30, App.m_PageLength);
            Assert.Equal("Reading Room", App.m_WebSiteName);
            Assert.False(App.m_ErrorReport);
            Assert.Equal("http://backup.example/", App.m_RemoteServer);
            Assert.False(ActiveUserList.REDMESSAGE_AMESSAGE);
            Assert.True(ActiveUserList.REDMESSAGE_BMESSAGE);
            Assert.True(ActiveUserList.REDMESSAGE_NEWPOST);

            // a menu inside an unknown wrapper; the disabled item is dropped
            WebMenuItemList menu = App.m_WebMenuList["mainmenu"];
            Assert.NotNull(menu);
            Assert.True(menu.IsOptionOn(55));
            Assert.Equal(2, menu.Count);
            Assert.Equal("home", menu[0].m_SecurityID);
            Assert.Equal("rpt.aspx?a=1&b=2", menu[0].m_Url);
            Assert.True(menu[0].m_ClientURL);
            Assert.Equal("view", menu[0].m_JobName);
            Assert.Equal("MENU1", menu[1].m_SecurityID);
            Assert.Equal("reader.aspx", menu[1].m_ScriptName);
            Assert.True(menu[1].IsOptionOn(36) && menu[1].IsOptionOn(61));
            Assert.Equal(2, menu[1].m_Level);

            // the domain finds the menu parsed before it
            DomainType domain = App.m_DomainTypeList.GetDomainType(0);
            Assert.Same(menu, domain.m_MainMenu);
            Assert.Equal(DomainType.HASHOLDING | DomainType.HASLOCALDB, domain.m_Options);

            // pages are found by file name, unknown ones give the empty first page
            PageProperties reader = App.m_ApplicationPages["reader.aspx"];
            Assert.Equal("reader", reader.m_FileName);
            Assert.Equal("m1", reader.m_MenuID);
            Assert.True(reader.IsOptionOn(55));
            Assert.Equal("book.html", App.m_ApplicationPages["Book"].m_HelpFile);
            Assert.Equal("", App.m_ApplicationPages["nosuch.aspx"].m_FileName);

            // only functions with a handler get an index
            Assert.Equal(2, AjaxFunction.HomePageIdx);
            Assert.Equal(0, AjaxFunction.FavoriteIdx);
            Assert.Equal("AJAX_Home", AjaxFunction.Buildins.GetAjaxFunctionInfo(AjaxFunction.HomePageIdx).AjaxFunHandler);
        }

        [Fact]
        public void SystemExpiresIsSetAfterTheExpiryDate()
        {
            Assert.True(DateTime.Today > WebPageLib.CookiesExpires);
            Assert.True(App.SystemExpires);
            App.VerifySotfwareLicense(null);
            Assert.True(App.SystemExpires);
        }

        [Fact]
        public void IPControlCountsMatchesOfSubnetsAndShortAddresses()
        {
            App.m_IPDBConnection = null;
            App.m_IPAddressList.Add("198.51.100.1", new IPAccessCtrl("198.51.100.1", 0));
            App.BuildIPAddressList();
            Assert.Empty(App.m_IPAddressList);
            IPAccessCtrl ctrl;
            Assert.False(App.AccessDenied("10.0.0.8", out ctrl));
            Assert.Null(ctrl);

            Assert.True(App.SetAppValue("ipdbconnection", "Data Source=127.0.0.1,9;Initial Catalog=IPDB;Connect Timeout=1"));
            IPAccessCtrl subnet = new IPAccessCtrl("10.0.0.*", 1);
            IPAccessCtrl local = new IPAccessCtrl("127.0.0.1", 5);
            App.m_IPAddressList.Add(subnet.IPAddr, subnet);
            App.m_IPAddressList.Add(local.IPAddr, local);
            App.m_IPAddressList.Add("10.0.0.8", new IPAccessCtrl("10.0.0.8", 99));
            IPAccessCtrl banned = new IPAccessCtrl("10.1.0.5", 10);
            App.m_IPAddressList.Add(banned.IPAddr, banned);

            Assert.False(App.AccessDenied("10.0.0.8", out ctrl));
            Assert.Same(subnet, ctrl);
            Assert.False(App.AccessDenied("127.0.0.1", out ctrl));
            Assert.Same(local, ctrl);
            Assert.False(App.AccessDenied("127.0.0.2", out ctrl));
            Assert.Null(ctrl);
            Assert.Equal(1, subnet.AccessCount);
            Assert.Equal(1, local.AccessCount);
            Assert.True(App.AccessDenied("10.1.0.5", out ctrl)); // the IPDB counter update fails quietly here
            Assert.Equal(1, banned.AccessCount);

            ActiveUserList.SYSFLAG_DISABLEIPCONTROL = true;
            try
            {
                Assert.False(App.AccessDenied("10.0.0.9", out ctrl));
                Assert.Equal(1, subnet.AccessCount);
            }
            finally
            {
                ActiveUserList.SYSFLAG_DISABLEIPCONTROL = false;
            }
        }

        [Fact]
        public void RestrictedAddressFailsSessionCheckUntilCleaned()
        {
            UserSessionBase last;
            ActiveUserConnections.Cache.AddRestrictionIPAddr("10.0.0.7", "test");
            ActiveUserConnections.Cache.AddRestrictionIPAddr("10.0.0.7", "again");
            Assert.Equal("test", ActiveUserConnections.Cache.m_RestrictionIPAddr["10.0.0.7"]);
            Assert.False(App.VerifyUserSession("10.0.0.7", 0, out last));
            Assert.True(App.VerifyUserSession("10.0.0.6", 0, out last));
            ActiveUserConnections.Cache.CleanSessionByIPAddress("10.0.0.7");
            Assert.True(App.VerifyUserSession("10.0.0.7", 0, out last));
        }

        [Fact]
        public void TrafficRestrainerKeepsVolumeUnderLimitWithinWindow()
        {
            TrafficRestrainer traffic = new TrafficRestrainer(30, 8);
            Assert.True(traffic.AddVolume(5));
            Assert.True(traffic.AddVolume(3));
            Assert.False(traffic.AddVolume(1));
            Assert.Equal(8, traffic.TotalVolume);

            TrafficRestrainer shortWindow = new TrafficRestrainer(0, 8);
            Assert.True(shortWindow.AddVolume(8));
            Thread.Sleep(20);
            Assert.True(shortWindow.AddVolume(8));
            Assert.True(new TrafficRestrainer(30, 0).AddVolume(1000));
        }

        // a page's first menu item comes from the first menu list that links the page
        [Fact]
        public void FirstMenuItemComesFromTheFirstListLinkingThePage()
        {
            WebMenuCollection menus = App.m_WebMenuList;
            try
            {
                WebMenuItemList main = new WebMenuItemList("mainmenu"), second = new WebMenuItemList("second");
                main.Add(new WebMenuItem("Readers", "Reader.aspx") { m_SecurityID = "reader" });
                main.Add(new WebMenuItem("Home", "Home.aspx") { m_SecurityID = "mainmenu" });
                second.Add(new WebMenuItem("Reader", "Reader.aspx?id=2") { m_SecurityID = "second" });
                App.m_WebMenuList = new WebMenuCollection();
                App.m_WebMenuList.Add(main);
                App.m_WebMenuList.Add(second);
                Assert.Same(main[1], App.FindFirstMenuItem("reader.aspx"));
            }
            finally
            {
                App.m_WebMenuList = menus;
            }
        }
    }
}
