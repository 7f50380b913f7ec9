<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        System.Reflection.Assembly pages = typeof(www.marcxml.com.HomePage).Assembly;
        MelraBex.ActiveUserList app = new MelraBex.ActiveUserList();
        app.SystemInitialize("MelraBex", 1, "MelraBex", "MelraBex.", pages);
        app.ScanCurrentAssembly(pages);
        app.CheckRuntimePersistentObjects();
    }

    void Application_End(object sender, EventArgs e)
    {
        MelraBex.DataProcessorsBase.ShutdownAllService();
    }

    void Session_End(object sender, EventArgs e)
    {
        MelraBex.ActiveUserConnections.Cache.IISSessionEnd(Session.SessionID);
    }
</script>
