/*
 * Renders HTML tables from an object tree, serves and caches image bytes read from database
 * tables, and models a serializable page layout tree. Tables nest as HtmlTAB, HtmlTR, HtmlTD, then
 * HtmlElement children (text, DIV, SPAN or another table). One StringBuilder is passed down so
 * each BuildHTML call appends its own markup in list order. ImageUtility builds a SELECT from the
 * given IDs or key, reads bytes through a BzObject, and either writes them to an HttpResponse or
 * wraps them in a FileCacheItem kept in the group profile's cache. PageBodyRow holds
 * PageBodyColumn objects holding PageContentObject items; each level assigns child item keys and
 * writes or reads its fields in a fixed order.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Xml;
using System.Text;
//
namespace MelraBex
{
    /// <summary>
    /// 超类
    /// </summary>
    public class HtmlElement
    {
        /// <summary>
        /// 创建Html字符串
        /// </summary>
        /// <param name="HTMLString">输出Html字符串</param>
        public virtual void BuildHTML(StringBuilder HTMLString)
        {
        }
    }


    /// <summary>
    /// 表格单元格中的文本
    /// </summary>
    public class TDText : HtmlElement
    {
        //文本
        public string TDString;

        /// <summary>
        /// The string is stored and later appended as-is, so it may itself carry markup such as
        /// tags or entities.
        /// </summary>
        public TDText(string txt)
        {
            TDString = txt;
        }
        
        public override void BuildHTML(StringBuilder HTMLString)
        {
            HTMLString.Append(TDString);
        }
    }

    /// <summary>
    /// 表格单元格中的DIV
    /// </summary>
    public class TDDiv : HtmlElement
    {
        /// <summary>
        /// Children render in the order they were added, each appending into the same StringBuilder
        /// as the DIV.
        /// </summary>
        private List<HtmlElement> m_List;

        public string DivID;//可选
        public string ContentStyle;//可选

        public TDDiv()
        {
            m_List = new List<HtmlElement>();
        }

        public void Add(HtmlElement theElement)
        {
            m_List.Add(theElement);
        }
        
        public void Add(string txt)
        {
            m_List.Add(new TDText(txt));
        }

        /// <summary>
        /// class is written before id, each only when non-empty; e.g. ContentStyle "box" with DivID
        /// null gives &lt;DIV class="box"&gt;…&lt;/DIV&gt; plus a newline, and with both empty just
        /// &lt;DIV&gt;.
        /// </summary>
        public override void BuildHTML(StringBuilder HTMLString)
        {
            HTMLString.Append("<DIV");
            if (!string.IsNullOrEmpty(ContentStyle))
            {
                HTMLString.Append(" class=\"");
                HTMLString.Append(ContentStyle);
                HTMLString.Append("\"");
            }
            if (!string.IsNullOrEmpty(DivID))
            {
                HTMLString.Append(" id=\"");
                HTMLString.Append(DivID);
                HTMLString.Append("\"");
            }
            HTMLString.Append(">");
            for (int i = 0; i < m_List.Count; i++)
            {
                m_List[i].BuildHTML(HTMLString);
            }
            HTMLString.Append("</DIV>\n");

        }

    }
    /// <summary>
    /// 表格单元格中的SPAN
    /// </summary>
    public class TDSpan : HtmlElement
    {
        /// <summary>
        /// Child elements, rendered in insertion order between the SPAN tags.
        /// </summary>
        private List<HtmlElement> m_List;

        public string SpanID;//可选
        public string ContentStyle;//可选

        public TDSpan()
        {
            m_List = new List<HtmlElement>();
        }

        public void Add(HtmlElement theElement)
        {
            m_List.Add(theElement);
        }

        public void Add(string txt)
        {
            m_List.Add(new TDText(txt));
        }

        /// <summary>
        /// Same scheme as the DIV: optional class then optional id, children appended in order, and
        /// a newline after the closing tag.
        /// </summary>
        public override void BuildHTML(StringBuilder HTMLString)
        {
            HTMLString.Append("<SPAN");
            if (!string.IsNullOrEmpty(ContentStyle))
            {
                HTMLString.Append(" class=\"");
                HTMLString.Append(ContentStyle);
                HTMLString.Append("\"");
            }
            if (!string.IsNullOrEmpty(SpanID))
            {
                HTMLString.Append(" id=\"");
                HTMLString.Append(SpanID);
                HTMLString.Append("\"");
            }
            HTMLString.Append(">");
            for (int i = 0; i < m_List.Count; i++)
            {
                m_List[i].BuildHTML(HTMLString);
            }
            HTMLString.Append("</SPAN>\n");

        }

    }
 
    //=========================================================================
    /// <summary>
    /// 表格单元格
    /// </summary>
    public class HtmlTD
    {
        /// <summary>
        /// Cell content; a cell may hold text, DIV, SPAN or a nested HtmlTAB because all derive
        /// from HtmlElement.
        /// </summary>
        private List<HtmlElement> m_List;

        public string CellID;
        public string Height;
        public string Width;
        public string Align;
        public string Valign;
        public string Background;
        public string ContentStyle;
        /// <summary>
        /// Written only when greater than 1, so the default 0 or a value of 1 both leave out the
        /// colspan attribute.
        /// </summary>
        public int Colspan;
        public string BgColor;
        /// <summary>
        /// When set to false, BuildHTML adds the bare nowrap attribute to the TD tag.
        /// </summary>
        public bool ContentAllowMultiLine = true;//文本是否允许自动换行

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public HtmlTD()
        {
            m_List = new List<HtmlElement>();
        }

        public void Add(HtmlElement theElement)
        {
            m_List.Add(theElement);
        }

        public void Add(string txt)
        {
            m_List.Add(new TDText(txt));
        }

        /// <summary>
        /// Attributes are appended in a fixed order (class, Width, Height, colspan, align, valign,
        /// nowrap, id, then background or bgcolor), each only when it has a value.
        /// </summary>
        public void BuildHTML(StringBuilder HTMLString)
        {
            HTMLString.Append("<TD");
            if (!string.IsNullOrEmpty(ContentStyle))
            {
                HTMLString.Append(" class=\"");
                HTMLString.Append(ContentStyle);
                HTMLString.Append("\"");
            }

            if (!string.IsNullOrEmpty(Width))
            {
                HTMLString.Append(" Width=\"");
                HTMLString.Append(Width);
                HTMLString.Append("\"");
            }

            if (!string.IsNullOrEmpty(Height))
            {
                HTMLString.Append(" Height=\"");
                HTMLString.Append(Height);
                HTMLString.Append("\"");
            }

            if (Colspan > 1)
            {
                HTMLString.Append(" colspan=\"");
                HTMLString.Append(Colspan);
                HTMLString.Append("\"");
            }

            if (!string.IsNullOrEmpty(Align))
            {
                HTMLString.Append(" align=\"");
                HTMLString.Append(Align);
                HTMLString.Append("\"");
            }
            if (!string.IsNullOrEmpty(Valign))
            {
                HTMLString.Append(" valign=\"");
                HTMLString.Append(Valign);
                HTMLString.Append("\"");
            }
            if (!ContentAllowMultiLine)
            {
                HTMLString.Append(" nowrap");
            }
            if (!string.IsNullOrEmpty(CellID))
            {
                HTMLString.Append(" id=\"");
                HTMLString.Append(CellID);
                HTMLString.Append("\"");
            }
            // Background wins over BgColor: with Background "bg.gif" and BgColor "#fff" only
            // background="bg.gif" is written; bgcolor appears only when Background is empty.
            if (!string.IsNullOrEmpty(Background))
            {
                HTMLString.Append(" background=\"");
                HTMLString.Append(Background);
                HTMLString.Append("\"");
            }
            else
            {
                if (!string.IsNullOrEmpty(BgColor))
                {
                    HTMLString.Append(" bgcolor=\"");
                    HTMLString.Append(BgColor);
                    HTMLString.Append("\"");
                }
            }
            HTMLString.Append(">");
            for (int i = 0; i < m_List.Count; i++)
            {
                m_List[i].BuildHTML(HTMLString);
            }
            HTMLString.Append("</TD>\n");
            
        }
    }
    
    //=========================================================================
    /// <summary>
    /// 表格行
    /// </summary>
    public class HtmlTR
    {
        /// <summary>
        /// Cells of this row, rendered left to right in the order Add was called.
        /// </summary>
        private List<HtmlTD> m_List;
        /// <summary>
        /// Points at the most recently added cell, so it can be reached after Add without keeping a
        /// separate reference.
        /// </summary>
        public HtmlTD CurrentCell;

        public HtmlTR()
        {
            m_List = new List<HtmlTD>();
        }

        public void Add(HtmlTD theCell)
        {
            CurrentCell = theCell;
            m_List.Add(theCell);
        }

        public void BuildHTML(StringBuilder HTMLString)
        {
            // A row with no cells writes nothing at all, so no empty <TR></TR> pair reaches the
            // output.
            if (m_List.Count == 0)
                return;
            HTMLString.Append("<TR>");
            for (int i = 0; i < m_List.Count; i++)
            {
                m_List[i].BuildHTML(HTMLString);
            }
            HTMLString.Append("</TR>\n");
        }

        
    }
    
    //=========================================================================
    /// <summary>
    /// 表格
    /// </summary>
    public class HtmlTAB:HtmlElement
    {
        /// <summary>
        /// Rows in the order they were added; Count reports this list's size.
        /// </summary>
        private List<HtmlTR> m_List;

        public string Height;
        public string Width;
        public int Cellpadding;
        public int Border;
        public int Cellspacing;
        public string TableName;//可选 用于命名表格，便于javascript引用

        /// <summary>
        /// Tracks the last row passed to Add, updated on each call.
        /// </summary>
        public HtmlTR CurrentRow;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="w">表格宽度</param>
        /// <param name="h">表格高度</param>
        public HtmlTAB(string w,string h)
        {
            m_List = new List<HtmlTR>();
            Width = w;
            Height = h;
        }

        public void Add(HtmlTR theRow)
        {
            CurrentRow = theRow;
            m_List.Add(theRow);
        }

        /// <summary>
        /// 返回表格行的数量
        /// </summary>
        public int Count
        {
            get
            {
                return m_List.Count;
            }
        }
        
        /// <summary>
        /// border, cellpadding, cellspacing and width are always written, so unset integers appear
        /// as "0". height and id are added only when non-empty. Each row then renders in turn, and
        /// empty rows contribute nothing.
        /// </summary>
        public override void BuildHTML(StringBuilder HTMLString)
        {
            HTMLString.Append("<TABLE border=\"");
            HTMLString.Append(Border);
            HTMLString.Append("\" cellpadding=\"");
            HTMLString.Append(Cellpadding);
            HTMLString.Append("\" cellspacing=\"");
            HTMLString.Append(Cellspacing);
            HTMLString.Append("\" width=\"");
            HTMLString.Append(Width);
            HTMLString.Append("\"");
            if (!string.IsNullOrEmpty(Height))
            {
                HTMLString.Append(" height=\"");
                HTMLString.Append(Height);
                HTMLString.Append("\"");
            }
            if (!string.IsNullOrEmpty(TableName))
            {
                HTMLString.Append(" id=\"");
                HTMLString.Append(TableName);
                HTMLString.Append("\"");
            }
            HTMLString.Append(">\n");
            for (int i = 0; i < m_List.Count; i++)
            {
                m_List[i].BuildHTML(HTMLString);
            }
            HTMLString.Append("</TABLE>");
            HTMLString.Append("\n\n");
        }

    }

    //===============================================================================
    public class ImageUtility
    {
        /// <summary>
        /// Supplies the group ID used in several WHERE clauses and the cache that GetImageCacheItem
        /// reads and fills.
        /// </summary>
        private GroupProfile m_GroupProfile;
        private string m_ConnectionString;
        /// <summary>
        /// Table name placed directly after FROM by SendImage and by the four-argument
        /// CreateImageCacheItem.
        /// </summary>
        private string m_ImageTable;
        /// <summary>
        /// Shared by all instances; filled lazily by GetDefaultPic and then reused.
        /// </summary>
        public static byte[] DefaultPic;
        
        public ImageUtility(GroupProfile pGroup,string Connection,string db)
        {
            m_GroupProfile = pGroup;
            m_ConnectionString = Connection;
            m_ImageTable = db;
        }
       
        /// <summary>
        /// Reads images\A_nopic.gif under the application root on the first call only, then returns
        /// the cached bytes. m_RootDir is joined by plain concatenation, so it must end with a path
        /// separator.
        /// </summary>
        public static byte[] GetDefaultPic()
        {
            if (DefaultPic == null)
            {
                DefaultPic = Utils.ReadBinaryFile(ActiveUserList.m_Application.m_RootDir+"images\\A_nopic.gif");
            }
            return DefaultPic;
        }

        /// <summary>
        /// 给Web客户端传送图片
        /// </summary>
        /// <param name="Response">Response</param>
        /// <param name="type">图片类型</param>
        /// <param name="imageid">关联ID</param>
        /// <param name="recordid">记录ID</param>
        /// <param name="imagekey">自定义编号</param>
        public void SendImage(HttpResponse Response,int type,int imageid,int recordid,string imagekey)
        {
            // Filter precedence: recordid > 0 selects by recordid alone. Otherwise a non-empty
            // imagekey selects by key plus this group. Otherwise a non-zero imageid selects by
            // imageid and type. E.g. recordid 0, imagekey "", imageid 12, type 3 gives "SELECT
            // Bitmap FROM <table> WHERE imageid=12 AND type=3", while imageid 0 returns early and
            // writes nothing. Any exception is swallowed, so the client then gets whatever was
            // written so far.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT Bitmap FROM ");
                sb.Append(m_ImageTable);
                sb.Append(" WHERE ");
                if (recordid > 0)
                {
                    sb.Append("recordid=");
                    sb.Append(recordid);
                }
                else
                {
                    if (!string.IsNullOrEmpty(imagekey))
                    {
                        sb.Append("imagekey=N'");
                        // Doubling each single quote keeps the key inside the N'…' Unicode
                        // literal; e.g. O'Neil becomes N'O''Neil'.
                        sb.Append(imagekey.Replace("'", "''"));
                        sb.Append("'");
                        //V2.2.38
                        sb.Append(" AND groupid=");
                        sb.Append(m_GroupProfile.m_GroupID);
                    }
                    else
                    {
                        if (imageid == 0)
                        {
                            return;
                        }
                        sb.Append("imageid=");
                        sb.Append(imageid);
                        sb.Append(" AND type=");
                        sb.Append(type);
                    }
                }
                // A fresh BzObject is built on this instance's connection string for this one
                // read; Dispose in the finally block releases it even when ReadImage throws.
                ProcessHandle theProcessHandle = new ProcessHandle(null, m_ConnectionString);
                BzObject db = new BzObject(theProcessHandle);
                try
                {
                    byte[] photo = db.ReadImage(sb.ToString());
                    // A missing row or an empty Bitmap both fall back to the shared default
                    // picture, so a found lookup always sends some image bytes.
                    if ((photo == null) || (photo.Length == 0))
                    {
                        Response.BinaryWrite(GetDefaultPic());
                    }
                    else
                    {
                        Response.BinaryWrite(photo);
                    }
                }
                finally
                {
                    db.Dispose();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// 给Web客户端传送图片
        /// </summary>
        /// <param name="Response"></param>
        /// <param name="type"></param>
        /// <param name="imageid"></param>
        public void SendImage(HttpResponse Response, UPLOADTYPE type, int imageid)
        {
            // Always filters by imageid and the enum's integer value, with no zero check, so
            // imageid 0 still runs the query and can end in the default picture.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT Bitmap FROM ");
                sb.Append(m_ImageTable);
                sb.Append(" WHERE ");
                sb.Append("imageid=");
                sb.Append(imageid);
                sb.Append(" AND type=");
                sb.Append((int)type);

                ProcessHandle theProcessHandle = new ProcessHandle(null, m_ConnectionString);
                BzObject db = new BzObject(theProcessHandle);
                try
                {
                    byte[] photo = db.ReadImage(sb.ToString());
                    if ((photo == null) || (photo.Length == 0))
                    {
                        Response.BinaryWrite(GetDefaultPic());
                    }
                    else
                    {
                        Response.BinaryWrite(photo);
                    }
                }
                finally
                {
                    db.Dispose();
                }
            }
            catch(System.Exception)
            {
            }
        }

        /// <summary>
        /// Type 8 is read from cslninformation by recordid = imageid over the application's
        /// connection string. Types 401, 402 and 410 read ImagesLibrary, and all other types read
        /// images, regardless of m_ImageTable. groupid is added only when positive, and never in
        /// the imagekey branch. Returns null when nothing was built or any exception was swallowed.
        /// </summary>
        public virtual FileCacheItem CreateImageCacheItem(int type,int imageid,int recordid,int groupid,string imagekey)
        {            
            FileCacheItem result = null;
            
            try
            {
                StringBuilder sb = new StringBuilder();
                //特殊类型
                if (type == 8)
                {
                    //GPS
                    using (SqlConnection sqlConnection = new SqlConnection(ActiveUserList.m_Application.GetConnectionString()))
                    {
                        SqlCommand command = new SqlCommand("SELECT * FROM cslninformation WITH(NOLOCK) WHERE recordid = @picID", sqlConnection);
                        command.Parameters.Add(new SqlParameter("@picID", SqlDbType.Int));
                        // The ID goes in as a typed SQL parameter here, unlike the concatenated
                        // queries below.
                        command.Parameters["@picID"].Value = imageid;
                        sqlConnection.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            reader.Read();
                            // A NULL ImageSize converts to "" through DBNull.ToString(), so such
                            // rows leave result null instead of reading Bitmap.
                            if (reader["ImageSize"].ToString() != "")
                            {
                                result = new FileCacheItem((byte[])reader["Bitmap"]);
                            }
                        }
                        reader.Close();
                        sqlConnection.Close();
                    }
                }
                else
                {
                    sb.Append("SELECT recordid,Ext,CreateTime,Bitmap FROM ");
                    //图片库和临时图片目录 特殊处理
                    if (type == 401 || type == 402 || type == 410)
                    {
                        sb.Append("ImagesLibrary");
                    }
                    else
                    {
                        sb.Append("images");
                    }
                    sb.Append(" WHERE ");
                    // recordid takes precedence over imagekey, which takes precedence over imageid
                    // plus type; e.g. recordid 0, imagekey null, imageid 7, type 5, groupid 2
                    // gives "imageid=7 AND type=5 AND groupid=2".
                    if (recordid > 0)
                    {
                        sb.Append("recordid=");
                        sb.Append(recordid);
                        if (groupid > 0)
                        {
                            sb.Append(" AND groupid=");
                            sb.Append(groupid);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(imagekey))
                        {
                            sb.Append("imagekey=N'");
                            sb.Append(imagekey.Replace("'", "''"));
                            sb.Append("'");
                        }
                        else
                        {
                            sb.Append("imageid=");
                            sb.Append(imageid);
                            sb.Append(" AND type=");
                            sb.Append(type);
                            if (groupid > 0)
                            {
                                sb.Append(" AND groupid=");
                                sb.Append(groupid);
                            }
                        }
                    }
                    //V2.0.3.1 从对象池申请图片访问对象
                    BzObject db = WebPageLib.GetImageBzObject(type);
                    // The BzObject is chosen by type; Dispose in finally runs whether or not
                    // GetFileCacheItem throws.
                    try
                    {
                        //V2.0.0  改为流方式读取图片
                        result = db.GetFileCacheItem(sb.ToString());
                    }
                    finally
                    {
                        //归还对象池
                        db.Dispose();
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// 根据图片信息生成图片文件实体 重载方法
        /// </summary>
        /// <param name="type">图片类型 为了提高效率传入类型参数</param>
        /// <param name="imageid">关联ID</param>
        /// <param name="recordid">记录ID</param>
        /// <param name="imagekey">自定义编号 如背景图片</param>
        /// <returns></returns>
        public FileCacheItem CreateImageCacheItem(int type, int imageid, int recordid, string imagekey)
        {
            // Same branching as the five-argument form, but type 8 uses this instance's connection
            // string. Other types read m_ImageTable and every branch filters by this profile's
            // group ID. GetImageCacheItem relies on this overload.
            FileCacheItem result = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                //特殊类型
                if (type == 8)
                {
                    //GPS
                    using (SqlConnection sqlConnection = new SqlConnection(m_ConnectionString))
                    {
                        SqlCommand command = new SqlCommand("SELECT * FROM cslninformation WITH(NOLOCK) WHERE recordid = @picID", sqlConnection);
                        command.Parameters.Add(new SqlParameter("@picID", SqlDbType.Int));
                        command.Parameters["@picID"].Value = imageid;
                        sqlConnection.Open();
                        SqlDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            reader.Read();
                            if (reader["ImageSize"].ToString() != "")
                            {
                                result = new FileCacheItem((byte[])reader["Bitmap"]);
                            }
                        }
                        reader.Close();
                        sqlConnection.Close();
                    }
                }
                else
                {
                    sb.Append("SELECT recordid,Ext,CreateTime,Bitmap FROM ");
                    sb.Append(m_ImageTable);
                    sb.Append(" WHERE ");
                    // Unlike the five-argument overload, the recordid branch always adds the group
                    // filter, so a record from another group is not returned.
                    if (recordid > 0)
                    {
                        sb.Append("recordid=");
                        sb.Append(recordid);
                        sb.Append(" AND groupid=");
                        sb.Append(m_GroupProfile.m_GroupID);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(imagekey))
                        {
                            sb.Append("imagekey=N'");
                            sb.Append(imagekey.Replace("'", "''"));
                            sb.Append("'");
                            //V2.2.38
                            sb.Append(" AND groupid=");
                            sb.Append(m_GroupProfile.m_GroupID);
                        }
                        else
                        {
                            sb.Append("imageid=");
                            sb.Append(imageid);
                            sb.Append(" AND type=");
                            sb.Append(type);
                            sb.Append(" AND groupid=");
                            sb.Append(m_GroupProfile.m_GroupID);
                        }
                    }

                    //V2.0.3.1 从对象池申请图片访问对象
                    BzObject db = WebPageLib.GetImageBzObject(type);
                    try
                    {
                        //V2.0.0  改为流方式读取图片
                        result = db.GetFileCacheItem(sb.ToString());
                    }
                    finally
                    {
                        //归还对象池
                        db.Dispose();
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return result;
        }
        
        //根据imagekey读取图片缓存对象
        //缓存关键字$ImageKey-type类型的Key命名，引用图片缓存
        public FileCacheItem GetImageCacheItem(int type,string ImageKey)
        {
            // Cache key format "$" + key + "-" + type; e.g. ImageKey "logo" with type 5 gives
            // "$logo-5".
            string strCacheKey = "$" + ImageKey + "-" + type.ToString();
            //V2.0.55
            FileCacheItem oldFileCacheItem = m_GroupProfile.GetCachedObject(strCacheKey);
            if(oldFileCacheItem != null)
            {
                //排除缓存丢失图片实体的情况
                if(oldFileCacheItem.LastWriteTime.Year > 1900)
                {
                    return oldFileCacheItem;
                }
            }
            // imageid and recordid are passed as 0, so the lookup goes by imagekey; a null or
            // empty ImageKey falls through to an imageid=0 query.
            FileCacheItem newFileCacheItem = CreateImageCacheItem(type,0,0,ImageKey);
            // When nothing loads, an empty item carrying only the key is cached and returned, so
            // callers always get a non-null object.
            if(newFileCacheItem == null)
            {
                newFileCacheItem = new FileCacheItem();
                newFileCacheItem.CacheKey = strCacheKey;
            }
            else
            {
                newFileCacheItem.ContentID = m_GroupProfile.m_GroupID.ToString();
                newFileCacheItem.CacheKey = strCacheKey;
            }
            try
            {
                // A first load adds the new item to the cache. Otherwise the existing object takes
                // the new data in place, so references other callers already hold see the
                // refreshed image.
                if(oldFileCacheItem == null)
                {
                    oldFileCacheItem = newFileCacheItem;
                    oldFileCacheItem.CacheKey = strCacheKey;
                    m_GroupProfile.AddCachedObject(strCacheKey,oldFileCacheItem);
                }
                else
                {
                    //缓存实体已经在外部存在 替换旧缓存中的Data
                    oldFileCacheItem.SetNewData(newFileCacheItem);
                }
            }
            catch
            {}
            return oldFileCacheItem;
        }
        
        public FileCacheItem GetImageCacheItem(int type, int imageid)
        {
            // Key built from the numeric ID; e.g. imageid 42, type 3 gives "$42-3", in the same
            // cache space as keyed images.
            string strCacheKey = "$" + imageid.ToString() + "-" + type.ToString();
            FileCacheItem oldFileCacheItem = m_GroupProfile.GetCachedObject(strCacheKey);
            if (oldFileCacheItem != null)
            {
                //排除缓存丢失图片实体的情况
                if (oldFileCacheItem.LastWriteTime.Year > 1900)
                {
                    return oldFileCacheItem;
                }
            }

            // recordid 0 and a null key force the imageid-and-type branch, filtered by this
            // profile's group.
            FileCacheItem newFileCacheItem = CreateImageCacheItem(type, imageid,0, null);

            #region   图片丢失处理

            if (newFileCacheItem == null)
            {
                newFileCacheItem = new FileCacheItem();
                newFileCacheItem.CacheKey = strCacheKey;
            }
            else
            {
                newFileCacheItem.ContentID = m_GroupProfile.m_GroupID.ToString();
                newFileCacheItem.CacheKey = strCacheKey;
            }
            try
            {
                // Same cache-or-refresh rule as the key-based overload; failures while caching are
                // swallowed and the current item is still returned.
                if (oldFileCacheItem == null)
                {
                    oldFileCacheItem = newFileCacheItem;
                    oldFileCacheItem.CacheKey = strCacheKey;
                    m_GroupProfile.AddCachedObject(strCacheKey, oldFileCacheItem);
                }
                else
                {
                    //缓存实体已经在外部存在 替换旧缓存中的Data
                    oldFileCacheItem.SetNewData(newFileCacheItem);
                }
            }
            catch (System.Exception)
            {
            }
            return oldFileCacheItem;

            #endregion
        }
        
        /// <summary>
        /// 给Web客户端传送GPS图片
        /// </summary>
        /// <param name="Response"></param>
        /// <param name="picID"></param>
        public void SendImage(HttpResponse Response, int picID)
        {
            // Reads from cslninformation over the application connection string, with no exception
            // handling, so database errors reach the caller.
            using (SqlConnection sqlConnection = new SqlConnection(ActiveUserList.m_Application.GetConnectionString()))
            {
                SqlCommand command = new SqlCommand("SELECT * FROM cslninformation WITH(NOLOCK) WHERE recordid = @picID", sqlConnection);
                command.Parameters.Add(new SqlParameter("@picID", SqlDbType.Int));
                command.Parameters["@picID"].Value = picID;
                sqlConnection.Open();
                SqlDataReader reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    if (reader["ImageSize"].ToString() != "")
                    {
                        // Writes exactly ImageSize bytes from Bitmap, which requires ImageSize to
                        // hold an int no larger than the Bitmap length. Response.End then ends the
                        // request, and the using block still disposes the connection.
                        Response.OutputStream.Write((byte[])reader["Bitmap"], 0, (int)reader["ImageSize"]);
                        Response.End();
                    }
                }
                reader.Close();
                sqlConnection.Close();
            }
        }

    }
    
    //=====================================================================
    /// <summary>
    /// 树状结构元素超类，供树状结构序列化
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Key={ItemKey}")]
    public class TreeElement
    { 
        /// <summary>
        /// Hierarchical key such as "C0W1"; parents assign it in GetTreeNodeList and it is also
        /// written by SerializationWrite.
        /// </summary>
        private string _strItemKey;//用于标识元素层次结构的编号

        /// <summary>
        /// Excluded from XML serialization, so XML-based copies drop the key while the binary
        /// SerializationWrite keeps it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string ItemKey
        {
            get
            {
                return _strItemKey;
            }
            set
            {
                _strItemKey = value;  
            }                
        }

        /// <summary>
        /// 获取树状目录信息集合
        /// </summary>
        /// <param name="prefix">树状目录编号前缀</param>
        /// <returns>树状目录信息集合</returns>
        public virtual SubjectInfoList GetTreeNodeList(string prefix)
        { return null; }
    }

    //=====================================================================
    /// <summary>
    /// 页面内容主体单列
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("ColumnName={ColumnName}")]
    public class PageBodyColumn : TreeElement
    {
        #region 属性
        ////////////////////////////////////////////////////////////////
        private string _strWidth;
        /// <summary>
        /// Width stays a string here, unlike PageBodyRow's integer Width.
        /// </summary>
        public string Width
        {
            get
            {
                return _strWidth;
            }
            set
            {
                _strWidth = value;
            }

        }
        private string _strHeight;
        public string Height
        {
            get
            {
                return _strHeight;
            }
            set
            {
                _strHeight = value;
            }

        }
        private string _strColumnName;//单列名称
        public string ColumnName
        {
            get
            {
                return _strColumnName;
            }
            set
            {
                _strColumnName = value;
            }

        }

        /// <summary>
        /// Content items of this column; their order sets their index in generated keys.
        /// </summary>
        private List<PageContentObject> _ContentObjectList;
        public List<PageContentObject> ContentObjectList
        {
            get
            {
                return _ContentObjectList;
            }
            set 
            {
                _ContentObjectList = value; 
            }
        }
        #endregion
        ////////////////////////////////////////////////////////////////
        public PageBodyColumn()
        {
            // The list is created up front so SerializationRead can append to it directly.
            ContentObjectList = new List<PageContentObject>();
        }

        /// <summary>
        /// Builds one flat entry per content object (ParentID 0, level 0, no DataObject) and, as a
        /// side effect, rewrites each object's ItemKey. E.g. prefix "C0" with three items gives
        /// C0W0, C0W1, C0W2, using each Header as text.
        /// </summary>
        public override SubjectInfoList GetTreeNodeList(string prefix)
        {
            SubjectInfoList result = new SubjectInfoList();
            int intCount = ContentObjectList.Count;
            for (int i = 0; i < intCount;i++)
            {
                PageContentObject po = ContentObjectList[i];
                po.ItemKey = prefix + "W" + i.ToString();
                SubjectInfo si = new SubjectInfo();
                si.DataObject = null;
                si.ParentID = 0;
                si.Text = po.Header;
                si.ItemKey = po.ItemKey;
                si.ItemType = 0;
                si.SubjectLevel = 0;
                result.Add(si);
            }
            return result;
        }

        /// <summary>
        /// Field order here (key, width, height, name, count, items) must match SerializationRead
        /// exactly, or every later value is misread.
        /// </summary>
        public void SerializationWrite(SerializationWriter sw)
        {
            sw.Write(ItemKey);
            sw.Write(Width);
            sw.Write(Height);
            sw.Write(ColumnName);           
            sw.Write(_ContentObjectList.Count);            
            foreach (PageContentObject po in _ContentObjectList)
            {
                po.SerializationWrite(sw);
            }
        }

        public void SerializationRead(SerializationReader sr)
        {
            ItemKey = sr.ReadString();
            Width = sr.ReadString();
            Height = sr.ReadString();
            ColumnName = sr.ReadString();    
            // Items read are appended to the existing list without clearing it, so reading into a
            // non-empty column keeps the old items ahead of the new ones.
            int Count = sr.ReadInt32();
            if (Count > 0)
            {
                for (int i = 0; i < Count; i++)
                {
                    PageContentObject c1 = new PageContentObject();
                    c1.SerializationRead(sr);
                    _ContentObjectList.Add(c1);
                }
            }
        }
    }
    //=====================================================================
    /// <summary>
    /// 页面内容栏目组(横向)
    /// </summary>
    [Serializable]
    public class PageBodyRow : TreeElement
    {
        #region 属性
        ////////////////////////////////////////////////////////////////
        private int _Width;
        /// <summary>
        /// Stored as an int and serialized with Write/ReadInt32, unlike the column's string width.
        /// </summary>
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                _Width = value;
            }

        }
        private string _strRowName;//栏目片断名称
        public string RowName
        {
            get
            {
                return _strRowName;
            }
            set
            {
                _strRowName = value;
            }

        }


        /// <summary>
        /// Columns of this row; list position becomes the index in each column's key.
        /// </summary>
        private List<PageBodyColumn> _BodyColumnList;
        public List<PageBodyColumn> BodyColumnList
        {
            get
            {
                return _BodyColumnList;
            }
            set
            {
                _BodyColumnList = value;
            }
        }
        #endregion
        ////////////////////////////////////////////////////////////////

        public PageBodyRow()
        {
            // Created here so SerializationRead can append and GetTreeNodeList can iterate without
            // a null check.
            BodyColumnList = new List<PageBodyColumn>();
        }

        /// <summary>
        /// Sets each column's key to prefix + "C" + index and carries the column itself as
        /// DataObject. E.g. prefix "" gives C0, C1, and passing C0 to that column's GetTreeNodeList
        /// yields C0W0 and onward.
        /// </summary>
        public override SubjectInfoList GetTreeNodeList(string prefix)
        {
            SubjectInfoList result = new SubjectInfoList();
            for (int i = 0; i < BodyColumnList.Count; i++)
            {
                PageBodyColumn bc = BodyColumnList[i];
                bc.ItemKey = prefix + "C" + i.ToString();
                SubjectInfo si = new SubjectInfo();
                si.DataObject = bc;
                si.ParentID = 0;
                si.Text = bc.ColumnName;
                si.ItemKey = bc.ItemKey;
                si.ItemType = 0;
                si.SubjectLevel = 0;
                result.Add(si);
            }
            return result;
        }

        /// <summary>
        /// Write order (key, width, name, column count, columns) must stay aligned with
        /// SerializationRead.
        /// </summary>
        public void SerializationWrite(SerializationWriter sw)
        {
            sw.Write(ItemKey);
            sw.Write(Width);
            sw.Write(RowName);

            sw.Write(_BodyColumnList.Count);
            foreach (PageBodyColumn c in _BodyColumnList)
            {
                c.SerializationWrite(sw);
            }
        }

        /// <summary>
        /// Each column is read through its own SerializationRead, which consumes its nested content
        /// items before the next column starts.
        /// </summary>
        public void SerializationRead(SerializationReader sr)
        {
            ItemKey = sr.ReadString();
            Width = sr.ReadInt32();
            RowName = sr.ReadString();
            int Count = sr.ReadInt32();
            if (Count > 0)
            {
                for (int i = 0; i < Count; i++)
                {
                    PageBodyColumn c1 = new PageBodyColumn();
                    c1.SerializationRead(sr);
                    _BodyColumnList.Add(c1);
                }
            }
        }

    }
}
