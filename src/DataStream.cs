/*
 * Splits a stream of byte chunks into text lines on a background thread. AddDataBuffer queues a
 * chunk under a lock and signals the worker. The worker dequeues chunks, prepends the bytes left
 * from the previous chunk, and hands the result to ProcessRwaData, which passes each complete line
 * to the callback. When the queue runs dry after some chunks were handled, the callback receives
 * null as an end-of-batch signal. Setting ShouldStop ends the worker loop, after which the queue
 * is cleared.
 */
namespace MelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Web.UI;

    public class DataStream
    {
        
        protected TextLineReadyCallback CallbackDelegate;
        private Queue<byte[]> DataBuffer;
        protected byte[] BufferLeftover;

        public bool ShouldStop;
        private bool bBusy;        //data is in processing

        protected Thread InvenThread;
        private EventWaitHandle _ActionEvent;

        //Process funtion
        public delegate void TextLineReadyCallback(string Text);


        public DataStream(TextLineReadyCallback callback)
        {
            CallbackDelegate = callback;
            DataBuffer = new Queue<byte[]>();

            // The worker creates _ActionEvent itself. Until it has, SetEvent does nothing, and
            // chunks queued earlier are picked up by the worker's 100 ms polling instead.
            InvenThread = new Thread(DataProcessor);
            InvenThread.Start();
        }

        public void Reset()
        {
            lock (DataBuffer)
            {
                DataBuffer.Clear();
                BufferLeftover = null;
            }
        }
        public bool HasData()
        {
            // bBusy stays true after the last chunk is dequeued until that chunk has been split,
            // so this does not report false too early.
            return DataBuffer.Count > 0 || bBusy;
        }
        public void WaitForCompleted()
        {
            // Polls every 500 ms. Once ShouldStop is set, it waits only for the chunk in progress
            // and no longer for queued ones.
            while ((!ShouldStop && DataBuffer.Count > 0) || bBusy)
                Thread.Sleep(500);
        }
        private byte[] GetDataBuffer()
        {
            byte[] obj;
            if (DataBuffer.Count > 0)
                lock (DataBuffer)
                {
                    obj = DataBuffer.Dequeue();
                }
            else /// No new data
                return null;
            return obj;
        }
        public void AddDataBuffer(byte [] buffer)
        {
            lock(DataBuffer)
            {
                DataBuffer.Enqueue(buffer);
            }
            SetEvent();
        }
        public void SetEvent()
        {
            if (_ActionEvent == null) return;
            _ActionEvent.Set();
        }
        //Data Processor
        private void DataProcessor()
        {
            _ActionEvent = new AutoResetEvent(false);

            int data_len = 0;
            while (!ShouldStop)
            {
                try
                {
                    bBusy = true;

                    #region Get data from buffer
                    var buffer = GetDataBuffer();
                    if (buffer == null)
                    {
                        /// If we have a line to send
                        if (data_len > 0 && CallbackDelegate != null)
                        {
                            // data_len counts chunks since the last null signal, so null is sent
                            // once per batch rather than on every idle pass. Bytes without a line
                            // end stay in BufferLeftover and are not passed with it.
                            CallbackDelegate(null);
                            data_len = 0;
                        }

                        bBusy = false;

                        _ActionEvent.Reset();
                        // Waits at most 100 ms, so ShouldStop is rechecked even when no producer
                        // signals.
                        _ActionEvent.WaitOne(100, false);
                        continue;
                    }
                    #endregion

                    data_len++;
                    if (BufferLeftover != null)
                    {
                        var b = new byte[BufferLeftover.Length + buffer.Length];
                        Array.Copy(BufferLeftover, 0, b, 0, BufferLeftover.Length);
                        Array.Copy(buffer, 0, b, BufferLeftover.Length, buffer.Length);
                        BufferLeftover = null;
                        ProcessRwaData(b);
                    }
                    else
                        ProcessRwaData(buffer);
                }
                catch (Exception)
                {
                }
            }
            bBusy = false;
            DataBuffer.Clear();
        }

        public virtual void ProcessRwaData(byte[] buffer)
        {
            try
            {
                int i = 0, start = 0;
                while (i < buffer.Length)
                {
                    var b = buffer[i++];
                    // Each CR or LF byte closes a segment that includes that byte, and a one-byte
                    // segment such as the LF after a CR is skipped. For the bytes "ab\r\ncd", the
                    // callback gets "ab\r", the LF is dropped, and "cd" is kept for the next
                    // chunk.
                    if (b == 13 || b == 10)
                    {
                        if (i - start > 1)
                        {
                            // CR and LF bytes never occur inside a multi-byte UTF-8 sequence, so a
                            // character split across chunks waits in the leftover and is decoded
                            // whole.
                            var str = Encoding.UTF8.GetString(buffer, start, i - start);
                            CallbackDelegate(str);
                        }
                        start = i;
                    }
                }

                //keep data left over in buffer
                int left = buffer.Length - start;
                BufferLeftover = new byte[left];
                Array.Copy(buffer, start, BufferLeftover, 0, left);
            }
            catch (Exception)
            {
            }
        }
    }
}
