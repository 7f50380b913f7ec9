/*
 * Holds the in-memory document set of one library group (m_GroupID) and answers listing and search
 * queries from it. BuildDocumentObjecrCache loads every Documents row of the group into
 * _Container, which is searched with DirectSearch by RecordID. It puts the same objects into
 * _SortContainer, sorted by PostDate. Most query methods walk _SortContainer newest first through
 * NavigatorSortObjects. That method first calls m_PageContentsList.CheckCache, and that container
 * was built with BuildDocumentObjecrCache as its callback. Adds and removes lock _Container and
 * update both lists together. A static RecordCacheContainer shared by every instance serves
 * documents looked up by id.
 */
namespace MelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// 动态数据排序容器
    /// </summary>
    [DebuggerDisplay("GroupID={m_GroupID}, Documents={Count}, PageContents={m_PageContentsList.Count}, TableOfContents={m_DocTypeTableOfContents.Count}")]
    public class SearchableContent
    {
        /// <summary>
        /// 共享栏目
        /// </summary>
        public List<DocumentsObject> _共享栏目;

        /// <summary>
        /// 文章目录
        /// </summary>
        public DocumentsObjectList m_TableOfContents;

        /// <summary>
        /// 页面
        /// </summary>
        public CommonCacheContainer<string, DocumentsObject> m_PageContentsList;

        /// <summary>
        /// 缓存结构定义
        /// </summary>
        private FormDataDefine DataDefine;

        /// <summary>
        /// Documents对象容器
        /// </summary>
        private SerialObjectList<DocumentsObject> _Container;

        /// <summary>
        /// 动态列表容器
        /// </summary>
        private List<DocumentsObject> _SortContainer;

        /// <summary>
        /// 数据集缓存
        /// </summary>
        private CacheSynchronize<DocumentsObject> DocumentsObjectSynchronize;

        /// <summary>
        /// Sorts ascending by PostDate, so after SortByePostDate the newest document is last.
        /// NavigatorSortObjects walks from the end to get newest-first order.
        /// </summary>
        public class PostDateCompare : IComparer<DocumentsObject>
        {
            /// <summary>
            /// 比较大小
            /// </summary>
            /// <param name="objA"></param>
            /// <param name="objB"></param>
            /// <returns></returns>
            public int Compare(DocumentsObject objA, DocumentsObject objB)
            {
                return objA.PostDate.CompareTo(objB.PostDate);
            }
        }

        /// <summary>
        /// 记录标识比较
        /// </summary>
        public class RecordIDCompare : IComparer<DocumentsObject>
        {
            /// <summary>
            /// 比较大小
            /// </summary>
            /// <param name="objA"></param>
            /// <param name="objB"></param>
            /// <returns></returns>
            public int Compare(DocumentsObject objA, DocumentsObject objB)
            {
                // TryGetValue and RemoveDocumentsObject pass this comparer to DirectSearch
                // together with a probe object built from just the key.
                return objA.RecordID.CompareTo(objB.RecordID);
            }
        }

        /// <summary>
        /// 全局唯一ID
        /// </summary>
        public int m_GroupID { get; set; }

        /// <summary>
        /// 记录数量
        /// </summary>
        public int Count
        {
            get
            {
                // Reads _Container directly without calling CheckCache, so the count reflects only
                // what has been loaded so far.
                return _Container.Count;
            }
        }

        public static RecordCacheContainer<DocumentsObject> CacheList
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Shared by every SearchableContent. BuildDocumentObjecrCache adds each loaded document to
        /// it, and GlobalDocumentsObject asks it for documents by id.
        /// </summary>
        private static readonly RecordCacheContainer<DocumentsObject> _instance = new RecordCacheContainer<DocumentsObject>();

        /// <summary>
        /// 返回索引
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public DocumentsObject this[int idx]
        {
            get
            {
                // The index is a position in _Container, not in the PostDate-sorted
                // _SortContainer.
                return _Container[idx];
            }
        }

        /// <summary>
        /// 数据集缓存
        /// </summary>
        /// <param name="groupid"></param>
        /// <param name="builder"></param>
        public SearchableContent(int groupid, CacheSynchronize<DocumentsObject> builder)
        {
            DocumentsObjectSynchronize = builder;
            m_GroupID = groupid;
            _Container = new SerialObjectList<DocumentsObject>();
            _SortContainer = new List<DocumentsObject>();
            m_TableOfContents = new DocumentsObjectList();
            // The page cache's build callback ignores both of its arguments and reloads the whole
            // document set.
            m_PageContentsList = new CommonCacheContainer<string, DocumentsObject>((cache, rebuild) => BuildDocumentObjecrCache());
        }

        /// <summary>
        /// 可控的扩展缓存
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public int NavigatorSortObjects(Predicate<DocumentsObject> callback)
        {
            // A start of 0 and a total of 0 walk the whole sorted list.
            return NavigatorSortObjects(0, 0, callback);
        }

        /// <summary>
        /// 必须分段执行，否则可能产生锁，反应堵塞
        /// 也就是不能调用到锁定对象的函数
        /// </summary>
        public int NavigatorSortObjects(int start, int total, Predicate<DocumentsObject> callback)
        {
            // Gives the page cache the chance to run its build callback before _SortContainer is
            // read.
            m_PageContentsList.CheckCache();
            int objcount = 0;
            // A total of 0 means no limit, so endpos is 0. Otherwise the window is counted back
            // from the end. Example: with 10 items, start 2 and total 3, endpos is 10 - 2 - 3 = 5
            // and i runs 7, 6, 5, which are the third to fifth newest.
            int endpos = total == 0 ? 0 : (_SortContainer.Count - start - total);
            try
            {
                // Clamps windows that reach past the beginning. Example: 10 items, start 8 and
                // total 5 give endpos -3, which becomes 0.
                if (endpos < 0)
                {
                    endpos = 0;
                }
                for (int i = _SortContainer.Count - 1 - start; i >= endpos; i--)
                {
                    // objcount counts every visited slot. That includes null entries, items whose
                    // callback threw, and the item on which the callback returned false.
                    objcount++;
                    // An exception from the callback is swallowed and the walk moves on. The
                    // try/catch blocks in the calling methods therefore see only errors raised
                    // outside this per-item loop.
                    try
                    {
                        DocumentsObject objDoc = _SortContainer[i];
                        if (objDoc == null)
                        {
                            continue;
                        }
                        // Returning false stops the walk early. Every caller in this class returns
                        // true, so each one visits all items.
                        if (!callback(objDoc))
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return objcount;
        }

        /// <summary>
        /// 扫描遍历
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public int NavigatorObjects(int start, int total, Predicate<DocumentsObject> callback)
        {
            // Walks _SortContainer forward, oldest PostDate first, without calling CheckCache and
            // without skipping nulls. Example: 10 items, start 8 and total 5 give endpos 13, which
            // is clamped to 10, so items 8 and 9 are visited.
            int objcount = 0;
            int endpos = start + total;
            if (total == 0 || endpos > _SortContainer.Count)
            {
                endpos = _SortContainer.Count;
            }
            for (int i = start; i < endpos; i++)
            {
                objcount++;
                try
                {
                    if (!callback(_SortContainer[i]))
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
            return objcount;
        }

        /// <summary>
        /// 过滤
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public DocumentsObject FindFirstObjects(Predicate<DocumentsObject> callback)
        {
            // Scans _Container in stored order without calling CheckCache. Any exception,
            // including one from the predicate, ends the scan and gives null.
            try
            {
                foreach (DocumentsObject objdoc in _Container)
                {
                    if (objdoc == null)
                    {
                        continue;
                    }
                    if (callback(objdoc))
                    {
                        return objdoc;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// 获取DOC扩展
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public DocumentsObject GetDocumentsObject(int key)
        {
            DocumentsObject value;
            if (!TryGetValue(key, out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// 全服搜索
        /// </summary>
        /// <param name="SourceID"></param>
        /// <returns></returns>
        public DocumentsObject GetDocumentsObjectBySourceID(int SourceID)
        {
            // A linear scan matching SourceID rather than RecordID. It returns the first hit in
            // _Container order.
            foreach (DocumentsObject objDoc in _Container)
            {
                if (objDoc == null)
                {
                    continue;
                }
                if (objDoc.SourceID == SourceID)
                {
                    return objDoc;
                }
            }
            return null;
        }
        /// <summary>
        /// 查询扩展ID
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(int key, out DocumentsObject value)
        {
            // The probe object carries only the key for the RecordID comparison. A negative index
            // means not found.
            DocumentsObject RecordKey = new DocumentsObject(key);
            int idx = _Container.DirectSearch(RecordKey, new RecordIDCompare());
            if (idx >= 0)
            {
                value = _Container[idx];
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// 移除文档
        /// </summary>
        /// <param name="key"></param>
        public void RemoveDocumentsObject(int key)
        {
            DocumentsObject RecordKey = new DocumentsObject(key);
            lock (_Container)
            {
                // Both lists are changed under the _Container lock so they stay in step. An
                // unknown key does nothing.
                int idx = _Container.DirectSearch(RecordKey, new RecordIDCompare());
                if (idx >= 0)
                {
                    // _SortContainer is a separate list, so the same object is removed there by
                    // reference equality or Equals before it leaves _Container.
                    _SortContainer.Remove(_Container[idx]);
                    _Container.RemoveAt(idx);
                }
            }
        }

        /// <summary>
        /// 构建DocumentsObject
        /// </summary>
        /// <param name="doctype"></param>
        /// <param name="bzobject"></param>
        /// <returns></returns>
        public DocumentsObject BuildDocumentsObject(DOCTYPE doctype, FormDataRow bzobject)
        {
            DocumentsObject objResult = null;
            lock (_Container)
            {
                // A positive DocId reuses the document with that id or creates an empty
                // DocumentsObject locally, without consulting the shared cache. A DocId of 0 or
                // less uses the row's RecordID and fetches a missing document through
                // GlobalDocumentsObject.
                int docid = bzobject.ValueInt("DocId");
                if (docid > 0)
                {
                    if (TryGetValue(docid, out objResult))
                    {
                    }
                    else
                    {
                        objResult = new DocumentsObject(docid);
                        _Container.AddByOrder(objResult);
                        _SortContainer.Add(objResult);
                    }
                }
                else if (!TryGetValue(bzobject.RecordID, out objResult))
                {
                    objResult = SearchableContent.GlobalDocumentsObject(bzobject.RecordID);
                    if (objResult == null)
                    {
                        // When the shared cache cannot produce the document, nothing is added and
                        // null is returned.
                        return null;
                    }
                    _Container.AddByOrder(objResult);
                    _SortContainer.Add(objResult);
                }
            }
            // SetCacheData runs after the lock is released. It copies the row into the document
            // whether the document was found or just added.
            objResult.SetCacheData(bzobject);
            return objResult;
        }

        /// <summary>
        /// 增加新的缓存
        /// </summary>
        /// <param name="theDocCache"></param>
        public void AddNewCache(DocumentsObject theDocCache)
        {
            if (theDocCache == null)
            {
                // A null document is reported through PrintError and not added.
                DataProcessorsBase.PrintError("AddNewCache");
                return;
            }
            lock (_Container)
            {
                _Container.AddByOrder(theDocCache);
                _SortContainer.Add(theDocCache);
            }
        }
        /// <summary>
        /// 构建DocumentsObject
        /// </summary>
        /// <param name="bzobject"></param>
        /// <returns></returns>
        public DocumentsObject BuildDocumentsObject(FormDataRow bzobject)
        {
            DocumentsObject objResult;
            lock (_Container)
            {
                // Same as the RecordID branch of the other overload. When the shared cache has
                // nothing, the id is printed and null is returned.
                if (!TryGetValue(bzobject.RecordID, out objResult))
                {
                    objResult = SearchableContent.GlobalDocumentsObject(bzobject.RecordID);
                    if (objResult == null)
                    {
                        DataProcessorsBase.PrintError("BuildDocumentsObject {0}", bzobject.RecordID);
                        return objResult;
                    }
                    _Container.AddByOrder(objResult);
                    _SortContainer.Add(objResult);
                }
            }
            objResult.SetCacheData(bzobject);
            return objResult;
        }

        /// <summary>
        /// 查询结果
        /// </summary>
        /// <param name="Query"></param>
        /// <returns></returns>
        public DocumentsObjectList SearchContent(string Query)
        {
            DocumentsObjectList objResults = new DocumentsObjectList();
            try
            {
                // Reads _Container.ObjList directly, without calling CheckCache. Documents with a
                // negative Status are skipped. A document is added once, on the first match found
                // in Title, then Keywords, then SearchText.
                foreach (DocumentsObject objDoc in _Container.ObjList)
                {
                    if (objDoc == null || objDoc.Status < 0)
                    {
                        continue;
                    }
                    // String.Contains is ordinal and case-sensitive. A null field or a null Query
                    // throws, which ends the whole search in the catch and returns the matches
                    // found so far.
                    if (objDoc.Title.Contains(Query))
                    {
                        objResults.Add(objDoc);
                        continue;
                    }
                    if (objDoc.Keywords.Contains(Query))
                    {
                        objResults.Add(objDoc);
                        continue;
                    }
                    if (objDoc.SearchText.Contains(Query))
                    {
                        objResults.Add(objDoc);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return objResults;
        }

        /// <summary>
        /// 构建文档缓存
        /// </summary>
        public void BuildDocumentObjecrCache()
        {
            // The _Container lock is held for the whole reload, so adds and removes wait for it to
            // finish.
            lock (_Container)
            {
                _Container.Clear();
                SerialObjectList<DocumentsObject> tempList = new SerialObjectList<DocumentsObject>();
                // Every row gets a DocId of 0 from the query and rows are read in RecordID order.
                FormDataSets tempds = BzObject.GetQueryFormDataSets("SELECT *, 0 as DocId from Documents with(nolock) WHERE LibraryID={0} order by RecordID", m_GroupID);
                // DataDefine is kept so later FormDataSets built from objDateCache rows get the
                // same structure.
                DataDefine = tempds.DataDefine;
                tempds.NavigatorObjects((objRow) =>
                {
                    try
                    {
                        // A row that throws is logged and skipped, and returning true keeps the
                        // row walk going.
                        DocumentsObject objDoc = new DocumentsObject();
                        objDoc.RecordID = objRow.RecordID;
                        objDoc.SetCacheData(objRow);
                        tempList.AddByOrder(objDoc);
                    }
                    catch (Exception ex)
                    {
                        DataProcessorsBase.DumpError(ex);
                    }
                    return true;
                });
                _Container = tempList;
                _SortContainer.Clear();
                // _SortContainer receives the same objects as the new _Container and is then
                // sorted by PostDate.
                _SortContainer.AddRange(_Container.ObjList);
                this.SortByePostDate();
                // Queued asynchronously, so this method does not wait for it. The task walks
                // newest first, adds each document to _instance, and adds it to m_PageContentsList
                // under 文章: plus its title unless that key already exists. With two documents of
                // the same title, only the newer one is listed.
                AsyncThreadQueue.StartAsynchronousMethod(() =>
                {
                    NavigatorSortObjects((objDoc) =>
                    {
                        SearchableContent._instance.Add(objDoc); // 刷新全局缓存
                        string Name = "文章:" + objDoc.Title;
                        if (!this.m_PageContentsList.CacheExists(Name))
                        {
                            this.m_PageContentsList.Add(Name, objDoc);
                        }
                        return true;
                    });
                });
            }
        }

        /// <summary>
        /// 排序
        /// </summary>
        public void SortByePostDate()
        {
            // List.Sort is not stable, so documents with equal PostDate may end up in any relative
            // order.
            _SortContainer.Sort(new PostDateCompare());
        }

        /// <summary>
        /// 共享栏目
        /// </summary>
        public List<DocumentsObject> 共享栏目
        {
            get
            {
                // Built once from m_TableOfContents (entries with Shareable equal to 1) and then
                // kept, so it reflects the table at the moment of first access.
                if (_共享栏目 == null)
                {
                    _共享栏目 = (from ls in m_TableOfContents where ls.Shareable == 1 select ls).ToList();
                }
                return _共享栏目;
            }
        }

        /// <summary>
        /// 获取栏目对象
        /// </summary>
        /// <param name="Topicid"></param>
        /// <returns></returns>
        public FormDataSets GetTopicFormDataSets(int Topicid)
        {
            FormDataSets Cache = new FormDataSets();
            Cache.DataDefine = DataDefine;
            try
            {
                // Collects objDateCache rows, newest first, for root documents whose TopicsID
                // matches or whose SharedDefine holds an entry with that RecordID.
                NavigatorSortObjects((objDoc) =>
                {
                    // A document counts as a root when its DocRootID equals its RecordID. Non-root
                    // documents are left out here and in the other topic and type listings.
                    if (objDoc.DocRootID != objDoc.RecordID)
                    {
                        return true;
                    }
                    if (objDoc.TopicsID == Topicid)
                    {
                        Cache.Container.Add(objDoc.objDateCache);
                        return true;
                    }
                    if (objDoc.SharedDefine != null && objDoc.SharedDefine.Exists((x) => { return x.RecordID == Topicid; }))
                    {
                        Cache.Container.Add(objDoc.objDateCache);
                        return true;
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return Cache;
        }

        /// <summary>
        /// 获取所有传阅文档对象
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public DocumentsObjectList Get文件传阅List(int UserID)
        {
            DocumentsObjectList objResult = new DocumentsObjectList();
            try
            {
                NavigatorSortObjects((objDoc) =>
                {
                    // Keeps documents whose method list contains DOCTYPE.功能传阅. Non-root documents
                    // are not filtered out here.
                    var methodlist = objDoc.GetMethodList();
                    if (methodlist.Count == 0)
                    {
                        return true;
                    }
                    if (!methodlist.Contains(DOCTYPE.功能传阅))
                    {
                        return true;
                    }
                    //本文章没有要传阅的人
                    if (UserID > 0)
                    {
                        var objPolicys = objDoc.GetJoinUserIDList();
                        if (objPolicys.Count == 0)
                        {
                            return true;
                        }
                        if (!objPolicys.Exists((x) => { return x.UserID == UserID; }))
                        {
                            return true;
                        }
                    }
                    objResult.Add(objDoc);
                    return true;
                });
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return objResult;
        }

        /// <summary>
        /// 获取对象
        /// </summary>
        /// <param name="Topicid"></param>
        /// <returns></returns>
        public DocumentsObjectList GetTopicDocumentsObjectList(int Topicid, int UserID)
        {
            DocumentsObjectList objDocList = new DocumentsObjectList();
            // A Topicid of 0 returns an empty list without walking the documents.
            if (Topicid == 0)
            {
                return objDocList;
            }
            try
            {
                NavigatorSortObjects((objDoc) =>
                {
                    if (objDoc.DocRootID != objDoc.RecordID)
                    {
                        return true;
                    }
                    // A positive UserID restricts the result to documents by that author. A value
                    // of 0 or less allows any author.
                    if (UserID > 0 && objDoc.UserID != UserID)
                    {
                        return true;
                    }
                    if (objDoc.TopicsID == Topicid)
                    {
                        objDocList.Add(objDoc);
                        return true;
                    }
                    if (objDoc.SharedDefine != null && objDoc.SharedDefine.Exists((x) => { return x.RecordID == Topicid; }))
                    {
                        objDocList.Add(objDoc);
                        return true;
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return objDocList;
        }

        /// <summary>
        /// 构造列表
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public List<DocumentsObject> BuildTitleList(int parent)
        {
            List<DocumentsObject> objDocList = new List<DocumentsObject>();
            try
            {
                NavigatorSortObjects((objDoc) =>
                {
                    if (objDoc.DocRootID != objDoc.RecordID)
                    {
                        return true;
                    }
                    // Root documents whose ParentID equals parent, newest first.
                    if (objDoc.ParentID == parent)
                    {
                        objDocList.Add(objDoc);
                        return true;
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return objDocList;
        }
        /// <summary>
        /// 用于载入栏目模板列表使用
        /// </summary>
        /// <param name="doctype"></param>
        /// <returns></returns>
        public DocumentsObjectList GetDocumentsObjectList(DOCTYPE doctype, int UserID)
        {
            DocumentsObjectList objDocList = new DocumentsObjectList();
            try
            {
                NavigatorSortObjects((objDoc) =>
                {
                    if (objDoc.DocRootID != objDoc.RecordID)
                    {
                        return true;
                    }
                    if (UserID > 0 && objDoc.UserID != UserID)
                    {
                        return true;
                    }
                    // Same filter as the topic listing, but matched on DocType directly or through
                    // SharedDefine.
                    if (objDoc.DocType == doctype)
                    {
                        objDocList.Add(objDoc);
                        return true;
                    }
                    if (objDoc.SharedDefine != null && objDoc.SharedDefine.Exists((x) => { return x.DocType == doctype; }))
                    {
                        objDocList.Add(objDoc);
                        return true;
                    }
                    return true;
                });
                // Only DOCTYPE.新生报名 lists are re-sorted by sequence. Other lists keep
                // newest-PostDate-first order.
                if (doctype == DOCTYPE.新生报名)
                {
                    objDocList.SortbySequence();
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return objDocList;
        }

        /// <param name="Cache"></param>
        /// <param name="DataType"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool BuildFormDataSets(FormDataSets Cache, DOCTYPE DataType, Predicate<DocumentsObject> callback)
        {
            // Replaces Cache.Container with a new list, so any earlier rows in the passed
            // FormDataSets are dropped.
            Cache.DataDefine = DataDefine;
            Cache.Container = new List<FormDataRow>();
            NavigatorSortObjects((objDoc) =>
            {
                if (objDoc.DocRootID != objDoc.RecordID)
                {
                    return true;
                }
                if (objDoc.DocType == DataType)
                {
                    // The callback is asked only about root documents of the requested type. A
                    // true result from the method means at least one row was added.
                    if (callback(objDoc))
                    {
                        Cache.Container.Add(objDoc.objDateCache);
                    }
                    return true;
                }
                if (objDoc.SharedDefine != null && objDoc.SharedDefine.Exists((x) => { return x.DocType == DataType; }))
                {
                    if (callback(objDoc))
                    {
                        Cache.Container.Add(objDoc.objDateCache);
                    }
                    return true;
                }
                return true;
            });
            return Cache.Container.Count > 0;
        }

        /// <param name="callback"></param>
        /// <returns></returns>
        public DocumentsObjectList SearchObjectList(Predicate<DocumentsObject> callback)
        {
            return this.FindAll(callback);
        }

        /// <summary>
        /// 查找全部
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public DocumentsObjectList FindAll(Predicate<DocumentsObject> callback)
        {
            DocumentsObjectList found = new DocumentsObjectList();
            try
            {
                // Nulls are skipped by NavigatorSortObjects. A predicate that throws for one
                // document only skips that document.
                NavigatorSortObjects((objDoc) =>
                {
                    if (callback(objDoc))
                    {
                        found.Add(objDoc);
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return found;
        }

        /// <summary>
        /// 构造数据集的过滤器
        /// </summary>
        /// <param name="Cache"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool BuildFormDataSets(FormDataSets Cache, Predicate<DocumentsObject> callback)
        {
            Cache.DataDefine = DataDefine;
            Cache.Container = new List<FormDataRow>();
            // Unlike the DOCTYPE overloads, this hands every non-null document to the callback,
            // roots and non-roots alike.
            this.NavigatorSortObjects((objDoc) =>
            {
                if (callback(objDoc))
                {
                    Cache.Container.Add(objDoc.objDateCache);
                }
                return true;
            });
            return Cache.Container.Count > 0;
        }

        /// <summary>
        /// 构建数据集
        /// </summary>
        /// <param name="Cache"></param>
        /// <param name="DataType"></param>
        /// <returns></returns>
        public bool BuildFormDataSets(FormDataSets Cache, DOCTYPE DataType)
        {
            Cache.DataDefine = DataDefine;
            Cache.Container = new List<FormDataRow>();
            // The same root and type filter as the callback overload, with every match added.
            NavigatorSortObjects((objDoc) =>
            {
                if (objDoc.DocRootID != objDoc.RecordID)
                {
                    return true;
                }
                if (objDoc.DocType == DataType)
                {
                    Cache.Container.Add(objDoc.objDateCache);
                    return true;
                }
                if (objDoc.SharedDefine != null && objDoc.SharedDefine.Exists((x) => { return x.DocType == DataType; }))
                {
                    Cache.Container.Add(objDoc.objDateCache);
                    return true;
                }
                return true;
            });
            return Cache.Container.Count > 0;
        }

        /// <summary>
        /// 创建目录文章的页面标题
        /// </summary>
        /// <param name="objDoc"></param>
        /// <param name="ParentId"></param>
        /// <param name="Title"></param>
        /// <param name="Sequence"></param>
        /// <returns></returns>
        public int CreateDocumentPageCatalog(DocumentsObject objDoc, int ParentId, string Title, int Sequence)
        {
            // Single quotes are doubled because the title goes inside a quoted SQL literal. A null
            // Title stays null.
            string SafeTitle = Title == null ? null : Title.Replace("'", "''");
            // Looks for a page with this title, type and root in the document's group. If one is
            // found, only its Sequence is updated and its id is returned.
            int DocID = BzObject.SQLGetIntValue("select recordid from Documents where LibraryID={0} and Title='{1}' and DocType={2} and DocObjectId={3}", objDoc.GroupID, SafeTitle, (int)objDoc.DocType, objDoc.DocRootID);
            if (DocID > 0)
            {
                BzObject.SQLExecute("UPDATE Documents set Sequence={0} Where recordid={1}", Sequence, DocID);
                return DocID;
            }
            // Otherwise a new row is inserted with status 0 and its id is returned. This method
            // does not add the page to _Container or _SortContainer.
            using (BzObject objUpdate = new BzObject())
            {
                objUpdate.AddItem("DocType", (int)objDoc.DocType);
                objUpdate.AddItem("TopicsID", objDoc.TopicsID);
                objUpdate.AddItem("LibraryID", objDoc.GroupID);
                objUpdate.AddItem("DocObjectId", objDoc.DocRootID);
                objUpdate.AddItem("ParentId", ParentId);
                objUpdate.AddItem("Sequence", Sequence);
                objUpdate.AddItem("status", 0);
                objUpdate.AddItem("Title", Title);
                DocID = objUpdate.Insert("Documents");
                return DocID;
            }
        }

        /// <summary>
        /// 更新文章状态
        /// </summary>
        /// <param name="recordid"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool UpdateCache(int recordid, Predicate<DocumentsObject> callback)
        {
            DocumentsObject objResult;
            // Returns false only when the record is not in _Container. The callback's result is
            // ignored and any exception from it is swallowed, so true means the callback ran.
            if (!TryGetValue(recordid, out objResult))
            {
                return false;
            }
            try
            {
                callback(objResult);
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// 静态缓存
        /// </summary>
        /// <param name="docid"></param>
        /// <returns></returns>
        public static DocumentsObject GlobalDocumentsObject(int docid)
        {
            // Asks the shared cache for docid and passes LoadData as the callback it is given for
            // the entry.
            return _instance.GetCacheObject(docid, (objCache) => { return objCache.LoadData(); });
        }

        /// <summary>
        /// 静态缓存
        /// </summary>
        /// <param name="docid"></param>
        /// <returns></returns>
        public static DocumentsObject GlobalDocumentsObjectFromSourceID(int docid)
        {
            // Same as GlobalDocumentsObject, but passes LoadDataFromSourceID as the callback.
            return _instance.GetCacheObject(docid, (objCache) => { return objCache.LoadDataFromSourceID(); });
        }

        /// <param name="docid"></param>
        /// <returns></returns>
        public static DocumentsObject TryGetCacheObject(int docid)
        {
            return _instance.TryGetCacheObject(docid);
        }

        /// <summary>
        /// 更新缓存
        /// </summary>
        /// <param name="docid"></param>
        public static void ReadLoadData(int docid)
        {
            // Reloads only a document already in the shared cache. An id that is not cached does
            // nothing.
            var objInstance = _instance.TryGetCacheObject(docid);
            if (objInstance != null)
            {
                objInstance.LoadData();
            }
        }

        /// <summary>
        /// 取文档的文本
        /// </summary>
        /// <param name="docid"></param>
        /// <returns></returns>
        public static string GetDocumentText(int docid)
        {
            // May load the document into the shared cache through GlobalDocumentsObject. When no
            // document comes back, the result is an empty string.
            DocumentsObject objInstance = SearchableContent.GlobalDocumentsObject(docid);
            if (objInstance != null)
            {
                return objInstance.Text;
            }
            return "";
        }

        /// <summary>
        /// 构建目录列表
        /// </summary>
        public void BuildTableOfContents()
        {
            try
            {
                // Builds into a new list and assigns m_TableOfContents only after the reader
                // finishes, so an exception leaves the previous table in place.
                DocumentsObjectList objDirs = new DocumentsObjectList();

                //构造目录
                string strQuery = "SELECT * FROM TableOfContents where GroupID=" + m_GroupID.ToString() + " ORDER BY CategoryID, Sequence, RecordID";
                using (BzObject sqlreader = new BzObject())
                {
                    sqlreader.OpenQuery(strQuery);
                    while (!sqlreader.EOF)
                    {
                        int defaultid = sqlreader.ValueInt("CategoryID");
                        // The CategoryID value is passed as the fourth constructor argument. Rows
                        // arrive ordered by category, sequence and id.
                        DocumentsObject categgoryobject = new DocumentsObject(CONTENTFORMAT.HTML, sqlreader.ValueString("Title"), sqlreader.RecordID, defaultid);
                        categgoryobject.DocType = DOCTYPE.文章目录;
                        categgoryobject.Sequence = sqlreader.ValueInt("Sequence");
                        categgoryobject.ParentID = sqlreader.ValueInt("ParentID");
                        categgoryobject.NodeType = sqlreader.ValueInt("NodeType");
                        categgoryobject.URLData = sqlreader.ValueString("URLData");
                        // This replaces the DOCTYPE.文章目录 value set above with the type that
                        // Utils.GetSystemObjectType returns for DataDocType.
                        categgoryobject.DocType = Utils.GetSystemObjectType(sqlreader.ValueString("DataDocType"));
                        categgoryobject.Shareable = sqlreader.ValueInt("Shareable");
                        objDirs.Add(categgoryobject);
                        sqlreader.MoveNext();
                    }
                }
                m_TableOfContents = objDirs;
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }
    }
}
