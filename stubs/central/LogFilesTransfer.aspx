<%@ Page Language="C#" %>
<%-- Stands in for the central server's download page: LogFilesTransfer.aspx?date=$formdata&query=<query encrypted
     by Utils.Encrypt, '+' sent as '$'> answers the rows of the query as a zipped BinaryFormatter FormDataSets;
     ?date=$Syncdata&query=<query> answers a zipped SynchronizationContainer. The rows come from its own tables. --%>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        string job = Request.QueryString["date"], query = Request.QueryString["query"] ?? "";
        object data = null;
        if (job == "$formdata")
            query = MelraBex.Utils.Decrypt(query.Replace("$", "+"), "<encryption-key>");
        if (query.Length > 0 && job == "$formdata")
            data = CentralData.Query(query);
        else if (query.Length > 0 && job == "$Syncdata")
            data = CentralData.GetSynchronizationContainer(query);
        if (data == null)
            Response.StatusCode = 400;
        else
        {
            Response.ContentType = "application/octet-stream";
            Response.BinaryWrite(CentralData.Zip(data));
        }
        Response.End();
    }
</script>
