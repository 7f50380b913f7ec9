/*
 * Fetches data from the remote service as zipped, binary-serialized objects and turns service
 * records into local form data. The constructor derives LogServer from the service URL. Each fetch
 * method builds a query URL on LogServer and downloads through GetHttpBinaryData. It then reads
 * the bytes that ReceivedData gathered in storeStream, unzips them and deserializes the expected
 * type. storeStream is instance state that every fetch on the object reuses and replaces.
 * BuildSynchronizationQuery and GetSynchronizationData instead call the web service directly with
 * a date-range SQL text.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.IO;

namespace MelraBex
{
    public class DownloadFormData : SynchronizationBase
    {
        /// <summary>
        /// Static and shared by all instances; counts calls to the two GetRemote methods, including
        /// failed ones.
        /// </summary>
        public static int DownloadCount = 0;
        System.IO.MemoryStream storeStream = null;

        public SynchStatus LocalDatabaseSyncStatus;

        /// <summary>
        /// Returns the service URL up to "CSLNService.asmx", or an empty string when that name is
        /// missing or sits at the very start.
        /// </summary>
        public string GetHomeURL()
        {
            MelraBex.CSLNService.CSLNService svc = new MelraBex.CSLNService.CSLNService();
            string url = svc.Url;
            int pos = url.IndexOf("CSLNService.asmx");
            if (pos < 1)
                return "";


            return  url.Substring(0, pos);
        }
        public DownloadFormData()
        {
            // With an empty home URL, LogServer is just the bare page name with its query prefix.
            LogServer = GetHomeURL()  + "LogFilesTransfer.aspx?date=";
            storeStream = new MemoryStream();
        }
 
        public FormDataSets GetSynchronizationFormDataSets(string query)
        {
            DownloadProgress = new DownLoadJob();

            try
            {
                // The query is encrypted, and each '+' in the result becomes '$' before it goes
                // into the URL.
                string q = Utils.Encrypt(query, "<encryption-key>").Replace("+", "$");
                string localurl = LogServer + "$formdata&query=" + q;

                // A zero return is treated as nothing received, and the method returns null.
                if (GetHttpBinaryData(localurl) == 0)
                    return null;
                BinaryFormatter serializer = new BinaryFormatter();
                storeStream.Position = 0;
                storeStream.Flush();
                // ToArray copies the whole stream regardless of Position, so these bytes are
                // everything ReceivedData wrote.
                byte[] rawdata = ZipUntility.UnZipData(storeStream.ToArray());
                // From here on, storeStream holds the unzipped data, which the deserializer reads
                // from its start.
                storeStream = new MemoryStream(rawdata);
                return (FormDataSets)serializer.Deserialize(storeStream);
            }
            catch (Exception ex)
            {
                RuntimeError.DumpError(ex);
            }
            return null;
        }

        public MelraBex.CSLNService.SynchronizationContainer GetSynchronizationContainer(string query)
        {
            try
            {
                // Unlike the formdata requests, this query is only URL-encoded, not encrypted.
                string localurl = LogServer + "$Syncdata&query=" + HttpUtility.UrlEncode(query);

                if (GetHttpBinaryData(localurl) == 0)
                    return null;
                BinaryFormatter serializer = new BinaryFormatter();
                storeStream.Position = 0;
                storeStream.Flush();
                byte[] rawdata = ZipUntility.UnZipData(storeStream.ToArray());
                storeStream = new MemoryStream(rawdata);
                return (MelraBex.CSLNService.SynchronizationContainer)serializer.Deserialize(storeStream);
            }
            catch (Exception ex)
            {
                RuntimeError.DumpError(ex);
            }
            return null;
        }

        public FormDataSetsCollections GetRemoteFormDataContainer(string query)
        {
            try
            {
                DownloadCount++;
                string q = Utils.Encrypt(query, "<encryption-key>").Replace("+", "$");
                string localurl = LogServer + "$formdata&query=" + q;

                if (GetHttpBinaryData(localurl) == 0)
                    return null;
                BinaryFormatter serializer = new BinaryFormatter();
                storeStream.Position = 0;
                storeStream.Flush();
                byte[] rawdata = ZipUntility.UnZipData(storeStream.ToArray());
                storeStream = new MemoryStream(rawdata);
                return (FormDataSetsCollections)serializer.Deserialize(storeStream);
            }
            catch (Exception ex)
            {
                RuntimeError.DumpError(ex);
            }
            return null;
        }

        public FormDataSets GetRemoteFormDataSets(string dataname, string query)
        {
            try
            {
                DownloadCount++;
                string q = Utils.Encrypt(query, "<encryption-key>").Replace("+", "$");
                string localurl = LogServer + "$formdata&query=" + q;

                if (GetHttpBinaryData(localurl) == 0)
                    return null;
                BinaryFormatter serializer = new BinaryFormatter();
                storeStream.Position = 0;
                storeStream.Flush();
                byte[] rawdata = ZipUntility.UnZipData(storeStream.ToArray());
                storeStream = new MemoryStream(rawdata);
                FormDataSets dataSets = (FormDataSets)serializer.Deserialize(storeStream);
                // DataName is set even when dataname is null. Only a non-null name also stores the
                // unzipped bytes in the file that CSLNFilesDataAccess.GetFileName returns,
                // overwriting any older file.
                dataSets.DataName = dataname;
                if (dataname != null)
                {
                    BinaryWriter fileWriter = new BinaryWriter(new FileStream(CSLNFilesDataAccess.GetFileName(dataname), FileMode.Create, FileAccess.Write));
                    fileWriter.Write(rawdata, 0, rawdata.Length);
                    fileWriter.Flush();
                    fileWriter.Close();
                }

                return dataSets;
            }
            catch (Exception ex)
            {
                RuntimeError.DumpError(ex);
            }
            return null;
        }

        /// <summary>
        /// The first chunk of a download starts a new stream and later chunks are appended, so
        /// storeStream ends up holding the whole response.
        /// </summary>
        public override void ReceivedData(byte[] buffer, int readcount, bool first)
        {
            if (first)
                storeStream = new MemoryStream();
            storeStream.Write(buffer, 0, readcount);
        }

        /// <summary>
        /// Builds a new credentials object from the base class's ServiceAccountID and
        /// ServicePassword on every read.
        /// </summary>
        public MelraBex.CSLNService.ConnectCredentials AccessCredentials
        {
            get
            {
                MelraBex.CSLNService.ConnectCredentials cred = new MelraBex.CSLNService.ConnectCredentials();
                cred.AccountID = this.ServiceAccountID;
                cred.Password = this.ServicePassword;
                return cred;
            }
        }

        /// <summary>
        /// Chooses the date column by table: Updated for Bibliographics and LibraryProfile,
        /// CreateTime for the listed tables and both image tables, checkout or checkin time for
        /// Circulation, and lastupdate for everything else. A dateend before year 2000, such as
        /// default(DateTime), means no upper bound. Dates are written in the "s" format,
        /// yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        public string BuildSynchronizationQuery(string table, DateTime lastupdate, DateTime dateend)
        {
            string query;
            if (table == "Bibliographics")
            {

                if (dateend.Year < 2000)
                    query = string.Format("SELECT * from {0} with(nolock) where Updated>='{1:s}'", "Bibliographics", lastupdate);
                else
                    query = string.Format("SELECT * from {0} with(nolock) where Updated>='{1:s}' and Updated<='{2:s}'", "Bibliographics", lastupdate, dateend);
            }
            else if (table == "Location" || table == "Department" || table == "PatronCheckin" || table == "History" || table == "FlowRecords" || table == "SerialsReceiving" || table == "ShelfLabels" || table == "RfidReferring" || table == "WechatReferring")
            {
                if (dateend.Year < 2000)
                    query = string.Format("SELECT * from {0} with(nolock) where CreateTime>='{1:s}'", table, lastupdate);
                else
                    query = string.Format("SELECT * from {0} with(nolock) where CreateTime>='{1:s}' and CreateTime<='{2:s}'", table, lastupdate, dateend);
            }
            else if (table == "LibraryProfile")
            {
                if (dateend.Year < 2000)
                    query = string.Format("SELECT * from {0} with(nolock) where Updated>='{1:s}'", "LibraryProfile", lastupdate);
                else
                    query = string.Format("SELECT * from {0} with(nolock) where Updated>='{1:s}' and Updated<='{2:s}'", "LibraryProfile", lastupdate, dateend);
            }
            else if (table == "Circulation")
            {
                // A row matches when either time falls in range; the checkin lower bound is strict
                // (>) while the checkout lower bound is inclusive (>=).
                if (dateend.Year < 2000)
                    query = string.Format("SELECT * from {0} with(nolock) where Checkouttime>='{1:s}' or Checkintime>'{1:s}'", "Circulation", lastupdate);
                else
                    query = string.Format("SELECT * from {0} with(nolock) where (Checkouttime>='{1:s}' and Checkouttime<='{2:s}') or (Checkintime>'{1:s}' and Checkintime<='{2:s}')", "Circulation", lastupdate, dateend);
            }
            else if (table == "ImagesLibrary")
            {
                if (dateend.Year < 2000)
                    query = string.Format("SELECT * from {0} with(nolock) where CreateTime>='{1:s}'", "ImagesLibrary", lastupdate);
                else
                    query = string.Format("SELECT * from {0} with(nolock) where CreateTime>='{1:s}' and CreateTime<='{2:s}'", "ImagesLibrary", lastupdate, dateend);
            }
            else if (table == "Images")
            {
                if (dateend.Year < 2000)
                    query = string.Format("SELECT * from {0} with(nolock) where CreateTime>='{1:s}'", "Images", lastupdate);
                else
                    query = string.Format("SELECT * from {0} with(nolock) where CreateTime>='{1:s}' and CreateTime<='{2:s}'", "Images", lastupdate, dateend);
            }
            else
            {
                if (dateend.Year < 2000)
                    query = string.Format("SELECT * from {0} with(nolock) where lastupdate>='{1:s}'", table, lastupdate);
                else
                    query = string.Format("SELECT * from {0} with(nolock) where lastupdate>='{1:s}' and lastupdate<='{2:s}'", table, lastupdate, dateend);
            }
            return query;
        }

        public MelraBex.CSLNService.SynchronizationContainer GetSynchronizationData(string table, DateTime lastupdate, DateTime dateend)
        {
            string query = BuildSynchronizationQuery(table, lastupdate, dateend);
            try
            {
                MelraBex.CSLNService.CSLNService svc = new MelraBex.CSLNService.CSLNService();
                // Errors from the service call are dumped and turned into a null result.
                return svc.GetSynchronizationData(AccessCredentials, query);

            }
            catch (Exception ex)
            {
                RuntimeError.DumpError(ex);
            }
            return null;
        }

        /// <summary>
        /// Copies RecordID and turns every Atom into a FormData item; on an error, the partly
        /// filled object is still returned.
        /// </summary>
        static public FormDataList CreateBzObject(MelraBex.CSLNService.SyncFormData rmtBzobj)
        {
            FormDataList bzobj = new FormDataList();
            try
            {
                bzobj.RecordID = rmtBzobj.RecordID;
                foreach (MelraBex.CSLNService.Atom atm in rmtBzobj.DataList)
                {
                    FormData itm = FormDataList.CreateItem(atm.Name, atm.Value);
                    bzobj.AddItem(itm);
                }
            }
            catch (Exception ex)
            {
                RuntimeError.DumpError(ex);
            }
            return bzobj;
        }

        public void BuildFormDataContainer(FormDataContainer results, string query)
        {
            try
            {
                MelraBex.CSLNService.SynchronizationContainer container = GetSynchronizationContainer(query);
                // A failed download or an empty update list leaves results unchanged.
                if (container == null || container.UpdatedList.Length == 0)
                    return;
                foreach (MelraBex.CSLNService.SyncFormData attm in container.UpdatedList)
                {
                    FormDataList bzobj = CreateBzObject(attm);
                    results.Add(bzobj);
                }
            }
            catch (Exception ex)
            {
                RuntimeError.DumpError(ex);
            }
        }
    }
}
