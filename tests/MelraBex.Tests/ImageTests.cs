using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // images: the upload page stores a posted picture (and its thumbnail), the image cache serves it back,
    // and the resize/thumbnail helpers of the page and the application
    [Collection("SqlServer")]
    public class ImageTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        // an upload page as a site derives it: where the backup goes, how the picture is sized, the target's type
        public class CoverUploadPage : UploadPage
        {
            public string Backup;
            public byte[] RawBody;
            public override void SetOutputFileName(string submitFileName, string extName) { OutFileName = Backup + extName; }
            public override Bitmap GetImageResize(Bitmap picture) { return ImageResize(picture, 150, 0); }
            public override string GetTargetImage() { return "cover.jpg"; }
            public override void SaveUploaddataOLD(byte[] submitBuffer) { RawBody = submitBuffer; }
        }

        // a browser's POST with the given body; what the page sends back is kept
        class PostRequest : SimpleWorkerRequest
        {
            readonly byte[] body;
            readonly string contentType;
            public readonly MemoryStream Sent = new MemoryStream();

            public PostRequest(string page, string contentType, byte[] body)
                : base("/", Path.GetTempPath(), page, "", TextWriter.Null)
            {
                this.contentType = contentType;
                this.body = body;
            }

            public override string GetHttpVerbName() { return "POST"; }
            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return contentType;
                if (index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override int GetPreloadedEntityBodyLength() { return body.Length; }
            public override int GetTotalEntityBodyLength() { return body.Length; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override void SendResponseFromMemory(byte[] data, int length) { Sent.Write(data, 0, length); }
        }

        const int Group = 31;
        private readonly SqlServerFixture Sql;
        private readonly string siteLogs, siteRoot;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "melrabex-img-" + Guid.NewGuid().ToString("N")) + "/";

        public ImageTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
            Sql = sql;
            siteLogs = DataProcessorsBase._staticWorkingDir;
            siteRoot = App.m_RootDir;
            Directory.CreateDirectory(dir + "Photos/Thumbnail");
            Directory.CreateDirectory(dir + "Album/Thumbnail");
            App.m_RootDir = dir;
            Assert.True(App.SetAppValue("logfilespath", dir));
        }

        public override void Dispose()
        {
            HttpContext.Current = null;
            base.Dispose();
            App.SetAppValue("logfilespath", siteLogs);
            App.m_RootDir = siteRoot;
            Directory.Delete(dir, true);
        }

        // a picture whose left half is red and right half blue, the lower half a shade darker
        static Bitmap Picture(int width, int height)
        {
            Bitmap b = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    b.SetPixel(x, y, x < width / 2 ? Color.FromArgb(y < height / 2 ? 255 : 128, 0, 0) : Color.FromArgb(0, 0, y < height / 2 ? 255 : 128));
            return b;
        }

        static byte[] Png(Bitmap b)
        {
            MemoryStream ms = new MemoryStream();
            b.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }

        static Size SizeOf(byte[] data)
        {
            using (Bitmap b = new Bitmap(new MemoryStream(data)))
                return b.Size;
        }

        static byte[] Multipart(string boundary, string fileName, string fileType, byte[] file, params string[] form)
        {
            MemoryStream ms = new MemoryStream();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < form.Length; i += 2)
                sb.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, form[i], form[i + 1]);
            sb.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"uploadfile\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", boundary, fileName, fileType);
            byte[] head = Encoding.UTF8.GetBytes(sb.ToString()), tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            ms.Write(head, 0, head.Length);
            ms.Write(file, 0, file.Length);
            ms.Write(tail, 0, tail.Length);
            return ms.ToArray();
        }

        // the upload page as OnInit leaves it for a POST past the expiry gate, for a user of the group
        CoverUploadPage Post(PostRequest request)
        {
            HttpContext.Current = null;     // Page's constructor reads web.config for the current request
            CoverUploadPage page = new CoverUploadPage { Backup = dir + "backup" };
            HttpContext context = new HttpContext(request);
            HttpContext.Current = context;
            typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
            page.CSLNPageState = PageAttribute.FromURL(page.Request.RawUrl);
            page.m_WebUserSession = new UserSessionData("img-" + Guid.NewGuid().ToString("N"));
            page.m_CurrentUser = page.m_WebUserSession.GetUserSession("/");
            page.m_CurrentUser.GroupID = Group;
            page.SubmitMode = true;
            return page;
        }

        CoverUploadPage Upload(int uploadId, string fileName, string fileType, byte[] file)
        {
            const string boundary = "----melrabex7d1";
            return Post(new PostRequest("upload.aspx", "multipart/form-data; boundary=" + boundary, Multipart(boundary, fileName, fileType, file,
                "UploadId", uploadId.ToString(), "ModuleID", "5", "SourceName", "Reader.aspx", "ImageType", "403", "ImageKey", "")));
        }

        int Rows(int imageid)
        {
            using (SqlConnection conn = new SqlConnection(Sql.ConnectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM images WHERE imageid=@id AND type=403 AND GroupID=@g", conn))
            {
                cmd.Parameters.AddWithValue("@id", imageid);
                cmd.Parameters.AddWithValue("@g", Group);
                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        // a multipart POST is stored, sized by the page, with its backup and thumbnail;
        // the image cache reads it from the table once, then serves the cached item until it is stale
        [Fact]
        public void UploadedImageIsStoredThenServedFromTheCache()
        {
            byte[] png = Png(Picture(200, 100));
            CoverUploadPage page = Upload(77, "cover.png", "image/png", png);
            page.CreateThumbnail = true;
            string url = page.SaveUpload();

            Assert.Equal(page.CurrentPath() + "Reader.aspx?job=uploadimage&recordid=77&UploadId=77&ModuleID=5&UploadType=" + UPLOADTYPE.场景照片 +
                "&ImageKey=&Output=" + HttpUtility.UrlEncode(dir + "backup.png"), url);
            Assert.Equal(".png", page.ExtName);
            Assert.True(page.IsImageType);
            Assert.Equal(png, File.ReadAllBytes(dir + "backup.png"));
            int id = page.ImagesRecordID;
            Assert.True(id > 0);
            Assert.Equal(1, Rows(77));
            Assert.Equal("jpg", BzObject.SQLGetStringValue("SELECT Ext FROM images WITH(NOLOCK) WHERE RecordID={0}", id));
            using (Bitmap thumb = new Bitmap(dir + "Photos/Thumbnail/pic" + id + ".jpg"))
                Assert.Equal(new Size(120, 60), thumb.Size);

            // first read: from the table (the page's resize: 150 wide, height kept in proportion)
            FileCacheItem first = page.GetImageCacheItem(403, 77, Group);
            Assert.Equal(new Size(150, 75), SizeOf(first.Content));
            Assert.Equal("jpg", first.Ext);
            byte[] stored = first.Content;

            // the row changes; the second read is the cached item, until it is marked stale
            Assert.Equal(id, App.WriteImages(Group, 403, 77, "", "png", png));
            FileCacheItem second = page.GetImageCacheItem(403, 77, Group);
            Assert.Same(first, second);
            Assert.Equal(stored, second.Content);
            first.LastWriteTime = new DateTime(1900, 1, 1);
            Assert.Same(first, page.GetImageCacheItem(403, 77, Group));
            Assert.Equal(png, first.Content);
            Assert.Equal("png", first.Ext);

            // another group's request for the same image id is not served this one
            Assert.Empty(page.GetImageCacheItem(403, 77, Group + 1).Content);

            // the image URL of the page token names the image
            PageAttribute token = PageAttribute.FromURL(page.BuildImageURL(UPLOADTYPE.场景照片, 77));
            Assert.Equal(77, token.ObjectID);
            Assert.Equal(UPLOADTYPE.场景照片, token.ImageType);
            Assert.Equal(处理分类.图像, token.ResponeType);
        }

        // sizing rules: only a wider picture is scaled (height in proportion when 0), the centre cut keeps the middle,
        // a thumbnail is 120 wide; ReadImages scales on request and gives nothing for a tiny or missing row
        [Fact]
        public void ResizeAndThumbnailRules()
        {
            UploadPage page = new UploadPage();
            Bitmap picture = Picture(200, 100);
            Bitmap half = page.ImageResize(picture, 100, 0);
            Assert.Equal(new Size(100, 50), half.Size);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), half.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 128).ToArgb(), half.GetPixel(99, 49).ToArgb());
            Assert.Equal(new Size(100, 30), page.ImageResize(picture, 100, 30).Size);
            Assert.Same(picture, page.ImageResize(picture, 200, 0));
            Assert.Equal(new Size(100, 50), App.ImageResize(picture, 100, 0).Size);
            Assert.Equal(Color.FromArgb(0, 0, 128).ToArgb(), App.ImageResize(picture, 100, 0).GetPixel(99, 49).ToArgb());
            Assert.Same(picture, App.ImageResize(picture, 250, 0));

            Bitmap centre = page.GetCenterImage(picture, 100, 50);
            Assert.Equal(new Size(100, 50), centre.Size);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), centre.GetPixel(0, 0).ToArgb());     // from (50,25)
            Assert.Equal(Color.FromArgb(0, 0, 128).ToArgb(), centre.GetPixel(99, 49).ToArgb());  // from (149,74)
            Assert.Same(picture, page.GetCenterImage(picture, 100, 100));

            Assert.True(page.CreateImageThumbnail(picture, dir + "t1.jpg", 120, 0));
            Assert.Equal(new Size(120, 60), SizeOf(File.ReadAllBytes(dir + "t1.jpg")));
            Assert.False(page.CreateImageThumbnail(picture, dir + "t2.jpg", 200, 0));
            Assert.False(File.Exists(dir + "t2.jpg"));

            picture.Save(dir + "p.png", ImageFormat.Png);
            Assert.True(App.GetImgaeThumbnail(dir + "p.png", dir + "t3.jpg", 120, 0));
            Assert.Equal(new Size(120, 60), SizeOf(File.ReadAllBytes(dir + "t3.jpg")));
            Assert.False(App.GetImgaeThumbnail(dir + "none.png", dir + "t4.jpg", 120, 0));
            Assert.True(App.ImageResize(dir + "p.png", dir + "t5.jpg", 50, 0));
            Assert.Equal(new Size(50, 25), SizeOf(File.ReadAllBytes(dir + "t5.jpg")));

            // a picture of the album gets its thumbnail; a site with a photo URL makes none
            string photoUrl = App.m_PhotoURL, album = App.m_RootDir + "Album/a.png", thumbnail = App.m_RootDir + "Album/Thumbnail/a.png";
            picture.Save(album, ImageFormat.Png);
            try
            {
                App.m_PhotoURL = "http://photos.example/";
                Assert.True(App.CheckImageThumbnail("a.png", false));
                Assert.Throws<ArgumentException>(() => new Bitmap(thumbnail));
                App.m_PhotoURL = "";
                Assert.True(App.CheckImageThumbnail("a.png", false));
                using (Bitmap thumb = new Bitmap(thumbnail))
                    Assert.Equal(new Size(120, 60), thumb.Size);
            }
            finally
            {
                App.m_PhotoURL = photoUrl;
            }

            byte[] png = Png(picture);
            App.WriteImages(Group, 403, 90, "", "png", png);
            App.WriteImages(Group, 403, 91, "", "png", new byte[] { 1, 2, 3 });
            Assert.Equal(png, App.ReadImages(Sql.ConnectionString, "images", 403, 90, 0, Group, null, 0));
            Assert.Equal(new Size(120, 60), SizeOf(App.ReadImages(Sql.ConnectionString, "images", 403, 90, 0, Group, null, 120)));
            Assert.Null(App.ReadImages(Sql.ConnectionString, "images", 403, 91, 0, Group, null, 0));
            Assert.Null(App.ReadImages(Sql.ConnectionString, "images", 403, 92, 0, Group, null, 120));
        }

        // error paths: a file that is no picture stores nothing; a missing image is an empty item that is looked up
        // again (and the default picture is sent for it); a raw POST body is kept in the log folder and parsed
        [Fact]
        public void NonPicturesMissingImagesAndRawPostsAreHandled()
        {
            CoverUploadPage text = Upload(80, "notes.txt", "text/plain", Encoding.ASCII.GetBytes("not a picture"));
            text.SaveUpload();
            Assert.Equal(".xxx", text.ExtName);
            Assert.False(text.IsImageType);
            Assert.Equal(0, text.ImagesRecordID);
            Assert.Equal(0, Rows(80));

            // missing: an empty item, not taken for a fresh one; once stored it is read
            FileCacheItem missing = text.GetImageCacheItem(403, 81, Group);
            Assert.Empty(missing.Content);
            byte[] png = Png(Picture(40, 20));
            CoverUploadPage upload = Upload(81, "small.png", "image/png", png);
            upload.SaveUpload();
            Assert.True(upload.ImagesRecordID > 0);
            FileCacheItem found = upload.GetImageCacheItem(403, 81, Group);
            Assert.Same(missing, found);
            Assert.Equal(new Size(40, 20), SizeOf(found.Content));   // narrower than 150: not scaled

            // the group's image utility: its own cache by id, the site's images\A_nopic.gif for a missing image
            ImageUtility images = new ImageUtility(new GroupProfile(Group), Sql.ConnectionString, "images");
            FileCacheItem cached = images.GetImageCacheItem(403, 81);
            Assert.Equal(found.Content, cached.Content);
            Assert.Same(cached, images.GetImageCacheItem(403, 81));
            Assert.Empty(new ImageUtility(new GroupProfile(Group + 1), Sql.ConnectionString, "images").GetImageCacheItem(403, 81).Content);
            byte[] defaultPic = ImageUtility.DefaultPic;
            try
            {
                ImageUtility.DefaultPic = null;
                App.m_RootDir = StartTests.SiteFolder + "/";
                byte[] nopic = File.ReadAllBytes(App.m_RootDir + "images/A_nopic.gif");
                PostRequest get = new PostRequest("getimage.aspx", "text/plain", new byte[0]);
                HttpContext context = new HttpContext(get);
                images.SendImage(context.Response, UPLOADTYPE.场景照片, 81);
                images.SendImage(context.Response, UPLOADTYPE.场景照片, 82);
                images.SendImage(context.Response, 403, 0, 0, null);
                context.Response.Flush();
                byte[] sent = get.Sent.ToArray();
                Assert.Equal(found.Content.Length + nopic.Length, sent.Length);
                Assert.Equal(nopic, new ArraySegment<byte>(sent, found.Content.Length, nopic.Length));
            }
            finally
            {
                ImageUtility.DefaultPic = defaultPic;
                App.m_RootDir = dir;
            }

            // a raw body (no form parts): copied to the log folder, file name, type and data offset parsed from it
            byte[] head = Encoding.ASCII.GetBytes("Content-Disposition: form-data; name=\"f\"; filename=\"A.JPG\"\r\nContent-Type: image/jpeg\r\n\r\n");
            byte[] body = new byte[head.Length + png.Length];
            head.CopyTo(body, 0);
            png.CopyTo(body, head.Length);
            CoverUploadPage raw = Post(new PostRequest("upload.aspx", "application/octet-stream", body));
            raw.RetrievesUploadData();
            Assert.Equal("a.jpg", raw.SubmitFileName);
            Assert.Equal(".jpg", raw.ExtName);
            Assert.Equal(head.Length, raw.DataOffset);
            Assert.Equal(body, raw.RawBody);
            Assert.Single(Directory.GetFiles(dir, "*_upload.dat"));
            Assert.Equal(body, File.ReadAllBytes(Directory.GetFiles(dir, "*_upload.dat")[0]));
        }
    }
}
