/*
 * Handles file uploads on a web page: a POST turns on submit mode and reads the resize option,
 * then SaveUpload collects form fields, sets the upload type, stores the file and builds a
 * redirect URL that carries the results back to the source page. Files posted through
 * Request.Files go to SaveUploaddata, which backs up the raw bytes, lets a hook resize the image
 * and passes it to the application's WriteImages, adding a thumbnail when asked. Other request
 * bodies are searched by hand for filename and Content-Type, and the raw bytes go to
 * SaveUploaddataOLD. Output naming, resizing and target choice are virtual hooks that subclasses
 * fill in; the class also offers pixel resize and crop helpers and a static client that posts a
 * file as multipart form data.
 */
using System;
using System.Web;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Collections.Specialized;
using System.Text;
using System.Net.Mail;


namespace MelraBex
{
    public class UploadPage : WebPageLib
    {
        public string UploadId = "";
        public string ModuleID = "";
        public string ImageType = "";
        public string SubmitFileName = "";
        public string TargetName = "ABCD";
        public string OutFileName = "";
        public string RedirectUrl = "";
        public bool AutoResize;
        public string ExtName = "";
        /// <summary>
        /// Defaults to true; OnInit clears it only when a resize value other than 'center' is
        /// posted.
        /// </summary>
        public bool bGetCenter = true;
        public bool IsEmailUpdate;
        public bool TypeCheck;
        public int ImagesRecordID;
        /// <summary>
        /// Index of the first byte after the part headers of a body parsed by hand; it is set only
        /// when a Content-Type header is found and otherwise keeps its earlier value.
        /// </summary>
        public int DataOffset;
        public UPLOADTYPE UploadType;
        public bool CreateThumbnail;
        public bool IsImageType;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Only POST requests switch to submit mode; any 'resize' value turns on AutoResize,
            // and only the exact value 'center' keeps centre cropping.
            if (Request.RequestType == "POST")
            {
                SubmitMode = true;
                if (Request["resize"] != null)
                {
                    AutoResize = true;
                    if (Request["resize"] == "center")
                    {
                        bGetCenter = true;
                    }
                    else
                    {
                        bGetCenter = false;
                    }
                }
            }
        }
        /// <summary>
        /// Save User Upload File
        /// </summary>

        public string SaveUpload()
        {
            // These form values may be null when absent; they are read before the upload is
            // processed because the storing steps use UploadType, UploadId and ImageKey.
            TargetName = Request.Form["TargetName"];
            ModuleID = Request.Form["ModuleID"];
            UploadId = Request.Form["UploadId"];
            SourceName = Request.Form["SourceName"];
            ImageType = Request.Form["ImageType"];
            ImageKey = Request.Form["ImageKey"];
            ImageKey = UnicodeToUTF8(ImageKey);
            if (SourceName == "mailbox.aspx")
            {
                this.IsEmailUpdate = true;
            }
            try
            {
                // Any exception from the conversion is swallowed, leaving UploadType at its prior
                // value; a valid ImageType in the query string, read next, overrides the form
                // value.
                UploadType = (UPLOADTYPE)ConvertToInt32(ImageType);
            }
            catch
            {
            }
            if (Request.QueryString["ImageType"] != null)
            {
                try
                {
                    UploadType = (UPLOADTYPE)ConvertToInt32(Request.QueryString["ImageType"]);
                }
                catch
                {
                }
            }
            // The upload runs first so that OutFileName, which the output-name hook may set, is
            // ready for the Output parameter below.
            RetrievesUploadData();
            StringBuilder RedirectUrlBuffer = new StringBuilder(CurrentPath());
            RedirectUrlBuffer.Append(HttpUtility.UrlPathEncode(SourceName));
            // UploadId is sent twice, as recordid and as UploadId, with each value URL-encoded.
            RedirectUrlBuffer.Append("?job=uploadimage&recordid=");
            RedirectUrlBuffer.Append(HttpUtility.UrlEncode(UploadId));
            RedirectUrlBuffer.Append("&UploadId=");
            RedirectUrlBuffer.Append(HttpUtility.UrlEncode(UploadId));
            RedirectUrlBuffer.Append("&ModuleID=");
            RedirectUrlBuffer.Append(HttpUtility.UrlEncode(ModuleID));
            RedirectUrlBuffer.Append("&UploadType=");
            // Append on the enum writes its ToString text: the member name, or the number when no
            // named member matches.
            RedirectUrlBuffer.Append(UploadType);
            RedirectUrlBuffer.Append("&ImageKey=");
            RedirectUrlBuffer.Append(HttpUtility.UrlEncode(ImageKey));
            RedirectUrlBuffer.Append(InFrameCtrl);
            RedirectUrlBuffer.Append("&Output=");
            // Only the part after the last backslash is sent, so 'C:\dir\out.jpg' yields
            // 'out.jpg'; with no backslash the whole name is used, and an empty OutFileName gives
            // an empty Output value.
            int pos = OutFileName.LastIndexOf("\\");
            if (pos >= 0)
            {
                RedirectUrlBuffer.Append(HttpUtility.UrlEncode(OutFileName.Substring(pos + 1)));
            }
            else
            {
                RedirectUrlBuffer.Append(HttpUtility.UrlEncode(OutFileName));
            }
            RedirectUrl = RedirectUrlBuffer.ToString();
            return RedirectUrl;
        }
        /// <summary>
        /// Byte array compare with a string
        /// </summary>
        public bool ArrayCompare(byte[] SubmitBuffer, string fieldname, int pos)
        {
            // Each char of fieldname is compared by number with the byte at pos + m, so only ASCII
            // names match byte for byte; pos + fieldname.Length must stay within the buffer or an
            // IndexOutOfRangeException is thrown.
            for (int m = 0; m < fieldname.Length; m++)
            {
                if (fieldname[m] != SubmitBuffer[pos + m])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Get Field Data
        /// </summary>
        public int RetrievesItemPos(byte[] SubmitBuffer, string fieldname)
        {
            // Returns one past the end of the first case-sensitive match, stepping over the next
            // byte as well (the opening quote after 'filename=' or the space after
            // 'Content-Type:'), e.g. 'filename=' found at 100 returns 110; a match that ends on
            // the last byte is not found because the loop stops at Length - l.
            int l = fieldname.Length;
            for (int m = 0; m < SubmitBuffer.Length - l; m++)
            {
                if (ArrayCompare(SubmitBuffer, fieldname, m) == true)
                {
                    return m + l + 1;
                }
            }
            return -1;
        }
        public string RetrievesFormItem(string fieldname)
        {
            return Request.Form[fieldname];
        }
        public void RetrievesUploadData()
        {
            try
            {
                // Files posted through the standard collection take the simple path; otherwise the
                // raw request body is read and searched by hand.
                if (Request.Files.Count > 0)
                {
                    // Only the first posted file is handled, and its declared content type, not
                    // its file name, picks the extension.
                    HttpPostedFile file = Request.Files[0];
                    string contentType = file.ContentType;
                    SubmitFileName = file.FileName;
                    ExtName = GetUploadExt(contentType);
                    // The output-name hook runs after the extension is known and before saving, so
                    // an override can set OutFileName, which SaveUploaddata then uses as its
                    // backup path.
                    this.SetOutputFileName(SubmitFileName, ExtName);
                    SaveUploaddata();
                }
                else
                {
                    SubmitFileName = "";
                    int reqLen = Request.TotalBytes;
                    byte[] SubmitBuffer = new byte[reqLen + 32];
                    SubmitBuffer = Request.BinaryRead(reqLen);
                    // The raw body is copied to the working directory under a name stamped to the
                    // minute (yyyyMMddHHmm), and FileMode.Create replaces any file with that name.
                    FileStream newFile = new FileStream(DataProcessorsBase._staticWorkingDir + DateTime.Now.ToString("yyyyMMddHHmm") + "_upload.dat", FileMode.Create, FileAccess.Write);
                    BinaryWriter writer = new BinaryWriter(newFile);
                    writer.Write(SubmitBuffer);
                    writer.Flush();
                    writer.Close();
                    newFile.Close();
                    Utils.BuildRuntimeDebugInfo("RetrievesUploadData Request.TotalBytes:{0}, SubmitBuffer.Length:{1}", Request.TotalBytes, SubmitBuffer.Length);
                    int idx = RetrievesItemPos(SubmitBuffer, "filename=");
                    if (idx != -1)
                    {
                        while ((idx < SubmitBuffer.Length) && (SubmitBuffer[idx] < 32)) idx++;
                        // Bytes below 32 after the match have been skipped; name bytes are then
                        // copied up to a CR (13) or a double quote (34), each byte widened to one
                        // char, before passing through UnicodeToUTF8 and lower-casing.
                        StringBuilder namebuf = new StringBuilder();
                        while ((idx < SubmitBuffer.Length) && (SubmitBuffer[idx] != 13) && (SubmitBuffer[idx] != 34))
                        {
                            namebuf.Append(Convert.ToChar(SubmitBuffer[idx++]));
                        }
                        idx = idx + 4;
                        SubmitFileName = UnicodeToUTF8(namebuf.ToString()).ToLower();
                    }
                    // When the body has no Content-Type header this fallback applies, and
                    // GetUploadExt maps it to '.xxx'.
                    string contentType = "application/x-www-form-urlencoded";
                    idx = RetrievesItemPos(SubmitBuffer, "Content-Type:");
                    if (idx != -1)
                    {
                        while ((idx < SubmitBuffer.Length) && (SubmitBuffer[idx] < 32)) idx++;
                        StringBuilder valuebuf = new StringBuilder();
                        while (idx < SubmitBuffer.Length && (SubmitBuffer[idx] != 13))
                        {
                            valuebuf.Append(Convert.ToChar(SubmitBuffer[idx++]));
                        }
                        // Skips the CR LF CR LF that ends the part headers: if the Content-Type
                        // line's CR sits at index 200, the file data starts at 204.
                        DataOffset = idx + 4;
                        contentType = valuebuf.ToString();
                    }
                    ExtName = GetUploadExt(contentType);
                    this.SetOutputFileName(SubmitFileName, ExtName);
                    SaveUploaddataOLD(SubmitBuffer);
                }
            }
            catch (Exception e)
            {
                // A failure in either path is logged with this method and the page's process
                // handle; fields already set stay as they are.
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }

        public System.IO.MemoryStream GetUploadData()
        {
            // Copies the whole first posted file, sized by ContentLength, into a MemoryStream that
            // starts at position 0 so it can be read back from the first byte.
            HttpPostedFile myFile = Request.Files[0];
            int nFileLen = myFile.ContentLength;
            byte[] myData = new byte[nFileLen];
            myFile.InputStream.Read(myData, 0, nFileLen);
            return new MemoryStream(myData);
        }
        //
        // Custom editor is needed
        // 
        public virtual void SetOutputFileName(string SubmitFileName, string ExtName)
        {
        }
        /// <summary>
        /// Save Uploaded File
        /// </summary>
        public void SaveTargetFile(string filename)
        {
            try
            {
                // Saves the first posted file to the given path unchanged; failures are logged
                // with the file name and not rethrown.
                RequestHistory.RuntimeLogging("SaveTargetFile: {0}", filename);
                Request.Files[0].SaveAs(filename);
            }
            catch (System.Exception e)
            {
                DataProcessorsBase.DumpError(e, filename);
            }
        }
        /// <summary>
        /// Custom editor is needed
        /// </summary>
        public virtual Bitmap GetImageResize(Bitmap oldname)
        {
            // Returning null makes SaveUploaddata skip the image write; this base hook passes the
            // bitmap through unchanged.
            return (oldname);
        }
        /// <summary>
        /// Receives the whole raw request body; DataOffset marks the first file byte when a
        /// Content-Type header was found.
        /// </summary>
        public virtual void SaveUploaddataOLD(byte[] SubmitBuffer)
        {
        }

        public virtual void SaveUploaddata()
        {
            try
            {
                // Order matters: the raw bytes are backed up to OutFileName before decoding, so
                // the original survives if building the Bitmap throws; ToArray leaves the stream
                // at position 0 for the decoder.
                System.IO.MemoryStream soMemoryStream = GetUploadData();
                SaveImageBackup(OutFileName, soMemoryStream);
                Bitmap myBitmap = new Bitmap(soMemoryStream, false);
                Bitmap sizedBitmap = GetImageResize(myBitmap);
                if (sizedBitmap != null)
                {
                    soMemoryStream = new MemoryStream();
                    // The format follows the extension of GetTargetImage: 'gif' is saved as GIF
                    // and anything else is re-encoded as JPEG; the base GetTargetImage returns
                    // null, so this step relies on an override naming the target.
                    string extname = Utils.FileExtension(GetTargetImage()).ToLower();
                    if (extname == "gif")
                    {
                        sizedBitmap.Save(soMemoryStream, ImageFormat.Gif);
                    }
                    else
                    {
                        sizedBitmap.Save(soMemoryStream, ImageFormat.Jpeg);
                    }
                    // The id returned by WriteImages names the thumbnail below; if the resize hook
                    // returned null, ImagesRecordID keeps its earlier value.
                    ImagesRecordID = ActiveUserList.m_Application.WriteImages(m_CurrentUser.GroupID, Convert.ToInt32(UploadType), ConvertToInt32(UploadId), ImageKey, extname, soMemoryStream.ToArray());
                }
                if (CreateThumbnail == true)
                {
                    // Thumbnails are 120 pixels wide with height 0, which keeps the aspect ratio;
                    // images 120 pixels wide or less get none, and the original bitmap, not the
                    // resized one, is the source.
                    string thumbnailname = Path.Combine(ActiveUserList.m_Application.m_RootDir, "Photos", "Thumbnail", "pic" + ImagesRecordID.ToString() + ".jpg");
                    CreateImageThumbnail(myBitmap, thumbnailname, 120, 0);
                }
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e, OutFileName);
            }
        }
        public virtual string GetTargetImage()
        {
            return null;
        }
        public string GetUploadExt(string ContentType)
        {
            // Maps a MIME type to an extension with a leading dot and sets IsImageType only for
            // JPEG, GIF and PNG; unknown types give '.xxx'.
            IsImageType = false;
            string targetext = ".txt";
            if (ContentType == "image/pjpeg")
            {
                IsImageType = true;
                targetext = ".jpg";
            }
            else if (ContentType == "image/jpeg")
            {
                IsImageType = true;
                targetext = ".jpg";
            }
            else if (ContentType == "image/gif")
            {
                IsImageType = true;
                targetext = ".gif";
            }
            else if (ContentType == "image/x-png" || ContentType == "image/png")
            {
                IsImageType = true;
                targetext = ".png";
            }
            else if (ContentType == "audio/mpeg")
            {
                targetext = ".mp3";
            }
            else if (ContentType == "application/octet-stream")
            {
                // Generic binary uploads are told apart by SubmitFileName, so it must be set
                // first; the check is case-sensitive, so 'DATA.CSV' on the posted-file path, where
                // the name is not lower-cased, yields '.swf'.
                if (SubmitFileName.EndsWith(".csv"))
                {
                    targetext = ".csv";
                }
                else
                {
                    targetext = ".swf";
                }
            }
            else if (ContentType == "application/x-shockwave-flash")
            {
                targetext = ".swf";
            }
            else if (ContentType == "application/pdf")
            {
                targetext = ".pdf";
            }
            else
            {
                targetext = ".xxx";
            }
            return targetext;
        }
        public void SaveImageBackup(string filename, System.IO.MemoryStream newStream)
        {
            try
            {
                // Writes the stream's full contents, whatever its current position, to filename,
                // replacing any existing file; errors are reported and not thrown, so a failed
                // backup does not stop the upload.
                FileStream backupFile = new FileStream(filename, FileMode.Create, FileAccess.Write);
                BinaryWriter writer = new BinaryWriter(backupFile);
                writer.Write(newStream.ToArray());
                writer.Flush();
                writer.Close();
                backupFile.Close();
            }
            catch (Exception e)
            {
                RuntimeInfoWriter.RuntimeReport(e);
            }
        }
        public void SaveImageBack(string filename, byte[] imgBuffer, int pos, int len)
        {
            try
            {
                // Writes len bytes of imgBuffer, starting at pos, to a new file; errors are
                // reported and not thrown.
                FileStream backupFile = new FileStream(filename, FileMode.Create, FileAccess.Write);
                BinaryWriter writer = new BinaryWriter(backupFile);
                writer.Write(imgBuffer, pos, len);
                writer.Flush();
                writer.Close();
                backupFile.Close();
            }
            catch (Exception e)
            {
                RuntimeInfoWriter.RuntimeReport(e);
            }
        }

        /*
         * Graphic operations
         */
        public Bitmap ImageResize(Bitmap myBitmap, int width, int height)
        {
            try
            {
                // Scales down by nearest-neighbour sampling, where each target pixel copies the
                // source pixel at floor(i * x_ratio), floor(j * y_ratio): 400x300 to width 200
                // with height 0 gives height 150 and both ratios 2, so target (10,5) reads source
                // (20,10). A source no wider than width comes back as the same object.
                if (myBitmap.Width <= width)
                {
                    return myBitmap;
                }
                if (height == 0)
                {
                    height = (int)(((double)width / (double)myBitmap.Width) * (double)myBitmap.Height);
                }

                Bitmap retBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                double x_ratio = (double)myBitmap.Width / (double)width;
                double y_ratio = (double)myBitmap.Height / (double)height;
                for (int i = 0; i < retBitmap.Width; i++)
                {
                    for (int j = 0; j < retBitmap.Height; j++)
                    {
                        Color color = myBitmap.GetPixel((int)Math.Floor(i * x_ratio), (int)Math.Floor(j * y_ratio));
                        retBitmap.SetPixel(i, j, color);
                    }
                }
                return retBitmap;
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return null;
        }
        public void SaveImage(Bitmap myBitmap, int width, int height, string targetname)
        {
            try
            {
                // If ImageResize fails it returns null and Save throws, which the catch here logs;
                // a source no wider than width is saved at its original size.
                Bitmap saveBitmap = ImageResize(myBitmap, width, height);
                saveBitmap.Save(targetname, ImageFormat.Jpeg);
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
        }
        public Bitmap GetCenterImage(Bitmap myBitmap, int width, int height)
        {
            try
            {
                // Crops a width by height window from the centre, with offsets at half the
                // leftover size rounded down, so 500x400 cropped to 300x300 starts at (100, 50); a
                // source no larger than the target in either dimension comes back uncropped.
                if (myBitmap.Width <= width  )
                {
                    return myBitmap;
                }
                if (myBitmap.Height <= height)
                {
                    return myBitmap;
                }

                Bitmap retBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                int x_ratio = 0;
                int y_ratio = 0;
                x_ratio = (myBitmap.Width - retBitmap.Width) / 2;
                y_ratio = (myBitmap.Height - retBitmap.Height) / 2;
                for (int i = 0; i < retBitmap.Width; i++)
                {
                    for (int j = 0; j < retBitmap.Height; j++)
                    {
                        Color color = myBitmap.GetPixel(x_ratio+i, y_ratio+ j);
                        retBitmap.SetPixel(i, j, color);
                    }
                }
                return retBitmap;
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return null;
        }
        public bool ThumbnailCallback()
        {
            // Used as the abort delegate for GetThumbnailImage; returning false asks for no
            // cancellation.
            return false;
        }
        public bool CreateImageThumbnail(Bitmap myBitmap, string targetname, int width, int height)
        {
            bool retcode = false;
            try
            {
                System.Drawing.Image.GetThumbnailImageAbort callBack = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);
                // No file is written when the source is no wider than width; height 0 keeps the
                // aspect ratio, so 600x450 at width 120 gives 90, and errors also yield false.
                if (myBitmap.Width <= width)
                {
                    return false;
                }
                if (height == 0)
                {
                    height = (int)(((double)width / (double)myBitmap.Width) * (double)myBitmap.Height);
                }
                System.Drawing.Image imgTmp = myBitmap.GetThumbnailImage(width, height, callBack, IntPtr.Zero);
                imgTmp.Save(targetname, ImageFormat.Jpeg);
                retcode = true;
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return retcode;
        }
        public bool ImageResize(Bitmap myBitmap, string targetname, int width, int height)
        {
            bool retcode = false;
            try
            {
                // Uses the same sampling as the Bitmap overload but saves the result as JPEG to
                // targetname; a source no wider than width gives false and writes no file.
                if (myBitmap.Width <= width)
                {
                    return false;
                }
                if (height == 0)
                {
                    height = (int)(((double)width / (double)myBitmap.Width) * (double)myBitmap.Height);
                }

                Bitmap retBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                double x_ratio = (double)myBitmap.Width / (double)width;
                double y_ratio = (double)myBitmap.Height / (double)height;
                for (int i = 0; i < retBitmap.Width; i++)
                {
                    for (int j = 0; j < retBitmap.Height; j++)
                    {
                        Color color = myBitmap.GetPixel((int)Math.Floor(i * x_ratio), (int)Math.Floor(j * y_ratio));
                        retBitmap.SetPixel(i, j, color);
                    }
                }
                retBitmap.Save(targetname, ImageFormat.Jpeg);
                retcode = true;
            }
            catch (Exception e)
            {
                DataProcessorsBase.DumpError(e, System.Reflection.MethodBase.GetCurrentMethod(), m_ProcessHandle);
            }
            return retcode;
        }
        private void ExtractFile(string filename)
        {
            string targetpath = ActiveUserList.m_Application.m_ImportDataPath + "XMLFiles\\";
            // Double quotes are removed from the file name so it cannot close its quoted argument
            // early, and a null name becomes an empty argument; the extraction is then recorded in
            // both the access log and the access report.
            string cmd = "\"C:\\Program Files\\WinRAR\\Rar.exe\" e -o+ \"" + (filename ?? "").Replace("\"", "") + "\" " + targetpath;
            ActiveUserList.ExternalCommand(cmd);
            string strIP = Request.ServerVariables["REMOTE_ADDR"];
            ActiveUserList.m_Application.CreateAccessLog("REMOTE", null, 0, "Extract File To " + targetpath + " From " + filename);
            DataProcessorsBase.AccessReport(ScriptName, m_CurrentUser.m_IPAddress, "Extract File To {0} from {1}", targetpath, filename);
        }
        /*
         * Verify upload file
         */
        public bool VerifyUploadFile(string filename)
        {
            // Accepts a name by its lower-cased extension alone, so 'PHOTO.JPG' passes; a null
            // filename throws here.
            string lstr = filename.ToLower();
            if (lstr.EndsWith(".gif"))
            {
                return true;
            }
            if (lstr.EndsWith(".jpg"))
            {
                return true;
            }
            if (lstr.EndsWith(".gif"))
            {
                return true;
            }
            if (lstr.EndsWith(".png"))
            {
                return true;
            }
            if (lstr.EndsWith(".iso"))
            {
                return true;
            }
            if (lstr.EndsWith(".xml"))
            {
                return true;
            }
            if (lstr.EndsWith(".html"))
            {
                return true;
            }
            if (lstr.EndsWith(".htm"))
            {
                return true;
            }
            return false;
        }
        public void uploadtest()
        {
            // Posts a fixed local file with ImageType 501 in the query string, using a new cookie
            // container.
            string targeturl = @"http://intranet.example/MarcXML/demo/upload.aspx?Job=upload";
            CookieContainer CookieJar = new CookieContainer();
            NameValueCollection qs = new NameValueCollection();
            qs["ImageType"] = "501";
            UploadFileEx(@"c:\test.jpg", targeturl, "uploadfile", "image/pjpeg", qs, CookieJar);
        }
        public static string UploadFileEx(string uploadfile, string url, string fileFormName, string contenttype, NameValueCollection querystring, CookieContainer cookies)
        {
            // Builds one multipart/form-data body by hand (boundary line and part headers, raw
            // file bytes, then a closing boundary line) and sends it with an exact ContentLength,
            // returning the response body as text.
            if ((fileFormName == null) ||
                    (fileFormName.Length == 0))
            {
                fileFormName = "file";
            }

            if ((contenttype == null) ||
                    (contenttype.Length == 0))
            {
                contenttype = "application/octet-stream";
            }

            string postdata;
            // Each query pair is appended as key=value followed by '&', with values taken as
            // given, so with no pairs the URL ends in a bare '?'.
            postdata = "?";
            if (querystring != null)
            {
                foreach (string key in querystring.Keys)
                {
                    postdata += key + "=" + querystring.Get(key) + "&";
                }
            }
            Uri uri = new Uri(url + postdata);
            // The boundary is ten dashes followed by the current tick count in hexadecimal.
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
            webrequest.CookieContainer = cookies;
            webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webrequest.Method = "POST";

            // Build up the post message header
            StringBuilder sb = new StringBuilder();
            sb.Append("--");
            sb.Append(boundary);
            sb.Append("\r\n");
            sb.Append("Content-Disposition: form-data; name=\"");
            sb.Append(fileFormName);
            sb.Append("\"; filename=\"");
            sb.Append(Path.GetFileName(uploadfile));
            sb.Append("\"");
            sb.Append("\r\n");
            sb.Append("Content-Type: ");
            sb.Append(contenttype);
            sb.Append("\r\n");
            sb.Append("\r\n");

            string header = sb.ToString();
            // The header is encoded as UTF-8 so non-ASCII file names are kept; the boundary holds
            // only dashes and hex digits, so ASCII encoding gives the same bytes.
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(header);
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            // Load the file
            FileStream fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read);

            // ContentLength must equal the bytes written, e.g. a 150-byte header, a 10000-byte
            // file and a 31-byte trailer give 10181.
            long length = postHeaderBytes.Length + fileStream.Length +  boundaryBytes.Length;
            webrequest.ContentLength = length;

            Stream requestStream = webrequest.GetRequestStream();

            // Write out our post header
            requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

            // Write out the file contents
            byte[] buffer = new Byte[checked((uint)Math.Min(4096, (int)fileStream.Length))];
            int bytesRead = 0;
            // The buffer is at most 4096 bytes and shrinks to the file size for smaller files; an
            // empty file gives a zero-length buffer, so Read returns 0 at once and only the header
            // and trailer are sent.
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                requestStream.Write(buffer, 0, bytesRead);
            
            // Write out the trailing boundary
            requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
            // GetResponse throws a WebException for HTTP error statuses, and with no try block
            // here it reaches the caller.
            WebResponse responce = webrequest.GetResponse();
            Stream s = responce.GetResponseStream();
            StreamReader sr = new StreamReader(s);
            return sr.ReadToEnd();
        }
    }
}
