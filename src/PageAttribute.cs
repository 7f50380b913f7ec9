/*
 * Gives named meaning to the 21 ints of an encoded page identifier. Each property reads or writes
 * a whole slot, a 16-bit half, a byte or a flag bit through the FactorEncoder helpers. Many
 * properties share the same storage, so writing one changes every alias on that slot. Slots 0–11
 * are the base block, slot 12 holds a 16-bit instance number plus flag bits 16–31, and slots 13–20
 * carry more IDs. SetPageID accepts encoded '!' codes and readable forms. The Build helpers copy
 * this instance, change some fields and return the copy or its code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// 页面Attribute是由21个4字节整数表示。
    /// </summary>
    [DebuggerDisplay("ASPID={ASPPageID}, Ajax={AjaxInfo()}, ObjectID={ObjectID}, Document,HoldingID,Capital={_docid}, Type={DocType}, LibraryID={LibraryID}, BibID,TopicID={TopicID}, JobID={JobID}, MessageID={MessageID}")]
    public class PageAttribute : FactorEncoder
    {
        #region Static Field

        /// <summary>
        /// 2000-01-01
        /// </summary>
        public static readonly DateTime DATE2000_01_01 = new DateTime(2000, 1, 1, 0, 0, 0);

        /// <summary>
        /// 1900-01-01 
        /// </summary>
        public static readonly DateTime DATE1900_01_01 = new DateTime(1900, 1, 1, 0, 0, 0);
        #endregion
        /// <summary>
        /// Count of the base slots 0–11, also used as the index of slot 12, which holds InstanceID
        /// and the flag bits.
        /// </summary>
        const int BaseDataSize = 12;

        /// <summary>
        /// The last text handed to SetPageID, cut back to the code itself when a query suffix
        /// follows it.
        /// </summary>
        protected string _args;

        #region Object Attribute
        /// <summary>
        /// The FactorEncoder constructors read this, so every PageAttribute gets 21 slots.
        /// </summary>
        protected override int IDSize{
            get{ return 21;}
        }

        private string _Name;
        /// <summary>
        /// Until a name is set, this falls back to the DocType enum name, or to an empty string
        /// when DocType is 0. SetPageID stores the raw readable text here for non-'!' input.
        /// </summary>
        public string ObjectName
        {
            get
            {
                if (_Name == null)
                {
                    if ((int)DocType == 0) return "";
                    else return DocType.ToString();
                }
                else return _Name;
            }
            set { _Name = value; }
        }

        /// <summary>
        /// Slot 0, which is also the fallback value for DocumentID.
        /// </summary>
        public int ObjectID
        {
            get { return _data[0]; }
            set { _data[0] = value; }
        }

        public int intDocType
        {
            get { return GetInt16(1, 0); }
            set { SetInt16(1, 0, (short)value); }
        }

        /// <summary>
        /// Enum view of the low half of slot 1. A value of 0 is treated as "no type" by ObjectName,
        /// SetPageID and one BuildObjectID overload.
        /// </summary>
        public DOCTYPE DocType
        {
            get { return (DOCTYPE)intDocType; }
            set{intDocType=(int)value;}
        }

        /// <summary>
        /// Low half of slot 2. The int is cut to 16 signed bits, so 40000 reads back as -25536
        /// (40000 − 65536).
        /// </summary>
        public int LibraryID
        {
            get { return GetInt16(2, 0); }
            set { SetInt16(2, 0, (short)value); }
        }

        /// <summary>
        /// High half of slot 2, shared with ReportID.
        /// </summary>
        public int HoldingLib
        {
            get { return GetInt16(2, 1); }
            set { SetInt16(2, 1, (short)value); }
        }

        public short ReportID
        {
            get { return GetInt16(2, 1); }
            set { SetInt16(2, 1, value); }
        }

        /// <summary>
        /// Slot 3, also exposed as CurrentBibID and 商品信息.
        /// </summary>
        private int _docid
        {
            get { return _data[3]; }
            set{_data[3]=value;}
        }
        public int DocumentID
        {
            // Returns ObjectID while slot 3 is 0. Setting this writes slot 3 only, so setting 0
            // brings the fallback back.
            get { if (_docid != 0) return _docid; else return ObjectID; } 
            set { _docid = value; }
        }

        public int CurrentBibID
        {
            get { return _data[3]; }
            set { _data[3] = value; }
        }

        public int 商品信息
        {
            get { return _data[3]; }
            set { _data[3] = value; }
        }

        /// <summary>
        /// UploadId in DataProcess.PageQuery
        /// </summary>
        public int ImageRecordID
        {
            // All of slot 4, shared with UploadId, TransID and TransDate. StartDate and EndDate
            // use its two halves, so these properties cannot hold separate values at the same
            // time.
            get { return _data[4]; }
            set { _data[4] = value; }
        }

        /// <summary>
        /// UploadId in DataProcess.PageQuery
        /// </summary>
        public int UploadId
        {
            get { return _data[4]; }
            set { _data[4] = value; }
        }

        public int TransID
        {
            get { return _data[4]; }
            set { _data[4] = value; }
        }

        public DateTime StartDate
        {
            // Low half of slot 4, converted by SamllDateTime to and from a 16-bit value. EndDate
            // uses the high half. Either one overwrites part of any ID kept in slot 4.
            get { return SamllDateTime.IntToDateTime(GetUshort(4,0)); }   
            set { SetUshort(4,0,SamllDateTime.DateTimeToInt(value)); }
        }

        public DateTime EndDate
        {
            get { return SamllDateTime.IntToDateTime(GetUshort(4,1)); }
            set { SetUshort(4,1,SamllDateTime.DateTimeToInt(value)); }
        }

        public DateTime TransDate
        {
            // Uses the whole of slot 4, converted by Utils' int date helpers.
            get { return Utils.GetIntDateTime(_data[4]); }
            set { _data[4] = Utils.GetDateTimeInt(value); }
        }

        public int ClassID
        {
            // Slot 5, shared by ClassID, DepartmentID and ClientID.
            get { return _data[5]; }
            set { _data[5] = value; }
        }

        public int DepartmentID
        {
            get { return _data[5]; }
            set { _data[5] = value; }
        }

        public int ClientID
        {
            get { return _data[5]; }
            set { _data[5] = value; }
        }

        /// <summary>
        /// Primary Key in PATRON
        /// </summary>
        public int UserID
        {
            // Slot 6, shared with PatronID and 申请人.
            get { return _data[6]; }
            set { _data[6] = value; }
        }

        /// <summary>
        /// UserID (在创建下载记录的时候表示上传记录编号)
        /// </summary>
        public int PatronID
        {
            get { return _data[6]; }
            set { _data[6] = value; }
        }

        public int 申请人
        {
            get { return _data[6]; }
            set { _data[6] = value; }
        }

        public int PageNumber
        {
            // Slot 7 holds PageNumber in its low half and ChapterNumber in its high half. Slot 8
            // holds SectionNumber and Offset the same way. Each value is cut to 16 signed bits.
            get { return GetInt16(7, 0); }
            set { SetInt16(7, 0, (short)value); }
        }

        public int ChapterNumber
        {
            get { return GetInt16(7, 1); }
            set { SetInt16(7, 1, (short)value); }
        }

        public int SectionNumber
        {
            get { return GetInt16(8, 0); }
            set { SetInt16(8, 0, (short)value); }
        }

        public int Offset
        {
            get { return GetInt16(8, 1); }
            set { SetInt16(8, 1, (short)value); }
        }

        /// <summary>
        /// OrderID——CatalogID in DB
        /// </summary>
        public short SearchId
        {
            // Byte 0 of slot 9, shared with PrintJob, ContentType, TopicsType and 时段. A byte keeps
            // only 0–255, so a value of 300 is stored as 44.
            get { return GetByte(9,0); }
            set { SetByte(9,0,(byte)value); }
        }
        
        public PRINTJOB PrintJob
        {
            get { return (PRINTJOB)GetByte(9,0); }
            set { SetByte(9,0,(byte)value); }
        }

        public CONTENTTYPE ContentType
        {
            get { return (CONTENTTYPE)GetByte(9, 0); }
            set { SetByte(9, 0, (byte)value); }
        }

        public TOPICSTYPE TopicsType
        {
            get { return (TOPICSTYPE)GetByte(9, 0); }
            set { SetByte(9, 0, (byte)value); }
        }

        public 课程时段 时段
        {
            get { return (课程时段)GetByte(9, 0); }
            set { SetByte(9, 0, (byte)value); }
        }

        public 功能分类 FunctionClass
        {
            // Bytes 1 and 2 of slot 9 hold FunctionClass and ResponeType. Byte 3 holds TabIndex,
            // which is also read as DayOfWeek.
            get { return (功能分类)GetByte(9, 1); }
            set { SetByte(9, 1, (byte)value); }
        }

        public 处理分类 ResponeType
        {
            get { return (处理分类)GetByte(9, 2); }
            set { SetByte(9, 2, (byte)value); }
        }

        public int TabIndex
        {
            get { return GetByte(9, 3); }
            set { SetByte(9,3,(byte)value); }
        }

        public DAYOFWEEK DayOfWeek
        {
            get { return (DAYOFWEEK)GetByte(9, 3); }
            set { SetByte(9, 3, (byte)value); }
        }

        public int DataSize
        {
            // Slot 10, shared with TimeStamp.
            get { return _data[10]; }
            set { _data[10] = value; }
        }

        public DateTime TimeStamp
        {
            // Slot 10 holds whole seconds since DATE2000_01_01, at 10,000,000 ticks per second, so
            // fractions of a second are dropped. E.g. 90 seconds after that date stores 90. Years
            // before 1900 store 0, which reads back as DATE2000_01_01.
            get { return new DateTime(DATE2000_01_01.Ticks + (long)_data[10] * 10000000);}
            set 
            {
                if ( value.Year < 1900)
                    _data[10] = 0;
                else
                    _data[10] = (int)((value.Ticks - DATE2000_01_01.Ticks) / 10000000);
            }
        }

        public AJAXJOB JobID
        {
            // Slot 11: JobID is the high half, and FormID, ImageType and UploadType share the low
            // half.
            get { return (AJAXJOB)GetInt16(11, 1); }
            set { SetInt16(11, 1, (short)value); }
        }

        public FORMID FormID
        {
            get { return (FORMID)GetInt16(11, 0); }
            set { SetInt16(11, 0, (short)value); }
        }

        public UPLOADTYPE ImageType
        {
            get { return (UPLOADTYPE) GetInt16(11, 0); }
            set { SetInt16(11, 0, (short)value); }
        }

        public UPLOADTYPE UploadType
        {
            get { return (UPLOADTYPE)GetInt16(11, 0); }
            set { SetInt16(11, 0, (short)value); }
        }

        public int 序号
        {
            // Low half of slot 12, shared with InstanceID. SetInt16 leaves the high half, where
            // the flags live, untouched.
            get { return GetInt16(BaseDataSize,0); }
            set { SetInt16(BaseDataSize,0,(short)value); }
        }

        public int InstanceID
        {
            get { return GetInt16(BaseDataSize, 0); }
            set { SetInt16(BaseDataSize, 0, (short)value); }
        }

        public bool IsEmbedPage
        {
            // Flags sit in bits 16–31 of slot 12. Bit 16 is Interim/代理编目, 17 IsPageID, 18
            // IsInlineCall/IsCallbackOnClose and 19 IsTreeview/缩图. Bits 20–30 go one each, in
            // declaration order, from IsCatalogTree to IsOpenAjaxPanel, and bit 31 is this flag.
            get { return GetFlag(BaseDataSize, 31);}
            set { SetFlag(BaseDataSize,31,value);}
        }


        public bool Interim
        {
            // The BuildObjectID overloads that set an action also turn this bit on.
            get { return GetFlag(BaseDataSize, 16); }
            set { SetFlag(BaseDataSize, 16, value); }
        }


        public bool 代理编目
        {
            get { return GetFlag(BaseDataSize, 16); }
            set { SetFlag(BaseDataSize, 16, value); }
        }

        public bool IsPageID
        {
            get { return GetFlag(BaseDataSize, 17); }
            set { SetFlag(BaseDataSize, 17, value); }
        }

        public bool IsInlineCall
        {
            get { return GetFlag(BaseDataSize, 18); }
            set { SetFlag(BaseDataSize, 18, value); }
        }

        public bool IsCallbackOnClose
        {
            get { return GetFlag(BaseDataSize, 18); }
            set { SetFlag(BaseDataSize, 18, value); }
        }

        public bool IsTreeview
        {
            get { return GetFlag(BaseDataSize, 19); }
            set { SetFlag(BaseDataSize, 19, value); }
        }

        public bool 缩图
        {
            get { return GetFlag(BaseDataSize, 19); }
            set { SetFlag(BaseDataSize, 19, value); }
        }

        public bool IsCatalogTree
        {
            get { return GetFlag(BaseDataSize, 20); }
            set { SetFlag(BaseDataSize, 20, value); }
        }

        /// <summary>
        /// 图書指定處理
        /// </summary>
        public bool IsEditable
        {
            get { return GetFlag(BaseDataSize, 21); }
            set { SetFlag(BaseDataSize, 21, value); }
        }

        /// <summary>
        /// 图書指定處理
        /// </summary>
        public bool IsTabDialog
        {
            get { return GetFlag(BaseDataSize, 22); }
            set { SetFlag(BaseDataSize, 22, value); }
        }

        /// <summary>
        /// 图書指定處理
        /// </summary>
        public bool IsBIBId
        {
            // When the stored action index is unknown, SetAjaxAction copies the home page entry's
            // IsBIBId into this bit.
            get { return GetFlag(BaseDataSize, 23); }
            set { SetFlag(BaseDataSize, 23, value); }
        }

        public bool IsViewLink
        {
            get { return GetFlag(BaseDataSize, 24); }
            set { SetFlag(BaseDataSize, 24, value); }
        }

        /// <summary>
        /// 图書指定處理
        /// </summary>
        public bool IsSharedLink
        {
            get { return GetFlag(BaseDataSize, 25); }
            set { SetFlag(BaseDataSize, 25, value); }
        }

        public bool DialogOptions
        {
            get { return GetFlag(BaseDataSize, 26); }
            set { SetFlag(BaseDataSize, 26, value); }
        }

        public bool IsNewRecord
        {
            get { return GetFlag(BaseDataSize, 27); }
            set { SetFlag(BaseDataSize, 27, value); }
        }

        public bool IsHidden
        {
            get { return GetFlag(BaseDataSize, 28); }
            set { SetFlag(BaseDataSize, 28, value); }
        }

        public bool IsAjaxCall
        {
            get { return GetFlag(BaseDataSize, 29); }
            set { SetFlag(BaseDataSize, 29, value); }
        }

        public bool IsOpenAjaxPanel
        {
            get { return GetFlag(BaseDataSize, 30); }
            set { SetFlag(BaseDataSize, 30, value); }
        }

        /// <summary>
        /// BBS Topic or Record Subject
        /// </summary>
        public int TopicID
        {
            // Slot 13, shared with SubjectID, WorkObjectID and OrderID.
            get { return _data[13]; }
            set { _data[13] = value; }
        }

        /// <summary>
        /// BBS Topic or Record Subject
        /// </summary>
        public int SubjectID
        {
            get { return _data[13]; }
            set { _data[13] = value; }
        }

        /// <summary>
        /// TargetID in TargetResource
        /// </summary>
        public int WorkObjectID
        {
            get { return _data[13]; }
            set { _data[13] = value; }
        }

        public int OrderID
        {
            get { return _data[13]; }
            set { _data[13] = value; }
        }


        public int AjaxIndex
        {
            get {
                // A negative low half of slot 14 gives -1; SetPageID writes -1 there after a
                // failed decode. Otherwise the cached AjaxFunction is resolved on demand and its
                // own index is returned. That index can differ from the stored one when the lookup
                // fell back to the home page. The result is 0 only if nothing is cached and the
                // stored value is 0.
                if (GetInt16(14, 0) < 0) return -1;
                if (_ajaxAction == null) SetAjaxAction();
                if (_ajaxAction == null) return 0;
                else return _ajaxAction.AjaxIndex;
            }
            set {
                // Stores the value cut to 16 bits and caches its AjaxFunction, or the home page
                // entry when the index is unknown. In that case the slot still keeps the given
                // value.
                short v = (short)value;
                SetInt16(14, 0, v);
                _ajaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo((int)v);
                if (_ajaxAction == null)
                    _ajaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo(AjaxFunction.HomePageIdx);
            }
        }

        /// <summary>
        /// Cache for the action named by slot 14's low half. It is not part of the encoded ints, so
        /// the copy constructors carry it over, and decoding a new code leaves it unchanged.
        /// </summary>
        protected AjaxFunction _ajaxAction;

        /// <summary>
        /// The getter resolves the action lazily. The setter maps null to the home page entry and
        /// writes that entry's index into slot 14, so the slot and the cache agree.
        /// </summary>
        public AjaxFunction AjaxAction
        {
            get { 
                if (_ajaxAction == null) SetAjaxAction();
                return _ajaxAction; 
            }
            set { 
                _ajaxAction = value;
                if (_ajaxAction == null)
                    _ajaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo(AjaxFunction.HomePageIdx);
                SetInt16(14, 0, (short)_ajaxAction.AjaxIndex);
            }
        }

        public void SetAjaxAction()
        {
            // A stored 0 returns early, so any existing cache stays. An unknown index falls back
            // to the home page entry and copies that entry's IsBIBId into flag bit 23.
            short aid = GetInt16(14, 0);
            if (aid == 0) return;
            _ajaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo((int)aid);
            if (_ajaxAction == null)
            {
                _ajaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo(AjaxFunction.HomePageIdx);
                IsBIBId = _ajaxAction.IsBIBId;
            }
        }

        public void SetAjaxIndex(string name)
        {
            // Goes through the AjaxIndex setter, so the cache is refreshed along with the slot.
            AjaxIndex = AjaxFunction.Buildins.GetFunctionIndex(name);
        }

        public TRANSJOBNAME TransJobName
        {
            // High half of slot 14.
            get { return (TRANSJOBNAME)GetInt16(14, 1); }
            set { SetInt16(14, 1, (short)value); }
        }

        /// <summary>
        /// ID of something user have been selected in List
        /// </summary>
        public int SelectedID
        {
            // Covers all of slot 15. Data1, Width and ReportOption are its low half; Data2, Height
            // and ReportOption2 are its high half. Setting SelectedID overwrites all of them.
            get { return _data[15]; }
            set { _data[15] = value; }
        }

        public short Data1
        {
            get { return GetInt16(15, 0); }
            set { SetInt16(15, 0, value); }
        }

        public short Data2
        {
            get { return GetInt16(15, 1); }
            set { SetInt16(15, 1, value); }
        }

        public short Width
        {
            get { return GetInt16(15, 0); }
            set { SetInt16(15, 0, value); }
        }

        public short Height
        {
            get { return GetInt16(15, 1); }
            set { SetInt16(15, 1, value); }
        }

        public short ReportOption
        {
            get { return GetInt16(15, 0); }
            set { SetInt16(15, 0, value); }
        }

        public short ReportOption2
        {
            get { return GetInt16(15, 1); }
            set { SetInt16(15, 1, value); }
        }

        public uint OrdinalID
        {
            // Slot 16 read as unsigned; the casts keep the bits, so a stored -1 reads as
            // 4294967295.
            get { return (uint)_data[16]; }
            set { _data[16] = (int)value; }
        }

        public int CategoryID
        {
            // Slot 17, shared with SelectNode and Campus.
            get { return _data[17]; }
            set { _data[17] = value; }
        }

        public int SelectNode
        {
            get { return _data[17]; }
            set { _data[17] = value; }
        }

        public int Campus
        {
            get { return _data[17]; }
            set { _data[17] = value; }
        }

        public int HoldingID
        {
            // Slot 18, shared by seven properties, from HoldingID through RootID.
            get { return _data[18]; }
            set { _data[18] = value; }
        }

        public int 资产清单
        {
            get { return _data[18]; }
            set { _data[18] = value; }
        }


        public int ReportRecordID
        {
            get { return _data[18]; }
            set { _data[18] = value; }
        }

        public int QuestionID
        {
            get { return _data[18]; }
            set { _data[18] = value; }
        }

        public int MessageID
        {
            get { return _data[18]; }
            set { _data[18] = value; }
        }

        public int ImageObjectID
        {
            get { return _data[18]; }
            set { _data[18] = value; }
        }

        public int RootID
        {
            get { return _data[18]; }
            set { _data[18] = value; }
        }

        public HTMLHOLDER Holder
        {
            // Slot 19 holds Holder in its low half and ASPPageID in its high half.
            get { return (HTMLHOLDER)GetInt16(19, 0); }
            set { SetInt16(19, 0, (short)value); }
        }

        public JAAXPAGE ASPPageID
        {
            get { return (JAAXPAGE)GetInt16(19, 1); }
            set { SetInt16(19, 1, (short)value); }
        }

        public TARGETID TargetID
        {
            // Low half of slot 20. xxxx20 covers the whole slot, so it includes TargetID.
            get { return (TARGETID)GetInt16(20, 0); }
            set { SetInt16(20, 0, (short)value); }
        }

        public int xxxx20
        {
            get { return _data[20]; }
            set { _data[20] = value; }
        }

        #endregion

        /// <summary>
        /// The implicit base() call allocates 21 zeroed slots before ASPPageID is set.
        /// </summary>
        public PageAttribute(JAAXPAGE pid)
        {
            this.ASPPageID = pid;
        }

        public PageAttribute(PageAttribute rhs): base(rhs)
        {
            // The cached action is copied by reference because it is not stored in the slots.
            this._ajaxAction = rhs._ajaxAction;
        }

        public PageAttribute(PageAttribute rhs, AJAXJOB jid)
            : base(rhs)
        {
            this._ajaxAction = rhs._ajaxAction;
            this.JobID = jid;
        }

        public PageAttribute(PageAttribute rhs, DOCTYPE type)
            : base(rhs)
        {
            this._ajaxAction = rhs._ajaxAction;
            this.DocType = type;
        }

        public PageAttribute(string txt)
        {
            // Goes through the PageGUID setter, so this is SetPageID(txt, false). Text that fails
            // to parse leaves whatever fields that method had set before it stopped.
            this.PageGUID = txt;
        }

        #region Additional API

        /// <summary>
        /// Write-only. Splits on '-' and fills ObjectID, LibraryID, DocType and slot 3 from up to
        /// four parts, in that order; any further parts are ignored.
        /// </summary>
        public string Properties
        {
            set
            {
                string[] arr = value.Split('-');
                ObjectID = Utils.GetObjectIntegerValue(arr[0]);
                if (arr.Length > 1)
                    LibraryID = Utils.GetObjectIntegerValue(arr[1]);
                if (arr.Length > 2)
                    DocType = (DOCTYPE)Utils.GetObjectIntegerValue(arr[2]);
                if (arr.Length > 3)
                    _docid = Utils.GetObjectIntegerValue(arr[3]);
            }
        }

        /// <summary>
        /// DebuggerDisplay calls this. It reads only the cache and never triggers a lookup, so
        /// until the action is resolved it shows just the bracketed stored index.
        /// </summary>
        public string AjaxInfo()
        {
            if (_ajaxAction == null)
                return string.Format("[{0}]", GetInt16(14, 0));
            return string.Format("{0}[{1}]", _ajaxAction.AjaxName, _ajaxAction.AjaxIndex);
        }

        #endregion

        #region ToString Function
        /// <summary>
        /// Unlike the base setter, this parses through SetPageID. Readable forms are therefore
        /// accepted too, and a decoded code replaces the whole array.
        /// </summary>
        public override string PageGUID
        {
            get
            {
                return GetCode();
            }
            set
            {
                SetPageID(value, false);
            }
        }

        /// <summary>
        /// Copy existing Page Object
        /// </summary>
        public void SetPageID(PageAttribute obj)
        {
            // Keeps this instance's array and has ByteHelper.IntArrayCopy fill it from obj, given
            // BaseDataSize. SetPageID(text, true) uses the same call. The cached action is not
            // taken from obj.
            ByteHelper.IntArrayCopy(obj._data, _data, BaseDataSize);
        }

        /// <summary>
        /// Returns true only for a decoded '!' code or a dash form with at least two parts. The
        /// 'PREFIX:id' forms and single values set fields but return false. Any exception is logged
        /// and also gives false.
        /// </summary>
        public bool SetPageID(string text, bool ContentOnly)
        {
            try {
                this._args = text;
                if (string.IsNullOrEmpty(this._args)) return false;
                if (this._args[0] == '!')
                {
                    // Cuts off everything from the first '&' or '?' found at index 5 or later. A
                    // code shorter than five characters makes IndexOfAny throw, which ends in the
                    // catch below.
                    int n2 = this._args.IndexOfAny(new char[] { '&', '?' }, 5);
                    if (n2 >= 0) this._args = this._args.Substring(0, n2);

                    int[] data = GetIntArray(this._args);
                    if (data == null)
                    {
                        // Records the failure in slot 14, which AjaxIndex then reports as -1.
                        this.AjaxIndex = (int)-1;
                        return false;
                    }

                    if (ContentOnly)
                    {
                        // Keeps the current array and hands BaseDataSize to
                        // ByteHelper.IntArrayCopy, instead of replacing the array with data.
                        ByteHelper.IntArrayCopy(data, _data, BaseDataSize);
                    }
                    else _data = data;
                    return true;
                }

                // Full-width colons become ASCII colons, so either separator works. The raw text
                // also becomes ObjectName.
                this._args = this._args.Replace('：', ':');
                this._Name = this._args;
       
                // Both parts are upper-cased. E.g. 'doc：15' becomes DOC and 15: ObjectID is read
                // from 15 and DocType is set to 网站文献. The 布告 test runs before ObjectID is touched.
                string[] arr = this._args.ToUpper().Split(':');
                if (arr.Length > 1)
                {
                    if (arr[1] == "布告")
                    {
                        this.DocType = DOCTYPE.布告;
                        return false;
                    }

                    this.ObjectID = Utils.GetObjectIntegerValue(arr[1]);

                    string tmp = arr[0];

                    if (tmp == "DOC")
                    {
                        this.DocType = DOCTYPE.网站文献;
                        return false;
                    }

                    /*
                     * 形如 .../rpt.aspx/CONTENTID:nnnn
                     *有时候也会在此传进来,比如搜索以后的查看，会对页面查看的索引转移向查看文献内容。
                     * */
                    if (tmp == "CONTENTID")
                    {
                        this.DocType = DOCTYPE.网站文献;
                        return false;
                    }

                    if (tmp == "BBS")
                    {
                        this.DocType = DOCTYPE.网站留言;
                        return false;
                    }
                    if (tmp == "BIBID")
                    {
                        this.DocType = DOCTYPE.书目数据;
                        return false;
                    }
                    // For any other prefix, DocType is looked up from the value part, and a result
                    // of 0 falls back to 网站文献.
                    this.DocType = Utils.GetSystemObjectType(arr[1]);
                    if ((int)this.DocType == 0)
                        this.DocType = DOCTYPE.网站文献;
                    return false;
                }

                // Splits the text as it was before upper-casing, so the INDEX test is
                // case-sensitive. E.g. '12-3-4-56' gives ObjectID 12, DocType 3, LibraryID 4, slot
                // 3 = 56, and returns true.
                string[] argv = this._args.Split('-');
                this.ObjectID = Utils.GetObjectIntegerValue(argv[0]);

                if (argv.Length > 1)
                {
                    try
                    {
                        if (argv[1] == "INDEX")
                        {
                            this.DocType = DOCTYPE.INDEX;
                            return false;
                        }
                        this.DocType = (DOCTYPE)Utils.GetObjectIntegerValue(argv[1]);
                    }
                    catch
                    {
                        // If the type part cannot be read, DocType becomes 网站文献 and the remaining
                        // parts are still parsed.
                        this.DocType = DOCTYPE.网站文献;
                    }

                    // Each extra part fills one more field, in order: LibraryID, DocumentID,
                    // PageNumber, ChapterNumber. Parts after the sixth are ignored.
                    if (argv.Length > 5)
                    {
                        this.LibraryID = Utils.GetObjectIntegerValue(argv[2]);
                        this.DocumentID = Utils.GetObjectIntegerValue(argv[3]);
                        this.PageNumber = Utils.GetObjectIntegerValue(argv[4]);
                        this.ChapterNumber = Utils.GetObjectIntegerValue(argv[5]);
                    }
                    else if (argv.Length > 4)
                    {
                        this.LibraryID = Utils.GetObjectIntegerValue(argv[2]);
                        this.DocumentID = Utils.GetObjectIntegerValue(argv[3]);
                        this.PageNumber = Utils.GetObjectIntegerValue(argv[4]);
                    }
                    else if (argv.Length > 3)
                    {
                        this.LibraryID = Utils.GetObjectIntegerValue(argv[2]);
                        this.DocumentID = Utils.GetObjectIntegerValue(argv[3]);
                    }
                    else if (argv.Length > 2)
                    {
                        this.LibraryID = Utils.GetObjectIntegerValue(argv[2]);
                    }
                    return true;
                }
                else
                    this.DocType = DOCTYPE.网站文献;
            }
            catch (Exception err)
            {
                DataProcessorsBase.DumpError(err, _args);
            }
            return false;
        }

        public string BuildPageID(AJAXJOB job)
        {
            // Works on a copy, so this instance is unchanged; the copy also carries the cached
            // action.
            PageAttribute tmp = new PageAttribute(this);
            tmp.JobID = job;
            return tmp.PageGUID;
        }

        public string BuildPageID(AJAXJOB job, DOCTYPE type)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.DocType = type;
            tmp.JobID = job;
            return tmp.PageGUID;
        }

        public string BuildPageID(FORMID form)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.FormID = form;
            return tmp.PageGUID;
        }


        /// <summary>
        /// ObjectID is replaced only when recid &gt; 0. BuildObjectID(FORMID, int) uses the same
        /// test, while the other recid overloads also accept 0.
        /// </summary>
        public string BuildPageID(FORMID form,int recid)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.FormID = form;
            if (recid > 0)
                tmp.ObjectID = recid;
            return tmp.PageGUID;
        }

        public string BuildPageID(int ActionIdx,FORMID form,int recid)
        {
            PageAttribute tmp = new PageAttribute(this);
            // Sets the action through AjaxAction, so an unknown index is stored as the home page
            // entry's index.
            tmp.AjaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo(ActionIdx);
            tmp.FormID = form;
            if (recid > 0)
                tmp.ObjectID = recid;
            return tmp.PageGUID;
        }

        /// <summary>
        /// Returns the modified copy rather than its code, so callers can change more fields before
        /// encoding.
        /// </summary>
        public PageAttribute BuildObjectID(FORMID form, int recid)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.FormID = form;
            if (recid > 0)
                tmp.ObjectID = recid;
            return tmp;
        }

        public PageAttribute BuildObjectID(AJAXJOB job)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.JobID = job;
            return tmp;
        }

        public PageAttribute BuildObjectID(FORMID form)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.FormID = form;
            return tmp;
        }

        public PageAttribute BuildObjectID(AJAXJOB job, int recid)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.JobID = job;
            if (recid >= 0)
                tmp.ObjectID = recid;
            return tmp;
        }

        public PageAttribute BuildObjectID(DOCTYPE type, int recid)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.DocType = type;
            if (recid >= 0)
                tmp.ObjectID = recid;
            return tmp;
        }

        public PageAttribute BuildObjectID(AJAXJOB job, DOCTYPE type)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.DocType = type;
            tmp.JobID = job;
            return tmp;
        }

        public PageAttribute BuildObjectID(int ActionIdx, FORMID form, int recid)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.AjaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo(ActionIdx);
            tmp.FormID = form;
            if (recid >= 0)
                tmp.ObjectID = recid;
            // Marks the copy Interim (bit 16), as do the other overloads that set an action.
            tmp.Interim = true;
            return tmp;
        }

        public PageAttribute BuildObjectID(string Action, FORMID form, int recid)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.AjaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo(Action);
            tmp.FormID = form;
            if (recid >= 0)
                tmp.ObjectID = recid;
            tmp.Interim = true;
            return tmp;
        }

        public PageAttribute BuildObjectID(int ActionIdx
                    ,AJAXJOB job, DOCTYPE DocType,int recid)
        {
            PageAttribute tmp = new PageAttribute(this);
            tmp.AjaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo(ActionIdx);
            tmp.JobID = job;
            // When the DocType argument is 0, the copy keeps its existing DocType.
            if ((int)DocType != 0) tmp.DocType = DocType;
            if (recid >= 0)
                tmp.ObjectID = recid;
            tmp.Interim = true;
            return tmp;
        }

        public static PageAttribute FromURL(string Query)
        {
            try
            {
                // Parsing starts at the first '!', which skips any path or query before it. With
                // no '!', or if the lookup throws (e.g. on a null Query), a HOME page attribute is
                // returned.
                int k = Query.IndexOf('!');
                if (k >= 0) return new PageAttribute(Query.Substring(k));
            }
            catch (Exception
                ) { }

            return new PageAttribute(JAAXPAGE.HOME);
        }
        #endregion

    }

    /// <summary>
    /// 报表统计输入
    /// 导航表单的输入，一共是六个整数4字节
    /// </summary>
    [DebuggerDisplay("Job={JobID}, Library={LibraryID}, UserID={UserID}, BibID={BibID}")]
    public class URLNavigator : FactorEncoder
    {
        /// <summary>
        /// Six slots. Slot 0 holds the three tabs in bytes 0–2, slot 1 holds LibraryID (low half)
        /// and JobID (high half), slot 2 holds HoldingID, slot 3 holds UserID/PatronID, and slot 4
        /// holds BibID. With no constructor declared, only the parameterless base constructor is
        /// used; codes come in through SetCode or PageGUID.
        /// </summary>
        protected override int IDSize{
            get{ return 6;}
        }

        public int FirstTab
        {
            get { return GetByte(0, 0); }
            set { SetByte(0, 0, (byte)value); }
        }

        public int SecondTab
        {
            get { return GetByte(0, 1); }
            set { SetByte(0, 1, (byte)value); }
        }

        public int ThirdTab
        {
            get { return GetByte(0, 2); }
            set { SetByte(0, 2, (byte)value); }
        }

        public int LibraryID
        {
            get { return GetInt16(1, 0); }
            set { SetInt16(1, 0, (short)value); }
        }

        public AJAXJOB JobID
        {
            get { return (AJAXJOB)GetInt16(1, 1); }
            set { SetInt16(1, 1, (short)value); }
        }

        public int HoldingID
        {
            get { return _data[2]; }
            set { _data[2] = value; }
        }

        public int UserID
        {
            get { return _data[3]; }
            set { _data[3] = value; }
        }

        public int PatronID
        {
            get { return _data[3]; }
            set { _data[3] = value; }
        }

        public int BibID
        {
            get { return _data[4]; }
            set { _data[4] = value; }
        }
    }

}
