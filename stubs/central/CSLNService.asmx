<%@ WebService Language="C#" Class="CSLNService" %>
// Stands in for the central server's CSLNService SOAP service (document/literal, http://tempuri.org/): the
// operations MelraBex calls. Uploads are stored in its Uploads table, synchronisation data comes from its own
// tables; registration and licence operations always refuse.
using System.Web.Services;
using C = MelraBex.CSLNService;

[WebService(Namespace = "http://tempuri.org/")]
public class CSLNService : WebService
{
    [WebMethod]
    public C.ExternalRegistrationInfo ExternalAppRegistration(string ServicePassword, string SystemID, string UserName, string Password)
    {
        return null;
    }

    [WebMethod]
    public C.CSLNOneRegistrationInfo CSLNOneRegister(string AccountID, string Password, string SystemID, string MachineName, string MacAddress, string Version, string ClientType, string Notes)
    {
        return new C.CSLNOneRegistrationInfo { LocalSystem = false };
    }

    [WebMethod]
    public bool UploadHistorylogs(string AccountID, string Password, byte[] Buffer)
    {
        return CentralData.SaveUpload(AccountID, "Historylogs", Buffer);
    }

    [WebMethod]
    public bool UploadDatasets(string AccountID, string Password, byte[] Buffer)
    {
        return CentralData.SaveUpload(AccountID, "Datasets", Buffer);
    }

    [WebMethod]
    public C.SynchronizationContainer GetSynchronizationData(C.ConnectCredentials Credentials, string query)
    {
        return CentralData.GetSynchronizationContainer(query);
    }
}
