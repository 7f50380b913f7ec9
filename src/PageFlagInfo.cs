/*
 * Typed properties over ParameterEncoder's two lists. String properties use string slots, and int,
 * bool and enum properties use integer slots, so the same number in both groups (ActiveMethod and
 * ActiveDocType at 0) never collides. Unset slots read as "", 0 or false, and writing past the
 * current length pads the list first. TabName and GetTabDialogTabID share string slot 3.
 */
using System;

namespace MelraBex
{
    public class PageFlagInfo : ParameterEncoder
    {
        public string ActiveMethod
        {
            get { return GetAjaxFlagString(0); }
            set { SetAjaxFlag(0, value); }
        }

        public string TabPanelName
        {
            get { return GetAjaxFlagString(2); }
            set { SetAjaxFlag(2, value); }
        }

        /// <summary>
        /// Builds a new TabDialogTabID on every read, so it reflects the latest TabName.
        /// </summary>
        public TabDialogTabID GetTabDialogTabID//remove set to avoid overwrite the wrong value
        {
            get { return new TabDialogTabID(GetAjaxFlagString(3)); }
        }

        public string TabName
        {
            get { return GetAjaxFlagString(3); }
            set { SetAjaxFlag(3, value); }
        }

        /// <summary>
        /// Written as DateTime.ToString text into string slot 5; a slot beyond the list reads as
        /// FormDataList.DATE1900_01_01.
        /// </summary>
        public DateTime SelectTime
        {
            get { return GetAjaxFlagDateTime(5); }
            set { SetAjaxFlag(5, value); }
        }

        public string SortKey
        {
            get { return GetAjaxFlagString(6); }
            set { SetAjaxFlag(6, value); }
        }

        public string Title
        {
            get { return GetAjaxFlagString(7); }
            set { SetAjaxFlag(7, value); }
        }

        public string LastScriptName
        {
            get { return GetAjaxFlagString(8); }
            set { SetAjaxFlag(8, value); }
        }

        public string OutputTarget
        {
            get { return GetAjaxFlagString(9); }
            set { SetAjaxFlag(9, value); }
        }

        public string TargetTemplate
        {
            get { return GetAjaxFlagString(10); }
            set { SetAjaxFlag(10, value); }
        }

        public string StyleClass
        {
            get { return GetAjaxFlagString(11); }
            set { SetAjaxFlag(11, value); }
        }


        /// <summary>
        /// Stored as the enum's integer; the getter converts back through
        /// Utils.GetSystemObjectType.
        /// </summary>
        public DOCTYPE ActiveDocType
        {
            get { return Utils.GetSystemObjectType(GetFlagInt(0)); }
            set { SetAjaxFlag(0, ((int)value)); }
        }

        public int MarcType
        {
            get { return GetFlagInt(1); }
            set { SetAjaxFlag(1, value); }
        }


        /// <summary>
        /// On a shorter list this pads integer slot 2 with 0 before writing slot 3.
        /// </summary>
        public int GradeID
        {
            get { return GetFlagInt(3); }
            set { SetAjaxFlag(3, value); }
        }

        /// <summary>
        /// Setter stores 1 or 0; the getter treats any non-zero value as true.
        /// </summary>
        public bool SortDesc
        {
            get { return GetFlagBool(4); }
            set { SetAjaxFlag(4, value); }
        }

        public int AssetType
        {
            get { return GetFlagInt(5); }
            set { SetAjaxFlag(5, value); }
        }

        public int Department
        {
            get { return GetFlagInt(6); }
            set { SetAjaxFlag(6, value); }
        }

        /// <summary>
        /// A plain cast, so an unset slot reads as the enum value for 0, and unknown numbers pass
        /// through unchecked.
        /// </summary>
        public 用户类型 UserType
        {
            get { return (用户类型)GetFlagInt(7); }
            set { SetAjaxFlag(7, ((int)value)); }
        }

        public int GradeSubjectID
        {
            get { return GetFlagInt(8); }
            set { SetAjaxFlag(8, value); }
        }

        public int OrderID
        {
            get { return GetFlagInt(9); }
            set { SetAjaxFlag(9, value); }
        }

        public int ReceivingID
        {
            get { return GetFlagInt(10); }
            set { SetAjaxFlag(10, value); }
        }

        public bool ListOnly
        {
            get { return GetFlagBool(11); }
            set { SetAjaxFlag(11, value); }
        }

        public bool ViewOnly
        {
            get { return GetFlagBool(12); }
            set { SetAjaxFlag(12, value); }
        }

        public bool IsPatron
        {
            get { return GetFlagBool(13); }
            set { SetAjaxFlag(13, value); }
        }

        public bool MoreInfo
        {
            get { return GetFlagBool(14); }
            set { SetAjaxFlag(14, value); }
        }

        public int CampusID
        {
            get { return GetFlagInt(15); }
            set { SetAjaxFlag(15, value); }
        }
    }

}
