/*
 * Bundles an HTTP request, its response stream, a fixed read buffer and a byte count with the
 * SynchronizationBase passed in, so one object carries the state of a single request.
 */
using System.Net;
using System.IO;

namespace MelraBex
{
    public class RequestState
    {
        // This class stores the request state of the request.
        private const int BUFFER_SIZE = 1024;
        public byte[]   RequestData;
        public byte[]   BufferRead;
        public HttpWebRequest Request;
        public Stream   ResponseStream;
        public int      BufferCount;
        public SynchronizationBase ProcessBase;
       

        public RequestState(SynchronizationBase p)
        {
            ProcessBase = p;
            BufferRead = new byte[BUFFER_SIZE];
            Request = null;
            ResponseStream = null;
            BufferCount = 0;
        }
    }
}
