/*
 * Models discussion messages and keeps a per-topic reply tree in memory. DiscussingThread
 * instances live in the static ActiveTopicsMessageCache keyed by TopicID. GetDiscussingThread
 * obtains one, and BuildMessageCache loads the topic's TopicsMessage rows in RecordID order,
 * attaching each under its parent node. SaveNewMessage inserts a row, adds its node to the live
 * tree and records it in NewNodeList, and GetUpdateNodes returns the recorded nodes created since
 * a given time. ResetMessageCache removes a topic's entry from the static cache.
 */
namespace MelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// 讨论的json对象
    /// </summary>
    [Serializable]
    [DebuggerDisplay("RecordID={RecordID},TopicsID={TopicsID}")]
    public class TopicsMessage
    {
        /// <summary>
        /// Id
        /// </summary>
        public int RecordID { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 讨论ID
        /// </summary>
        public int TopicsID { get; set; }

        /// <summary>
        /// 栏目
        /// </summary>
        public int LibraryID { get; set; }

        /// <summary>
        /// 作者
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// 消息Id
        /// </summary>
        public int MsgID { get; set; }

        /// <summary>
        /// 浏览次数
        /// </summary>
        public int ViewCount { get; set; }

        /// <summary>
        /// 点赞次数
        /// </summary>
        public int likesCount { get; set; }

        /// <summary>
        /// 显示对象
        /// </summary>
        public int Target { get; set; }

        /// <summary>
        /// 显示的序列号
        /// </summary>
        public int SerialNo { get; set; }

        /// <summary>
        /// 主题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Read from the row when loaded. For a new post, SaveNewMessage sets it to the local
        /// current time, and GetUpdateNodes compares against that value.
        /// </summary>
        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// 用户消息Cache
    /// 讨论过程
    /// </summary>
    [DebuggerDisplay("DocumentID={DocumentID.DocumentID},Title={Title}")]
    public class DiscussingThread: CacheObjectTree<TopicsMessage>
    {
        /// <summary>
        /// 消息列表
        /// </summary>
        public static ExpirableCommonCacheContainer<int, DiscussingThread> ActiveTopicsMessageCache = new ExpirableCommonCacheContainer<int, DiscussingThread>("DiscussingThread");

        /// <summary>
        /// 主题ID
        /// </summary>
        public PageAttribute ThreadID { get; set; }

        /// <summary>
        /// 文章Id
        /// </summary>
        public DocumentsObject DocumentContent { get; set; }

        /// <summary>
        /// 最后消息
        /// </summary>
        public DateTime LastUpdated { get; set; }


        /// <summary>
        /// 新增对象列表
        /// </summary>
        public List<CacheTreeNode<TopicsMessage>> NewNodeList { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get
            {
                if (DocumentContent == null)
                {
                    return "";
                }
                return DocumentContent.Title;
            }
        }

        public DiscussingThread()
        {
            // The cache type is fixed to DOCTYPE.健康咨询, and its enum value is reused as OrdinalID.
            CacheType = DOCTYPE.健康咨询;
            OrdinalID = (uint)CacheType;
            NewNodeList = new List<CacheTreeNode<TopicsMessage>>();
        }

        /// <summary>
        /// 重置缓存
        /// </summary>
        /// <param name="DocCacheID"></param>
        public static void ResetMessageCache(PageAttribute DocCacheID)
        {
            // GetDiscussingThread never caches a non-positive topic id, so there is nothing to
            // remove.
            if (DocCacheID.TopicID <= 0)
            {
                return;
            }

            if (DiscussingThread.ActiveTopicsMessageCache == null)
            {
                return;
            }

            DiscussingThread.ActiveTopicsMessageCache.RemoveCache(DocCacheID.TopicID);
        }

        /// <param name="DocCacheID"></param>
        /// <returns></returns>
        public static DiscussingThread GetDiscussingThread(PageAttribute DocCacheID)
        {
            if (DocCacheID.TopicID <= 0)
            {
                return null;
            }
            // The callback sets ThreadID before BuildMessageCache runs, because BuildMessageCache
            // reads TopicID and TopicsType from it.
            return DiscussingThread.ActiveTopicsMessageCache.GetCacheObject(DocCacheID.TopicID, true, (objCache) =>
            {
                objCache.ThreadID = DocCacheID;
                objCache.BuildMessageCache();
                return true;
            });
        }

        /// <summary>
        /// 更改缓存
        /// </summary>
        public void BuildMessageCache()
        {
            // Starts from a new root keyed by the topic id and an empty CacheList, so a rebuild
            // replaces the tree rather than merging into it.
            Root = new CacheTreeNode<TopicsMessage>(null, ThreadID.TopicID, "");
            CacheList.Clear();
            try
            {
                using (BzObject objSQL = new BzObject())
                {
                    // A reply attaches only if its parent is already in CacheList. Reading in
                    // RecordID order puts a parent inserted earlier ahead of its replies.
                    objSQL.OpenQueryFormat("select * From TopicsMessage WITH(NOLOCK) WHERE TopicsID={0} AND TopicsType={1} ORDER BY RecordID", ThreadID.TopicID, (int)ThreadID.TopicsType);
                    while (!objSQL.EOF)
                    {
                        BuildTreeNode(objSQL);
                        objSQL.MoveNext();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 查询创建单元
        /// </summary>
        /// <param name="sqlreader"></param>
        public CacheTreeNode<TopicsMessage> BuildTreeNode(BzObject sqlreader)
        {
            TopicsMessage objMessage = new TopicsMessage();
            objMessage.RecordID = sqlreader.RecordID;
            objMessage.LibraryID = sqlreader.ValueInt("LibraryID");
            objMessage.UserId = sqlreader.ValueInt("UserId");
            objMessage.SerialNo = sqlreader.ValueInt("SerialNo");
            objMessage.MsgID = sqlreader.ValueInt("MsgID");
            objMessage.ViewCount = sqlreader.ValueInt("ViewCount");
            objMessage.likesCount = sqlreader.ValueInt("likesCount");
            objMessage.Status = sqlreader.ValueInt("Status");
            objMessage.Title = sqlreader.ValueString("Title");
            objMessage.Message = sqlreader.ValueString("Message");
            objMessage.CreateTime = sqlreader.ValueDateTime("CreateTime"); 
            // Messages with Status -1 are left out of the tree.
            if (objMessage.Status == -1)
            {
                return null;
            }
            // A MsgID of 0 marks a top-level post under Root. Otherwise MsgID is looked up in
            // CacheList as the parent. SerialNo is passed to Add as text.
            if (objMessage.MsgID == 0)
            {
                return Add(Root, objMessage.RecordID, objMessage.SerialNo.ToString(), objMessage);
            }
            CacheTreeNode<TopicsMessage> objParentNode;
            if (CacheList.TryGetValue(objMessage.MsgID, out objParentNode))
            {
                return Add(objParentNode, objMessage.RecordID, objMessage.SerialNo.ToString(), objMessage);
            }
            // When the parent is not in CacheList, the message is left out and null is returned.
            return null;
        }

        /// <summary>
        /// 取指定时间以后的讨论
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public List<CacheTreeNode<TopicsMessage>> GetUpdateNodes(DateTime dt)
        {
            List<CacheTreeNode<TopicsMessage>> UpdateNodes = new List<CacheTreeNode<TopicsMessage>>();
            // Holds only posts added through SaveNewMessage since this instance was created, not
            // rows loaded from the database. The list is locked because posts can be added while
            // it is read.
            lock (NewNodeList)
            {
                foreach (CacheTreeNode<TopicsMessage> objNode in NewNodeList)
                {
                    // The comparison is inclusive, so a post created exactly at dt is returned.
                    if (objNode.Data.CreateTime >= dt)
                    {
                        UpdateNodes.Add(objNode);
                    }
                }
            }
            return UpdateNodes;
        }

        /// <summary>
        /// 更改消息
        /// </summary>
        /// <param name="pageId"></param>
        public void UpdateMessage(PageAttribute pageId, string Message, int Status)
        {
            // Single quotes are doubled for the quoted SQL literal, while the cached node keeps
            // the original text.
            string SafeMessage = Message == null ? null : Message.Replace("'", "''");
            BzObject.SQLExecute("UPDATE TopicsMessage set Message='{0}', Status={1} WHERE RecordID={2}", SafeMessage, Status, pageId.MessageID);
            CacheTreeNode<TopicsMessage> objNode;
            // The cached node is changed only when the message is in this tree. MessageID is
            // looked up as the node key.
            if (CacheList.TryGetValue(pageId.MessageID, out objNode))
            {
                objNode.Data.Message = Message;
                objNode.Data.Status = Status;
            }
        }

        /// <summary>
        /// 保存讨论
        /// </summary>
        /// <param name="pageId"></param>
        public int SaveNewMessage(PageAttribute pageId, int msgID, int ReplyID, string Message, int Status)
        {
            using (BzObject objSQL = new BzObject())
            {
                // SerialNo is set only for non-empty messages, as one more than the current
                // maximum for the same topic, topic type and library. Example: a maximum of 7
                // gives 8.
                if (!string.IsNullOrEmpty(Message))
                {
                    string strCriteria = string.Format("TopicsID={0} AND TopicsType={1} AND LibraryID={2}", pageId.TopicID, (int)pageId.TopicsType, pageId.LibraryID);
                    var SerialNo = BzObject.SQLGetMaxColumnData("TopicsMessage", "SerialNo", strCriteria) + 1;
                    objSQL.AddItem("SerialNo", SerialNo);
                }
                objSQL.AddItem("UserID", pageId.UserID);
                objSQL.AddItem("Status", Status);
                objSQL.AddItem("LibraryID", pageId.LibraryID);
                objSQL.AddItem("TopicsID", pageId.TopicID);
                objSQL.AddItem("TopicsType", (int)pageId.TopicsType);
                objSQL.AddItem("DocPageID", pageId.PageGUID);
                objSQL.AddItem("Title", "");
                objSQL.AddItem("Message", Message);
                objSQL.AddItem("msgID", msgID);
                objSQL.AddItem("ReplyID", ReplyID);
                // Insert returns the new row id. It is stored in pageId for the caller and copied
                // to objSQL.RecordID, because BuildTreeNode reads sqlreader.RecordID.
                pageId.MessageID = objSQL.Insert("TopicsMessage");
                objSQL.RecordID = pageId.MessageID;
                // objSQL, with the values just added, is passed as the row source. A null result
                // (Status -1 or the parent not in the tree) means nothing is recorded in
                // NewNodeList.
                CacheTreeNode<TopicsMessage> objNode = BuildTreeNode(objSQL);
                if (objNode != null)
                {
                    // CreateTime was not among the added items, so it is set here to the current
                    // time that GetUpdateNodes filters on.
                    objNode.Data.CreateTime = DateTime.Now;
                    LastUpdated = DateTime.Now;
                    lock (NewNodeList)
                    {
                        NewNodeList.Add(objNode);
                    }
                }
                return pageId.MessageID;
            }
        }
    }
}
