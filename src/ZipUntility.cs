/*
 * Builds ZIP archives with SharpZipLib. An instance wraps one ZipOutputStream, either over a
 * MemoryStream (parameterless constructor) or over a newly created file. Entries are added with
 * AddFile, and the archive is completed by Close, GetZipDataArray or SaveZipFile, each of which
 * finishes the stream. The static helpers zip a single string, byte array or file in one call, and
 * UnZipData returns the first entry of an archive held in memory. Most methods log failures
 * through DataProcessorsBase.DumpError instead of throwing; OutputZipFile(string, string) and
 * UnZipData have no such handler.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.Reflection;

namespace MelraBex
{
    public class ZipUntility
    {
        /// <summary>
        /// Backing buffer for the in-memory archive; only the parameterless constructor sets it,
        /// and GetZipDataArray and SaveZipFile read it.
        /// </summary>
        private MemoryStream newStream;
        private ZipOutputStream strmZipStream;

        public ZipUntility()
        {
            newStream = new MemoryStream();
            strmZipStream = new ZipOutputStream(newStream);
        }

        /// <summary>
        /// Writes straight to the named file at compression level 6. GetZipDataArray and
        /// SaveZipFile read the memory buffer, so they go with the parameterless constructor, while
        /// Close completes the file written here.
        /// </summary>
        public ZipUntility(string zipfile)
        {
            strmZipStream = new ZipOutputStream(File.Create(zipfile));
            strmZipStream.SetLevel(6);
        }

        /// <summary>
        /// Finish writes the archive's closing directory; Close then also closes the underlying
        /// stream.
        /// </summary>
        public void Close()
        {
            strmZipStream.Finish();
            strmZipStream.Close();
        }

        /// <summary>
        /// Adds one entry named title holding orgdata encoded with theEncoding, compressed at level
        /// 9; any error is logged, not thrown.
        /// </summary>
        public void AddFile(string title, string orgdata, Encoding theEncoding)
        {
            try
            {
                byte[] bytedata = theEncoding.GetBytes(orgdata);

                ZipEntry entry = new ZipEntry(title);
                strmZipStream.PutNextEntry(entry);
                strmZipStream.SetLevel(9);
                strmZipStream.Write(bytedata, 0, bytedata.Length);
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex, MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
            }
        }

        /// <summary>
        /// Reads FileName whole into memory and stores it under its path minus the first PrefixLeng
        /// + 1 characters, the extra one skipping the separator: with PrefixLeng 7 for "C:\data",
        /// "C:\data\a\b.txt" becomes "a\b.txt". Size and CRC-32 are set on the entry before
        /// PutNextEntry.
        /// </summary>
        public void AddFile(string FileName, int PrefixLeng)
        {
            try
            {
                #region
                //将要压缩的文件读入文件流
                FileStream fs = File.OpenRead(FileName);

                //通过文件流建立缓冲区
                byte[] buffer = new byte[fs.Length];

                //将文件存入缓冲区
                fs.Read(buffer, 0, buffer.Length);

                //创建一个压缩实体实例
                ZipEntry entry = new ZipEntry(FileName.Substring(PrefixLeng + 1));

                //压缩实体的一些属性
                entry.DateTime = DateTime.Now;
                entry.Size = fs.Length;

                fs.Close();   //关闭文件流

                //创建一个CRC实体
                Crc32 crc = new Crc32();
                crc.Reset();
                crc.Update(buffer);
                entry.Crc = crc.Value;

                //将压缩实体入栈
                strmZipStream.PutNextEntry(entry);

                //将缓冲区的数据添加到压缩文件里
                strmZipStream.Write(buffer, 0, buffer.Length);
                #endregion
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex, MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
            }
        }

        /// <summary>
        /// Finishes the archive and returns the memory buffer's bytes. The stream is closed in the
        /// finally block either way, and null is returned after a logged failure.
        /// </summary>
        public byte[] GetZipDataArray()
        {
            try
            {
                strmZipStream.Finish();
                newStream.Flush();
                return newStream.ToArray();
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex, MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
            }
            finally
            {
                strmZipStream.Close();
            }
            return null;
        }
        /// <summary>
        /// Finishes the in-memory archive and writes its bytes to file, replacing any existing
        /// file.
        /// </summary>
        public void SaveZipFile(string file)
        {
            try
            {
                strmZipStream.Finish();
                newStream.Flush();
                BinaryWriter bw
                    = new BinaryWriter(new FileStream(file, FileMode.Create, FileAccess.Write));
                bw.Write(newStream.ToArray(), 0, (int)newStream.Length);
                bw.Flush();
                bw.Close();
                strmZipStream.Close();
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex, MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
            }
        }

        /// <summary>
        /// Writes orgdata as UTF-8 to a file named title in the static working directory, then
        /// returns a one-entry ZIP of the same bytes built by BuildZipData.
        /// </summary>
        public static byte[] OutputZipFile(string title, string orgdata)
        {
            FileStream fileStream = new FileStream(DataProcessorsBase._staticWorkingDir + title, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fileStream);
            bw.Write(Encoding.UTF8.GetBytes(orgdata));
            bw.Flush();
            bw.Close();

            fileStream.Close(); // Close File                    

            byte[] bytedata = Encoding.UTF8.GetBytes(orgdata);
            return BuildZipData(title, bytedata);
        }

        /// <summary>
        /// Zips orgdata into a fresh memory buffer as a single entry named title. Finish and Close
        /// run outside the try block, so bytes are still returned after a logged write failure.
        /// </summary>
        public static byte[] BuildZipData(string title, byte[] orgdata)
        {
            MemoryStream newStream = new MemoryStream();
            ZipOutputStream strmZipStream = new ZipOutputStream(newStream);
            try
            {
                ZipEntry entry = new ZipEntry(title);
                strmZipStream.PutNextEntry(entry);
                strmZipStream.SetLevel(9);
                strmZipStream.Write(orgdata, 0, orgdata.Length);
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex, MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
            }
            strmZipStream.Finish();
            strmZipStream.Close();

            newStream.Flush();
            return newStream.ToArray();
        }
        /// <summary>
        /// Streams infilename into a new ZIP file as one entry named title, 1024 bytes at a time,
        /// so the input is never held in memory whole. It returns false after logging any failure;
        /// the finally block still finishes and closes the archive and closes the source.
        /// </summary>
        public static bool OutputZipFile(string zipfilename, string title, string infilename)
        {
            ZipOutputStream strmZipStream = new ZipOutputStream(new FileStream(zipfilename, FileMode.Create, FileAccess.Write));
            

            FileStream _source = null;

            try
            {
                ZipEntry entry = new ZipEntry(title);
                strmZipStream.PutNextEntry(entry);
                strmZipStream.SetLevel(9);

                _source = new FileStream(infilename, FileMode.Open, FileAccess.Read);

                byte[] bytedata = new byte[1024];
                int readbytes = 0;
                while ((readbytes = _source.Read(bytedata, 0, 1024)) > 0)
                {
                    strmZipStream.Write(bytedata, 0, readbytes);
                }
                RequestHistory.RuntimeLogging("OutputZipFile:{0}", zipfilename);
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex, MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
                return false;
            }
            finally
            {
                strmZipStream.Finish();
                strmZipStream.Close();
                if (_source != null)
                {
                    _source.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the data of the first entry only; an entry whose header gives no size is copied
        /// to its end. Otherwise the buffer is filled in reads of at most 2048 bytes: a 5000-byte
        /// entry takes reads of 2048, 2048 and 904, and the following 0-byte request ends the loop.
        /// An archive with no entries yields a one-byte array rather than null.
        /// </summary>
        public static byte[] UnZipData(byte[] byteArray)
        {
            ZipInputStream strmZipStream
                = new ZipInputStream(new MemoryStream(byteArray));

            int len = 0;
            ZipEntry ze;
            while ((ze = strmZipStream.GetNextEntry()) != null)
            {
                if (ze.Size < 0)    // size not in the header: read to the end of the entry
                {
                    MemoryStream ms = new MemoryStream();
                    strmZipStream.CopyTo(ms);
                    return ms.ToArray();
                }
                byte[] tmpEntry = new byte[ze.Size];

                while (true)
                {
                    int BufferSize = 2048;
                    int iRead = strmZipStream.Read(tmpEntry, len, Math.Min(BufferSize, tmpEntry.Length - len));
                    if (iRead <= 0)
                    {
                        break;
                    }
                    len += iRead;
                }
                return tmpEntry;
            }
            return new byte[1];
        }

    }

}
