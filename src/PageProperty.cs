/*
 * Renders a page layout (rows, then columns, then content objects) as nested HTML tables, and
 * holds that layout model with helpers to edit it. BuildPage walks each body row and calls
 * BuildContentColumnTable for each column. That method dispatches every content object by its
 * ContentKey to a divider, article, list, image or built-in row builder. Columns that produce no
 * rows and rows with no surviving columns are dropped before the outer table writes its HTML into
 * m_HTMLString. PageProperty finds or creates rows, columns and content objects from
 * dash-separated item keys, recomputes widths, and serializes itself field by field in a fixed
 * order. A request record and a wrapper over WorkThreadPerformance sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Xml.Serialization;


namespace MelraBex
{
    //构建页面
    public class PageBuilder : HTMLBuilderBase
    {
        /// <summary>
        /// Layout being rendered; BuildPage assigns it at the start of each build and then reads
        /// its BodyRowList.
        /// </summary>
        PageProperty m_PageDesign;

        /// <summary>
        /// m_ThisPage, used by every builder below for URLs, image cache lookups and text, is
        /// inherited from the base class rather than declared here.
        /// </summary>
        public PageBuilder(WebPageLib page)
            : base(page)
        {
        }

        /// <summary>
        /// Group id taken from the page; it is the group argument for every image cache lookup made
        /// with a string key in this builder.
        /// </summary>
        public int ThisGroupID
        {
            get { return this.m_ThisPage.ThisGroupID; }
        }

        //构建页面表格分割线
        public HtmlTR BuildDividerRow(string height, string BgColor)
        {
            // The divider is one centred cell wrapping a borderless full-width table whose single
            // cell carries the requested height and colour; a 1x1 pixel image from the site's
            // images folder is its only content.
            HtmlTR tr = new HtmlTR();
            tr.Add(new HtmlTD());
            tr.CurrentCell.Align = "center";

            HtmlTAB dividertable = new HtmlTAB("100%", "");
            dividertable.Border = 0;
            dividertable.Add(new HtmlTR());
            dividertable.CurrentRow.Add(new HtmlTD());
            dividertable.CurrentRow.CurrentCell.Height = height;
            dividertable.CurrentRow.CurrentCell.BgColor = BgColor;
            dividertable.CurrentRow.CurrentCell.Add("<img src='" + m_ThisPage.HomeURL + "images/pixel.gif' width='1' height='1'>");

            tr.CurrentCell.Add(dividertable);
            return tr;
        }

        /// <summary>
        /// Header rows are always 32 high and styled TextHeader. Custom HerderHTML wins: it is run
        /// through a ScriptExecution built on the content object, and the result is inserted as is.
        /// Only the plain-text branch applies HeaderBackground, and only when ShowHeaderBackground
        /// is set.
        /// </summary>
        public HtmlTR BuildObjectHeaderRow(PageContentObject ObjectInfo)
        {
            HtmlTR objheadertr = new HtmlTR();//标题
            objheadertr.Add(new HtmlTD());
            objheadertr.CurrentCell.Align = ObjectInfo.Align;
            objheadertr.CurrentCell.Height = "32";
            objheadertr.CurrentCell.ContentStyle = "TextHeader";
            objheadertr.CurrentCell.ContentAllowMultiLine = false;
            // A non-empty HerderHTML suppresses both Header and HeaderBackground entirely.
            if (!String.IsNullOrEmpty(ObjectInfo.HerderHTML))
            {
                ScriptExecution objSE = new ScriptExecution(ObjectInfo);
                string html = objSE.Execute(ObjectInfo.HerderHTML);
                objheadertr.CurrentCell.Add(html);
            }
            else
            {
                if (ObjectInfo.ShowHeaderBackground)
                {
                    objheadertr.CurrentCell.Background = m_ThisPage.HomeURL + ObjectInfo.HeaderBackground;
                }
                // The trailing non-breaking space gives the cell content even when Header is empty
                // or null.
                objheadertr.CurrentCell.Add(ObjectInfo.Header + "&nbsp;");
            }
            return objheadertr;
        }

        /// <summary>
        /// Article row: the outer cell carries alignment, height and background. An inner table
        /// holds an optional header row, then one cell with the article text looked up by
        /// ContentID.
        /// </summary>
        public HtmlTR BuildDocumectRow(PageContentObject ObjectInfo)
        {
            HtmlTR objdoctr = new HtmlTR();//文档内容
            objdoctr.Add(new HtmlTD());
            objdoctr.CurrentCell.Align = ObjectInfo.Align;
            objdoctr.CurrentCell.Height = ObjectInfo.Height;
            objdoctr.CurrentCell.Valign = "top";
            objdoctr.CurrentCell.ContentStyle = "TextContent";
            // BgImage loses its first three characters before the cache lookup, so it is expected
            // to carry a three-character prefix. A non-empty BgImage shorter than that throws, and
            // BuildContentColumnTable then skips the whole object.
            if (!String.IsNullOrEmpty(ObjectInfo.BgImage))
            {
                FileCacheItem item = m_ThisPage.GetImageCacheItem(410,
                    ObjectInfo.BgImage.Substring(3), this.ThisGroupID);
                // The background is set only when the cache returned content. Because BgColor sits
                // in the else branch, a BgImage that finds nothing leaves the cell with neither
                // image nor colour.
                if (!String.IsNullOrEmpty(item.ContentID))
                {
                    objdoctr.CurrentCell.Background = m_ThisPage.CurrentPath() + "getimage.aspx?Cachekey=" + item.CacheKey;
                }
            }
            else
                if (!string.IsNullOrEmpty(ObjectInfo.BgColor))
                {
                    objdoctr.CurrentCell.BgColor = ObjectInfo.BgColor;
                }
            // The table is attached to the cell before its border and rows are set; later changes
            // still show up because the same object is modified.
            HtmlTAB doctable = new HtmlTAB("100%", "");
            objdoctr.CurrentCell.Add(doctable);
            doctable.Border = ObjectInfo.Border;
            if (ObjectInfo.ShowHeader)
            {
                doctable.Add(BuildObjectHeaderRow(ObjectInfo));
            } 
            doctable.Add(new HtmlTR());
            doctable.CurrentRow.Add(new HtmlTD());
            doctable.CurrentRow.CurrentCell.Align = ObjectInfo.Align;
            doctable.CurrentRow.CurrentCell.ContentStyle = "TextContent";
            string doctext;//文章
            // Text is fetched by ContentID alone; ContentKey only chose this builder and is not
            // read here.
            doctext = m_ThisPage.GetPageCurrentText(ObjectInfo.ContentID);
            // This ScriptExecution is built on the page, whereas header scripts use one built on
            // the content object.
            ScriptExecution objSE2 = new ScriptExecution(m_ThisPage);
            doctext=objSE2.Execute(doctext);
            doctable.CurrentRow.CurrentCell.Add(doctext);//增加文档
            return objdoctr;
        }
        /// <summary>
        /// Directory-list row: same outer cell and background rules as the article row. The inner
        /// table is 99% wide, with an optional header, then a cell holding an empty borderless
        /// title table followed by the document list.
        /// </summary>
        public HtmlTR BuildContentListRow(PageContentObject ObjectInfo)
        {
            HtmlTR objcontenttr = new HtmlTR();//段落目录
            objcontenttr.Add(new HtmlTD());
            objcontenttr.CurrentCell.Align = ObjectInfo.Align;
            objcontenttr.CurrentCell.Height = ObjectInfo.Height;
            objcontenttr.CurrentCell.Valign = "top";
            if (!String.IsNullOrEmpty(ObjectInfo.BgImage))
            {
                FileCacheItem item = m_ThisPage.GetImageCacheItem(410,
                    ObjectInfo.BgImage.Substring(3), this.ThisGroupID);
                if (!String.IsNullOrEmpty(item.ContentID))
                {
                    objcontenttr.CurrentCell.Background = m_ThisPage.CurrentPath() + "getimage.aspx?Cachekey=" + item.CacheKey;
                }
            }
            else
                if (!String.IsNullOrEmpty(ObjectInfo.BgColor))
                {
                    objcontenttr.CurrentCell.BgColor = ObjectInfo.BgColor;
                }
            HtmlTAB objcontenttable=new HtmlTAB("99%", "");
            objcontenttr.CurrentCell.Add(objcontenttable);
            objcontenttable.Border = ObjectInfo.Border;
            if (ObjectInfo.ShowHeader)
            {
                objcontenttable.Add(BuildObjectHeaderRow( ObjectInfo));
            }
            // This title table gets no rows, so it adds only an empty table ahead of the list.
            HtmlTAB objcontenttitletable=new HtmlTAB("100%", "");
            objcontenttitletable.Border = 0;
            objcontenttable.Add(new HtmlTR());
            objcontenttable.CurrentRow.Add(new HtmlTD());
            objcontenttable.CurrentRow.CurrentCell.Align = ObjectInfo.Align;
            objcontenttable.CurrentRow.CurrentCell.Add(objcontenttitletable);
            HtmlTAB objtable = BuildContentObjectListTable(ObjectInfo);//内容
            objcontenttable.CurrentRow.CurrentCell.Add(objtable);
            return objcontenttr;

        }

        /// <summary>
        /// Builds one row per document from GetTopicDocumentsObjectList(ContentID), each a link to
        /// Index.aspx?contentid=RecordID showing the title. A null list yields an empty table. When
        /// MaxLineCount is positive, the list is capped and a "more" link is appended.
        /// </summary>
        public HtmlTAB BuildContentObjectListTable(PageContentObject ObjectInfo)
        {
            HtmlTAB doclisttable = new HtmlTAB("100%", "");
            doclisttable.Border = 0;
            DocumentsObjectList docs = m_ThisPage.GetTopicDocumentsObjectList(ObjectInfo.ContentID);
            if (docs != null)
            {
                for (int i = 0; i < docs.Count; i++)
                {
                    StringBuilder S = new StringBuilder();
                    // The cap is checked before each document, against the table's row count,
                    // which grows by one per document. Example: MaxLineCount 5 with 8 documents
                    // gives rows for documents 0 to 4; at i=5 the count is 5, so a "more" row is
                    // added and the loop stops, giving 6 rows. With exactly 5 documents the loop
                    // ends first and no "more" row appears. Zero or negative means no cap.
                    if ((ObjectInfo.MaxLineCount > 0) && (doclisttable.Count >= ObjectInfo.MaxLineCount))
                    {
                        doclisttable.Add(new HtmlTR());
                        doclisttable.CurrentRow.Add(new HtmlTD());
                        doclisttable.CurrentRow.CurrentCell.ContentStyle = "TextContent";
                        doclisttable.CurrentRow.CurrentCell.ContentAllowMultiLine = false;
                        doclisttable.CurrentRow.CurrentCell.Align = "right";
                        S.Append("&nbsp;<a class=\"ListTitle\" href=\"");
                        // The "more" link points to the listing view (contenttype=10) for this
                        // content id rather than to a single document.
                        S.Append("Index.aspx?contenttype=10&contentid=");
                        S.Append(ObjectInfo.ContentID.ToString());
                        S.Append("\"> 更多 .. </a>");
                        doclisttable.CurrentRow.CurrentCell.Add(S.ToString());
                        break;
                    }
                    DocumentsObject doc = docs[i];

                    doclisttable.Add(new HtmlTR());
                    doclisttable.CurrentRow.Add(new HtmlTD());
                    doclisttable.CurrentRow.CurrentCell.ContentStyle = "TextContent";
                    doclisttable.CurrentRow.CurrentCell.ContentAllowMultiLine = false;
                    doclisttable.CurrentRow.CurrentCell.Align = ObjectInfo.Align;
                    S.Append("&nbsp;<a class=\"ListTitle\" href=\"");
                    S.Append("Index.aspx?contentid=");
                    S.Append(doc.RecordID.ToString());
                    S.Append("\">");
                    S.Append(doc.Title);
                    S.Append("</a>");
                    doclisttable.CurrentRow.CurrentCell.Add(S.ToString());
                    // The date goes in a second, right-aligned cell of the same row, so the list
                    // becomes two columns.
                    if (ObjectInfo.ShowPostDate)
                    {
                        doclisttable.CurrentRow.Add(new HtmlTD());
                        doclisttable.CurrentRow.CurrentCell.ContentStyle = "TextContent";
                        doclisttable.CurrentRow.CurrentCell.ContentAllowMultiLine = false;
                        doclisttable.CurrentRow.CurrentCell.Align = "right";

                        // Years before 1900 are treated as "no date", which covers a default
                        // DateTime (year 1). A non-breaking space keeps the cell present so
                        // columns stay aligned.
                        if (doc.PostDate.Year < 1900)
                        {
                            doclisttable.CurrentRow.CurrentCell.Add("&nbsp;");
                        }
                        else
                        {
                            // Dates use 24-hour HH with zero-padded fields, independent of culture
                            // separators because the format is explicit.
                            doclisttable.CurrentRow.CurrentCell.Add(doc.PostDate.ToString("yyyy-MM-dd HH:mm"));
                        }
                    }
                }
            }
            return doclisttable;
        }

        /// <summary>
        /// 构建页面内响应
        /// </summary>
        /// <param name="ObjectInfo"></param>
        public HtmlTR BuildBuildinObjectRow(PageContentObject ObjectInfo)
        {
            // Built-in object row: same shell as the other builders, filled with whatever
            // GetBuildinObjectTable returns for this object. A null result still yields the row,
            // with an empty content cell.
            HtmlTR buildtr = new HtmlTR();//函数
            buildtr.Add(new HtmlTD());
            buildtr.CurrentCell.Align = ObjectInfo.Align;
            HtmlTAB doctable = new HtmlTAB("100%", "");
            buildtr.CurrentCell.Add(doctable);
            // Unlike the article and list builders, this one requires BgImage to be longer than
            // three characters. A shorter non-empty value falls through to the BgColor branch
            // instead of throwing.
            if (!String.IsNullOrEmpty(ObjectInfo.BgImage) && ObjectInfo.BgImage.Length > 3)
            {
                FileCacheItem item = m_ThisPage.GetImageCacheItem(410,
                        ObjectInfo.BgImage.Substring(3), this.ThisGroupID);
                if (!String.IsNullOrEmpty(item.ContentID))
                {
                    buildtr.CurrentCell.Background = m_ThisPage.CurrentPath() + "getimage.aspx?Cachekey=" + item.CacheKey;
                }
            }
            else
                if (!String.IsNullOrEmpty(ObjectInfo.BgColor))
                {
                    buildtr.CurrentCell.BgColor = ObjectInfo.BgColor;
                }
            doctable.Border = ObjectInfo.Border;
            if (ObjectInfo.ShowHeader)
            {
                doctable.Add(BuildObjectHeaderRow(ObjectInfo));
            }
            HtmlTAB objcontenttitletable = new HtmlTAB("100%", "");
            objcontenttitletable.Border = 0;
            doctable.Add(new HtmlTR());
            doctable.CurrentRow.Add(new HtmlTD());
            doctable.CurrentRow.CurrentCell.Align = ObjectInfo.Align;
            doctable.CurrentRow.CurrentCell.Add(objcontenttitletable);

            // The page decides what a built-in object renders; the object itself is passed so the
            // page can inspect its ContentKey and settings.
            HtmlElement objDoc = m_ThisPage.GetBuildinObjectTable(ObjectInfo);//内容
            if (objDoc != null)
            {
                doctable.CurrentRow.CurrentCell.Add(objDoc);
            }
            return buildtr;
        }

        /// <summary>
        /// Image row: ContentKey minus its three-character prefix, for example the "图像:" prefix
        /// used in dispatch, is the image key. GetImageHTML returns an empty string when the cache
        /// has nothing, so the row is still produced, just without an image.
        /// </summary>
        public HtmlTR BuildImageRow(PageContentObject ObjectInfo)
        {
             HtmlTR objbuildtr = new HtmlTR();//图像
            objbuildtr.Add(new HtmlTD());
            objbuildtr.CurrentCell.Align = ObjectInfo.Align;
            HtmlTAB doctable = new HtmlTAB("100%", "");
            doctable.Border = 0;
            doctable.Add(new HtmlTR());
            doctable.CurrentRow.Add(new HtmlTD());
            doctable.CurrentRow.CurrentCell.Height = ObjectInfo.Height;
            doctable.CurrentRow.CurrentCell.Add(GetImageHTML(ObjectInfo.ContentKey.Substring(3)));
            doctable.CurrentRow.CurrentCell.Align = ObjectInfo.Align;

            objbuildtr.CurrentCell.Add(doctable);
            return objbuildtr;
        }

        /// <summary>
        /// 构建设置栏
        /// </summary>
        public HtmlTR BuildObjectSetupRow(PageContentObject item)
        {
            // Fixed row holding a folder icon that links to ContentObjectSetup.aspx; only the
            // alignment comes from the item.
            HtmlTR tr = new HtmlTR();
            tr.Add(new HtmlTD());
            tr.CurrentCell.Align = "center";


            HtmlTAB table1 = new HtmlTAB("100%", "");
            table1.Border = 0;
            table1.Add(new HtmlTR());
            table1.CurrentRow.Add(new HtmlTD());
            table1.CurrentRow.CurrentCell.Height = "22";
            table1.CurrentRow.CurrentCell.Align = item.Align;
            table1.CurrentRow.CurrentCell.Add("<a href=\"ContentObjectSetup.aspx\"><img border=\"0\" src='images/folderopen.gif'></a>");
            tr.CurrentCell.Add(table1);
            return tr;
        }

        /// <summary>
        /// Returns an &lt;img&gt; tag pointing at getimage.aspx with the cache key, followed by a
        /// newline. It returns an empty string when the cache item has no ContentID. The caller
        /// chooses type, id and group.
        /// </summary>
        public string GetImageHTML(int type, int imageid,int GroupID)
        {
            StringBuilder objbuilder = new StringBuilder();
            FileCacheItem item = m_ThisPage.GetImageCacheItem(type, imageid, GroupID);

            if (!String.IsNullOrEmpty(item.ContentID))
            {
                objbuilder.Append("<img src=\"");
                objbuilder.Append(m_ThisPage.CurrentPath());
                objbuilder.Append("getimage.aspx?Cachekey=");
                objbuilder.Append(item.CacheKey);
                objbuilder.Append("\">\n");
            }
            return objbuilder.ToString();
        }

        /// <summary>
        /// String-key variant; the type is fixed at 410 and the group at ThisGroupID, matching the
        /// background lookups above.
        /// </summary>
        public string GetImageHTML(string ImageKey)
        {
            StringBuilder objbuilder = new StringBuilder();
            FileCacheItem item = m_ThisPage.GetImageCacheItem(410,
                    ImageKey, this.ThisGroupID);

            if (!String.IsNullOrEmpty(item.ContentID))
            {
                objbuilder.Append("<img src=\"");
                objbuilder.Append(m_ThisPage.CurrentPath());
                objbuilder.Append("getimage.aspx?Cachekey=");
                objbuilder.Append(item.CacheKey);
                objbuilder.Append("\">\n");
            }
            return objbuilder.ToString();
        }

        /// <summary>
        /// Turns one column's content objects into rows of a single table. Objects with empty or
        /// null ContentKey are skipped. A failure while building one object is logged through
        /// DataProcessorsBase and only that object is dropped. A failure in the loop itself is
        /// logged through the page and keeps the rows built so far.
        /// </summary>
        public HtmlTAB BuildContentColumnTable(PageBodyColumn item)
        {
            HtmlTAB coltable = new HtmlTAB("100%", "");

            try
            {
                for (int i = 0; i < item.ContentObjectList.Count; i++)
                {
                    PageContentObject ObjectInfo = item.ContentObjectList[i];
                    if(String.IsNullOrEmpty(ObjectInfo.ContentKey))continue;

                    HtmlTR coltr = null;
                    try
                    {
                        // ToString on the enum gives its name, "DIVIDER", not 100, so a divider's
                        // ContentKey must hold that exact text. A divider uses only Height and
                        // BgColor from the object.
                        if (ObjectInfo.ContentKey == PageContentObject.BUILDCONTENTID.DIVIDER.ToString())
                        {
                            coltr = BuildDividerRow(ObjectInfo.Height, ObjectInfo.BgColor);
                        }
                        else
                        if (ObjectInfo.ContentKey.StartsWith("文章:"))
                        {
                            coltr = BuildDocumectRow(ObjectInfo);
                        }
                        else
                        if (ObjectInfo.ContentKey.StartsWith("目录:"))
                        {
                            coltr = BuildContentListRow(ObjectInfo);
                        }
                        else
                        if (ObjectInfo.ContentKey.StartsWith("图像:"))
                        {
                            coltr = BuildImageRow(ObjectInfo);
                        }
                        else
                        {
                            // Any other non-empty key, built-in object names included, is rendered
                            // as a built-in object.
                            coltr = BuildBuildinObjectRow(ObjectInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        DataProcessorsBase.DumpError(e);
                    }

                    // coltr stays null when the builder threw, so the failed object adds nothing.
                    if (coltr != null)
                    {
                        coltable.Add(coltr);
                    }
                }
            }
            catch (Exception e)
            {
                m_ThisPage.DumpError(e);
            }

            // Null rather than an empty table lets BuildPage leave out a column entirely.
            if (coltable.Count == 0) return null;
            return coltable;
        }

        /// <summary>
        /// 根据标题,模板生成页面
        /// </summary>
        /// <param name="pageinfo"></param>
        public bool BuildPage(PageProperty pageinfo)
        {
            // Each body row becomes a one-row table named after RowName, with one top-aligned cell
            // per non-empty column at that column's Width. Rows whose columns are all empty are
            // left out of the page table. Column failures are absorbed in BuildContentColumnTable,
            // so the method returns true whenever it reaches the end; a null BodyRowList would
            // still throw here.
            m_PageDesign = pageinfo;
            HtmlTAB pagetable = new HtmlTAB("100%", "");

            for (int nrow = 0; nrow < m_PageDesign.BodyRowList.Count; nrow++)
            {
                PageBodyRow BodeyRow = m_PageDesign.BodyRowList[nrow];

                HtmlTAB bodyrowtable = new HtmlTAB("100%", "");
                bodyrowtable.TableName = BodeyRow.RowName;
                bodyrowtable.Add(new HtmlTR());

                // Counts only columns that produced a table; it decides whether the row is emitted
                // at all.
                int coluCounter = 0;
                for (int ncolumns = 0; ncolumns < BodeyRow.BodyColumnList.Count; ncolumns++)
                {
                    PageBodyColumn BodeyCol = BodeyRow.BodyColumnList[ncolumns];
                    HtmlTAB coltable = BuildContentColumnTable(BodeyCol);

                    if (coltable != null)
                    {
                        coluCounter++;
                        //增加列
                        bodyrowtable.CurrentRow.Add(new HtmlTD());
                        bodyrowtable.CurrentRow.CurrentCell.Align = "center";
                        bodyrowtable.CurrentRow.CurrentCell.Valign = "top";
                        bodyrowtable.CurrentRow.CurrentCell.Width = BodeyCol.Width;
                        bodyrowtable.CurrentRow.CurrentCell.Add(coltable);
                    }
                }
                if (coluCounter > 0)
                {
                    pagetable.Add(new HtmlTR());
                    pagetable.CurrentRow.Add(new HtmlTD());
                    pagetable.CurrentRow.CurrentCell.Align = "center";
                    pagetable.CurrentRow.CurrentCell.Add(bodyrowtable);
                }
            }

            //构建HTML
            pagetable.BuildHTML(m_HTMLString);
            return true;
        }
        
    }

    //内容描述
    [Serializable]
    [DebuggerDisplay("Key={ItemKey},DocKey={DocKey},ContentID={ContentID},Header={Header}")]
    public class PageContentObject
    {
        /// <summary>
        /// Counter shared by every instance. The constructor pre-increments it, so the first object
        /// in the process gets ItemID 1. SerializationRead replaces ItemID with the stored value
        /// and does not move this counter.
        /// </summary>
        private static int LastID = 0;
        public PageContentObject()
        {
            this.Align = "left";
            this.ItemID = ++LastID;
        }

        /// <summary>
        /// ItemKey and ItemID are excluded from XML serialization but are written and read by
        /// SerializationWrite and SerializationRead.
        /// </summary>
        [XmlIgnore()]
        public string ItemKey { get; set; }
        /// <summary>
        /// The delete and lookup methods of PageProperty find objects by this value and act on the
        /// first match.
        /// </summary>
        [XmlIgnore()]
        public int ItemID { get; set; }     //标识对象唯一性

        //数据属性
        public string Header { get; set; }//显示标题
        public string HeaderBackground { get; set; }//文件
        public bool ShowHeader { get; set; }
        public bool ShowHeaderBackground { get; set; }

        public string DocKey { get; set; }  //存放顶级文档的Key 方便对文档的查找
        /// <summary>
        /// Selects the builder: the exact text "DIVIDER", a key starting with "文章:", "目录:" or
        /// "图像:", or anything else for a built-in object.
        /// </summary>
        public string ContentKey { get; set; }//与ContenType对应objectid=2 objectname=finish
        public string ContentName { get; set; }//与ContenType对应objectid=2 objectname=finish
        /// <summary>
        /// Identifies the article or topic whose text or document list is shown, and is the id in
        /// the "more" link.
        /// </summary>
        public int ContentID { get; set; }

        /// <summary>
        /// Used by UpdatePgaeSetting: values without "%" are compared as integers to size the
        /// column.
        /// </summary>
        public string Width { get; set; }
        public string Height { get; set; }
        public int Border { get; set; }
        public string BgColor { get; set; }
        public string BgImage { get; set; }
        public string Align { get; set; }

        /// <summary>
        /// Maximum number of document rows in a list before the "more" link; zero or below means
        /// unlimited.
        /// </summary>
        public int MaxLineCount { get; set; }
        public string HerderHTML { get; set; }//自定义的header脚本
        public bool ShowPostDate { get; set; }

        /// <summary>
        /// GetTitle and GetHeader both return Header.
        /// </summary>
        public string GetTitle()
        {
            return Header;
        }
        public string GetHeader()
        {
            return Header;
        }

        #region 以下是系统内建对象定义

        /// <summary>
        /// DIVIDER is the only member these builders refer to, and they compare against its name.
        /// </summary>
        public enum BUILDCONTENTID : int
        {
            IMAGE=1,
            DIVIDER = 100,
            MAINWINDOW = 200,
            LONGINFORM = 201,
            SYSTEMMENU = 202,
            NEWARRIVALS = 203,
            RECOMMENDED = 204,
            NEWS = 205,
            INFORMATION = 206,
            BUSINESSHOURS = 207,
            DOCUMENT = 900              //文章
        };
        #endregion

        //保存到磁盘文件中
        public void SerializationWrite(SerializationWriter sw)
        {
            // The write order here must match SerializationRead exactly, including ShowPostDate
            // coming before ShowHeader and ShowHeaderBackground. Inserting or reordering a field
            // in one method but not the other misaligns every later value.
            sw.Write(this.ItemKey);
            sw.Write(this.ItemID);
            sw.Write(this.Header);
            sw.Write(this.HeaderBackground);
            sw.Write(this.DocKey);
            sw.Write(this.ContentKey);
            sw.Write(this.ContentName);
            sw.Write(this.ContentID);
            sw.Write(this.Width);
            sw.Write(this.Height);
            sw.Write(this.Border);
            sw.Write(this.BgColor);
            sw.Write(this.BgImage);
            sw.Write(this.Align);
            sw.Write(this.MaxLineCount);
            sw.Write(this.HerderHTML);
            sw.Write(this.ShowPostDate);
            sw.Write(this.ShowHeader);
            sw.Write(this.ShowHeaderBackground);
        }
        //从磁盘文件中获取
        public void SerializationRead(SerializationReader sr)
        {
            // Reads back in the same order as SerializationWrite; all fields, ItemID included, are
            // overwritten.
            this.ItemKey = sr.ReadString();
            this.ItemID = sr.ReadInt32();
            this.Header = sr.ReadString();
            this.HeaderBackground = sr.ReadString();
            this.DocKey = sr.ReadString();
            this.ContentKey = sr.ReadString();
            this.ContentName = sr.ReadString();
            this.ContentID = sr.ReadInt32();
            this.Width = sr.ReadString();
            this.Height = sr.ReadString();
            this.Border = sr.ReadInt32();
            this.BgColor = sr.ReadString();
            this.BgImage = sr.ReadString();
            this.Align = sr.ReadString();
            this.MaxLineCount = sr.ReadInt32();
            this.HerderHTML = sr.ReadString();
            this.ShowPostDate = sr.ReadBoolean();
            this.ShowHeader = sr.ReadBoolean();
            this.ShowHeaderBackground = sr.ReadBoolean();
        }
    }

    //内容页面定义
    /// <summary>
    /// 页面信息结构
    /// </summary>
    [Serializable]
    [DebuggerDisplay("RecordID={RecordID},RowCount={BodyRowList.Count}")]
    public class PageProperty : TreeElement
    {
        /// <summary>
        /// Set by GetPageBodyRow to the ItemID of the content object it creates for a new row.
        /// </summary>
        int _intRecordID;  //最后编辑的记录
        private string _StyleTitle;
        private List<PageBodyRow> _BodyRowList;
        private string _TitleAlign;
        private int _BodyColumnNumber;
        private string _strWidth;

        /// <summary>
        /// Defaults: centred title, three columns for each new row, width "99%", and an empty row
        /// list. SerializationRead appends to this list, so reading into a fresh object yields
        /// exactly the stored rows.
        /// </summary>
        public PageProperty()
        {
            this._TitleAlign = "center";
            this._BodyColumnNumber = 3;
            this._strWidth = "99%";
            this.BodyRowList = new List<PageBodyRow>();
        }
        
        public int RecordID
        {
            get
            {
                return _intRecordID;
            }
            set
            {
                this._intRecordID = value;
            }
        }


        public string TitleAlign
        {
            get { return this._TitleAlign; }
            set { this._TitleAlign = value; }
        }

        public string StyleTitle
        {
            get
            {
                return this._StyleTitle;
            }
            set { this._StyleTitle = value; }
        }

        /// <summary>
        /// Number of columns GetPageBodyRow creates when it adds a row.
        /// </summary>
        public int BodyColumnNumber
        {
            get { return _BodyColumnNumber; }
            set { this._BodyColumnNumber = value; }
        }

        public string Width
        {
            get { return _strWidth; }
            set { this._strWidth = value; }
        }

        public List<PageBodyRow> BodyRowList
        {
            get { return this._BodyRowList; }
            set { this._BodyRowList= value; }
        }

        //获取树形目录内容的子列表
        public override SubjectInfoList GetTreeNodeList(string prefix)
        {
            // Produces one top-level tree node per body row, with the row object attached as
            // DataObject. It also rewrites each row's ItemKey to prefix + "R" + index; for
            // example, prefix "P1-" and the third row give "P1-R2".
            SubjectInfoList objlist = new SubjectInfoList();
            for (int nrow = 0; nrow < this.BodyRowList.Count; nrow++)
            {
                PageBodyRow item = this.BodyRowList[nrow];
                item.ItemKey = prefix + 'R' + nrow.ToString();
                SubjectInfo row = new SubjectInfo();
                row.DataObject = item;

                row.ParentID = 0;
                row.Text = item.RowName;
                row.ItemKey = item.ItemKey;
                row.ItemType = 0;
                row.SubjectLevel = 0;
                objlist.Add(row);
            }
            return objlist;
        }

        /// <summary>
        /// Scans rows, then columns, then objects, and removes the first object with this ItemID.
        /// It returns true on removal and false when nothing matched or an exception occurred.
        /// </summary>
        public bool DeleteContentObjectByItemID(int ItemID)
        {
            try
            {
                foreach (PageBodyRow BodeyRow in this.BodyRowList)
                {
                    foreach (PageBodyColumn BodeyCol in BodeyRow.BodyColumnList)
                    {
                        for (int ni = 0; ni < BodeyCol.ContentObjectList.Count; ni++)
                        {
                            if (BodeyCol.ContentObjectList[ni].ItemID == ItemID)
                            {
                                BodeyCol.ContentObjectList.RemoveAt(ni);
                                return true;
                            }
                        }
                    }
                }

            }
            catch (Exception)
            { }
            return false;

        }

        /// <summary>
        /// Same scan order as the delete method; returns the first match, or null when none is
        /// found or an exception occurs.
        /// </summary>
        public PageContentObject GetPageContentObjectItemID(int ItemID)
        {
            try
            {
                foreach (PageBodyRow BodeyRow in this.BodyRowList)
                {
                    foreach (PageBodyColumn BodeyCol in BodeyRow.BodyColumnList)
                    {

                        foreach (PageContentObject obj in BodeyCol.ContentObjectList)
                        {
                            if (obj.ItemID == ItemID)
                            {
                                return obj;
                            }
                        }
                    }
                }


            }
            catch (Exception)
            { }
            return null;

        }
        

        /// <summary>
        /// Derives column, row and page widths from content. A column takes the largest
        /// non-percentage width among its objects; with none, its own Width is parsed instead. Row
        /// width is the sum of its columns, and the page uses the widest row. Exceptions are
        /// swallowed, so updates made before a failure stay in place.
        /// </summary>
        public void UpdatePgaeSetting()
        {
            try
            {
                int nPageWidth = 0;//页面宽
                foreach (PageBodyRow BodeyRow in this.BodyRowList)
                {
                    int nrowWidth = 0;
                    foreach (PageBodyColumn BodeyCol in BodeyRow.BodyColumnList)
                    {
                        string temstr = "";
                        int maxwidth = 0;
                        foreach (PageContentObject obj in BodeyCol.ContentObjectList)
                        {
                            if (obj.Width != null)
                            {
                                // Percentage widths are ignored when picking a column width, so
                                // "50%" never competes with "200".
                                if (!obj.Width.Contains("%"))
                                {
                                    int objInt = Utils.GetObjectIntegerValue(obj.Width);
                                    if (objInt > maxwidth)
                                    {
                                        maxwidth = objInt;
                                        temstr = obj.Width;
                                    }
                                }
                            }
                        }
                        // Example: objects with widths "180" and "200" set the column to "200" and
                        // contribute 200. A column with no fixed-width objects contributes its own
                        // parsed Width.
                        if (maxwidth > 0)
                        {
                            BodeyCol.Width = temstr;
                        }
                        else
                        {
                            maxwidth =Utils.GetObjectIntegerValue(BodeyCol.Width);
                        }
                        nrowWidth = nrowWidth + maxwidth;
                    }
                    // A row whose columns sum to zero keeps its previous Width and does not count
                    // toward the page width.
                    if(nrowWidth >0)//如果有效
                    {
                        BodeyRow.Width =nrowWidth;
                        if (nrowWidth > nPageWidth)
                        {
                            nPageWidth = nrowWidth;
                        }
                    }
                }
                // A page width under 50 becomes "100%", 50 to 100 is read as a percentage, and
                // above 100 as a plain number. Example: rows summing to 90 and 500 give "500"; a
                // single row summing to 90 gives "90%".
                if (nPageWidth < 50)
                {
                    this.Width = "100%";
                }
                else
                    if (nPageWidth <= 100)
                {
                    this.Width = nPageWidth.ToString()+"%";
                }
                else
                {
                    this.Width =nPageWidth.ToString();
                }
            }
            catch (Exception)
            {
            }
        }

            /// <summary>
            /// Resolves a key such as "INDEX-R0-C1-W2", which must have exactly four dash-separated
            /// parts. The row and column indexes are the second and third parts without their first
            /// character, and "W2" selects object 2. Any parse, index or null error returns null.
            /// </summary>
            public PageContentObject GetPageContentObject(string ItemKey, bool addnew)
        //RowNo:ColNo:ColID
        {
            try
            {
                //地址主要构成,页面号INDEX,分行号ROW0,分列号COL0,分项W0
                //INDEX-ROW0-COL0-W0
                string[] nItem = ItemKey.Split(new char[] { '-' });
                if (nItem.Length != 4) { return null; }
                int nrowno = Utils.GetObjectIntegerValue(nItem[1].Substring(1));
                PageBodyRow BodeyRow = this.BodyRowList[nrowno];

                int ncolumn = Utils.GetObjectIntegerValue(nItem[2].Substring(1));
                PageBodyColumn BodeyCol = BodeyRow.BodyColumnList[ncolumn];
                //检查项B 如果是W:则有可能为新建内容
                if (nItem[3] == "W?")//是否是新建内容//去掉内容
                {
                    //如果内容存在允许使用
                    if ((addnew) && (BodeyCol.ContentObjectList.Count > 0))
                    {
                        PageContentObject item = BodeyCol.ContentObjectList[BodeyCol.ContentObjectList.Count - 1];
                        // The reuse check reads ItemKey of the last object, so a last object with
                        // a null ItemKey throws here and the method returns null.
                        if (item.ItemKey.EndsWith("?"))
                        {
                            return item;
                        }
                    }
                    if ((addnew) || (BodeyCol.ContentObjectList.Count == 0))
                    {
                        PageContentObject item = new PageContentObject();
                        item.ItemKey = ItemKey.Replace("W?", "W" + BodeyCol.ContentObjectList.Count.ToString() + "?");
                        item.Header = "[新标题]";
                        BodeyCol.ContentObjectList.Add(item);
                        return (PageContentObject)item;
                    }
                    return BodeyCol.ContentObjectList[BodeyCol.ContentObjectList.Count - 1];
                }
                int nContentid = Utils.GetObjectIntegerValue(nItem[3].Substring(1));


                return BodeyCol.ContentObjectList[nContentid];
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Column counterpart: needs at least three parts, where "C?" finds a pending last column
        /// or creates one and "C1" selects column 1. New columns are named "栏 " plus a one-based
        /// count, so the third column is "栏 3".
        /// </summary>
        public PageBodyColumn GetPageBodyColumn(string ItemKey, bool addnew)
        //RowNo:ColNo:ColID
        {
            try
            {
                //地址主要构成,页面号INDEX,分行号ROW0,分列号COL0,分项W0
                //INDEX-ROW0-COL0-W0
                string[] nItem = ItemKey.Split(new char[] { '-' });
                if (nItem.Length < 3) { return null; }//去掉分栏,增加C?
                int nrowno = Utils.GetObjectIntegerValue(nItem[1].Substring(1));
                PageBodyRow BodeyRow = this.BodyRowList[nrowno];

                //检查项B 如果是W?则有可能为新建内容
                if (nItem[2] == "C?")//是否是新建内容
                {
                    //如果内容存在允许使用
                    if ((addnew) && (BodeyRow.BodyColumnList.Count > 0))
                    {
                        PageBodyColumn item = BodeyRow.BodyColumnList[BodeyRow.BodyColumnList.Count - 1];
                        if (item.ItemKey.EndsWith("?"))
                        {
                            return item;
                        }
                    }
                    if ((addnew) || (BodeyRow.BodyColumnList.Count == 0))
                    {
                        PageBodyColumn item = new PageBodyColumn();
                        item.ItemKey = ItemKey.Replace("C?", "C" + BodeyRow.BodyColumnList.Count.ToString() + "?");
                        item.ColumnName = "栏 " + (BodeyRow.BodyColumnList.Count + 1).ToString();
                        BodeyRow.BodyColumnList.Add(item);
                        return item;
                    }
                    return BodeyRow.BodyColumnList[BodeyRow.BodyColumnList.Count - 1];
                }
                int nContentid = Utils.GetObjectIntegerValue(nItem[2].Substring(1));

                return BodeyRow.BodyColumnList[nContentid];
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Despite its name, it returns the first content object of a row's first column. "R?" with
        /// addnew appends a new row named "内容 " plus its one-based number, creates BodyColumnNumber
        /// columns, and puts a new content object in the first column. "R2" returns row 2's first
        /// object.
        /// </summary>
        public PageContentObject GetPageBodyRow(string ItemKey, bool addnew)
        //RowNo:ColNo:ColID
        {
            try
            {
                //地址主要构成,页面号INDEX,分行号ROW0,分列号COL0,分项W0
                //INDEX-ROW0-COL0-W0
                string[] nItem = ItemKey.Split(new char[] { '-' });
                if (nItem.Length < 2) { return null; }//去掉分栏,增加C?
                //检查项B 如果是W?则有可能为新建内容
                if (nItem[1] == "R?")//是否是新建内容
                {
                    // Without addnew, "R?" returns the first object of the last existing row.
                    if (addnew)
                    {
                        PageBodyRow BodeyRow = new PageBodyRow();
                        BodeyRow.RowName = "内容 " + (this.BodyRowList.Count + 1).ToString();
                        this.BodyRowList.Add(BodeyRow);
                        // With the default of three columns, widths become "200", "80%", "200":
                        // only the second column is a percentage.
                        for (int i = 0; i < this.BodyColumnNumber; i++)
                        {
                            PageBodyColumn objcol = new PageBodyColumn();
                            objcol.ColumnName = "栏 " + (i + 1).ToString();
                            if (i == 1)
                            {
                                objcol.Width = "80%";
                            }
                            else
                            {
                                objcol.Width = "200";
                            }

                            BodeyRow.BodyColumnList.Add(objcol);
                        }

                        // If BodyColumnNumber is zero or less there is no first column. That
                        // throws after the new row has already been added, and the method then
                        // returns null.
                        PageBodyColumn objfirstcol = BodeyRow.BodyColumnList[0];
                        PageContentObject objnewcontent = new PageContentObject();
                        // The row index goes into the key with a trailing "?", marking the object
                        // as pending in the same way the W? and C? paths do.
                        objnewcontent.ItemKey = ItemKey.Replace("R?", "R" + (this.BodyRowList.Count - 1).ToString() + "?");
                        objnewcontent.Header = "[新标题]";
                        objfirstcol.ContentObjectList.Add(objnewcontent);
                        // The new object becomes the page's last edited record.
                        this.RecordID = objnewcontent.ItemID;
                        return objnewcontent;
                    }
                    else
                    {
                        int nlastrow = this.BodyRowList.Count - 1;
                        return this.BodyRowList[nlastrow].BodyColumnList[0].ContentObjectList[0];
                    }
                }
                int nContentid = Utils.GetObjectIntegerValue(nItem[1].Substring(1));

                return this.BodyRowList[nContentid].BodyColumnList[0].ContentObjectList[0];
            }
            catch (Exception)
            {
            }
            return null;
        }
        
        //保存到磁盘文件中
        public void SerializationWrite(SerializationWriter sw)
        {
            // Header fields come first, then the row count, then each row. SerializationRead
            // depends on the count to know how many rows follow.
            sw.Write(this.ItemKey);
            sw.Write(this.RecordID);
            sw.Write(this.TitleAlign);
            sw.Write(this.StyleTitle);
            sw.Write(this.BodyColumnNumber);
            sw.Write(this.Width);

            sw.Write(this.BodyRowList.Count);
            foreach (PageBodyRow row in this.BodyRowList)
            {
                row.SerializationWrite(sw);
            }
        }
        //从磁盘文件中获取
        public void SerializationRead(SerializationReader sr)
        {
            this.ItemKey = sr.ReadString();
            this.RecordID = sr.ReadInt32();
            this.TitleAlign = sr.ReadString();
            this.StyleTitle = sr.ReadString();
            this.BodyColumnNumber = sr.ReadInt32();
            this.Width = sr.ReadString();

            // A zero or negative count reads no rows; rows are appended to whatever BodyRowList
            // already holds.
            int nrows = sr.ReadInt32();
            if (nrows > 0)
            {
                for (int i = 0; i < nrows; i++)
                {
                    PageBodyRow row = new PageBodyRow();
                    row.SerializationRead(sr);
                    this.BodyRowList.Add(row);
                }
            }
        }



    }


    //数据定义类
    /// <summary>
    /// 项目路径包含 Index-W0 或者Index-R0-C0-W0
    /// </summary>
    [DebuggerDisplay("ItemKey={ItemKey},PageID={PageID}")]
    public class ContentItemKey
    {
        /// <summary>
        /// Keys look like "Index-W0" or "Index-R0-C0-W0" and are split on '-' into FieldsList.
        /// </summary>
        public string ItemKey;
        public int PageID;
        public string[] FieldsList;

        public ContentItemKey(string key)
        {
            this.ItemKey = key;
            this.FieldsList = key.Split(new char[] { '-' });
            // PageID is parsed from the first field without its first character; a first field of
            // "P12" gives "12". A field one character long or shorter leaves PageID at 0.
            string sSection = this.FieldsList[0];
            if (sSection.Length > 1)
            {
                this.PageID = Utils.GetObjectIntegerValue(sSection.Substring(1));
            }
        }
    }

	/// <summary>
	/// Request 的摘要说明。
	/// </summary>
	public class ServiceRequest:IProcesseRequest<ServiceRequest>
	{
		/// <summary>
		/// Both constructors stamp CreateTime with the local clock at construction.
		/// </summary>
		public DateTime CreateTime{get;set;} //建立请求时间 
		/// <summary>
		/// Filled in only through SetProcessCompleted.
		/// </summary>
		public int ProcessTime{get;set;}	//处理时间

		public string ServiceName{get;set;}
		public string Category{get;set;}
		public int TimeSpan{get;set;}
		public int GroupID{get;set;}//与访问分组
		public string DebugInfo{get;set;}

		public ServiceRequest()
		{
			this.CreateTime=System.DateTime.Now ;
		}

		public ServiceRequest(string servicename, string category, int timespan, int groupid, string debuginfo)
		{
			this.CreateTime=System.DateTime.Now ;
			this.ServiceName=servicename;
			this.Category=category;
			this.TimeSpan=timespan;
			this.GroupID=groupid;
			this.DebugInfo =debuginfo;
		}
		
		public void SetProcessCompleted(int processtime)
		{
			ProcessTime=processtime;
		}

		public void SetRequestCompleted()
		{

		}
        //完成一个Request请求
        public void  ProcessRequest(WorkThreadInfo objThread)
        {
        }
    }
	public class PerformanceInfo
	{
		/// <summary>
		/// Every statistic exposed by this class is read from this object; Reset swaps it for a
		/// fresh one.
		/// </summary>
		private WorkThreadPerformance Performance; //线程的负载能力监控单位
		public string Category;
		/// <summary>
		/// Kept so Reset can rebuild the monitor with the same array size.
		/// </summary>
		private int MeasureArraySize;
		public int CurrentPeriodTotalRequest
		{
			get
			{
				return Performance.CurrentPeriodTotalRequest;
			}
		}
		public int TotalRequest
		{
			get
			{
				return Performance.TotalProcessCount;
			}
		}
	    public int MaxTimeSpan
		{
			get
			{
				return Performance.MaxTimeSpan;
			}
		}


		public PerformanceInfo(string t,int measurearraysize)
		{
			MeasureArraySize=measurearraysize;
			Performance = new WorkThreadPerformance(MeasureArraySize);
            Category = t;
		}

		public void Reset()
		{
			// A new instance restarts all counts and timings; values read before Reset are not
			// carried over.
			Performance=new WorkThreadPerformance(MeasureArraySize);
		}

		public void AddRequest(int TimeSpan)
		{
			// Each call records one request duration with the monitor; the averages and busy score
			// below are derived from these values.
			Performance.AddMeasureVolume(TimeSpan);
		}

		public double CurrentPeriodAverageTimeSpan
		{
			get
			{
				return Performance.CurrentPeriodAverageTimeSpan;
			}
		}
		public double AverageTimeSpan
		{
			get
			{
				return Performance.AverageTimeSpan;
			}
		}
		public double CurrentPeriodBusyScore
		{
			get
			{
				return Performance.CurrentPeriodBusyScore;
			}
		}
		public DateTime LastAccess
		{
			get
			{
				return Performance.LastAccess ;
			}
		}
		public DateTime PeriodStart
		{
			get
			{
				return Performance.PeriodStart;
			}
		}

		public string PerformanceDetail
		{
			get
			{
				return Performance.PerformanceDetail;
			}
		}

		public void UpdateMeasureArray()
		{
			// Forwards to the monitor.
			Performance.UpdateMeasureArray();
		}

	}
}
