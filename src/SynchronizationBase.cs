using System;
using System.IO;
using System.Net;

namespace MelraBex
{
    // Downloads from the central server: reads the answer of a URL in blocks and hands each block to ReceivedData.
    public abstract class SynchronizationBase
    {
        public string LogServer = "";
        public DownLoadJob DownloadProgress;
        public string ServiceAccountID = "CSLN_" + (CSLNClientInfo.Cache != null ? CSLNClientInfo.Cache.LibraryId : 0);
        public string ServicePassword = Utils.ServicePassword;

        public abstract void ReceivedData(byte[] buffer, int readcount, bool first);

        // Returns the number of bytes received, 0 when nothing came.
        public int GetHttpBinaryData(string url)
        {
            RequestState state = new RequestState(this);
            try
            {
                state.Request = (HttpWebRequest)WebRequest.Create(url);
                using (WebResponse response = state.Request.GetResponse())
                using (state.ResponseStream = response.GetResponseStream())
                {
                    int count;
                    while ((count = state.ResponseStream.Read(state.BufferRead, 0, state.BufferRead.Length)) > 0)
                    {
                        ReceivedData(state.BufferRead, count, state.BufferCount == 0);
                        state.BufferCount += count;
                    }
                }
            }
            catch (Exception ex)
            {
                RuntimeError.DumpError(ex);
            }
            return state.BufferCount;
        }
    }

    public class DownLoadJob
    {
    }
}
