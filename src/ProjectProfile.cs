/*
 * Describes a business filter profile (record ID, group, title, default and list modules) and
 * decides which modules a user may see through it. An option list parsed from comma-separated text
 * limits visible modules, and no list means everything is visible. ProjectProfileList finds
 * profiles by record ID or title and holds two shared profiles: ID -1 sees no modules and ID 0
 * sees all.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace MelraBex
{
    public class ProjectProfile
    {
        /// <summary>
        /// 业务名称字段
        /// </summary>
        public string m_GroupName;   
        
        /// <summary>
        /// 过滤器业务组的ID号，用户登录时的授权级别
        /// </summary>
        public int m_GroupID;


        /// <summary>
        /// 记录ID, D7902数据库中 T_PublicData.RecordID == 过滤器的RecordID
        /// </summary>
        public int m_RecordID;

        /// <summary>
        /// 过滤器详细开关："hideother= 1 menu项目不在菜单内显示，需要自己写菜单"
        /// </summary>
        public bool m_HideOthers;

        /// <summary>
        /// 过滤器名称"电话工单"
        /// </summary>
        public string m_Title;

        /// <summary>
        /// 用户名  根据这个数据表查询符合本业务的用户
        /// </summary>
        public string m_PersonCodeName;

        /// <summary>
        /// 业务进入后默认显示的是0号或被指定的模块
        /// </summary>
        public int m_DefaultModuleID;
       
        /// <summary>
        /// 业务数据列表显示模块1号或被指定的模块
        /// </summary>
        public int m_ListModuleID;

        /// <summary>
        /// 隐含选项的业务模块列表 不设定即为所有模块
        /// 所有模块内的开关均可由这个清单隐藏
        /// </summary>
        public NameValueCollection m_OptionsList;


        public ProjectProfile() {
        }

        public ProjectProfile(int id) {
            m_RecordID = id;
        }
        
        /// <summary>
        /// 作为菜单显示的过滤器名称, 202:SQL服务器
        /// </summary>
        public string FullDisplayname {
            // Pads the record ID to four digits, so ID 7 with group "A" and title "B" gives
            // "(0007) A / B".
            get { return "(" + m_RecordID.ToString("D4") + ") " + m_GroupName + " / " + m_Title; }
        }

        /// <summary>
        /// Entries are upper-cased and empty ones skipped, but not trimmed. "3,5,,x" gives keys
        /// "3", "5", "X", while "3, 5" gives "3" and " 5". If every entry is empty, for example
        /// with "", the list stays null and every option counts as present.
        /// </summary>
        public void SetOptionsList(string text) {
            m_OptionsList = null;
            if (text == null) return;
            string[] lst = text.Split(',');
            if (lst.Length == 0) return;
            m_OptionsList = null;
            for (int i = 0; i < lst.Length; i++) {
                string t = lst[i].ToUpper();
                if (t.Length == 0) continue;
                if(null == m_OptionsList){
                    m_OptionsList= new System.Collections.Specialized.NameValueCollection();
                }
                // A repeated entry only appends another "1" to the same key, so its lookup stays
                // non-null.
                m_OptionsList.Add(t,"1");
            }

        }

        /// <summary>
        /// A null list means no limits, so this is true. Otherwise the check is a key lookup, and
        /// the default NameValueCollection compares keys case-insensitively, so "x" matches a
        /// stored "X".
        /// </summary>
        public bool HasOption(string name) {
            if (m_OptionsList == null) {
                return true;
            }
            if(null == m_OptionsList[name]){
                return false;
            }else{
                 return true;
            }
        }

        /// <summary>
        /// D7902权限名称 P0
        /// </summary>
        public string AccessRightsName {
            // Unlike FullDisplayname there is no padding: ID 12 gives "P12".
            get { return "P" + m_RecordID.ToString(); }
        }

        /// <summary>
        /// 如果后台清除本投射任务，D7902数据库不一致，这个方法就没有意义了
        /// </summary>
        public bool IsModuleVisible(int moduleid) {

            // The order matters: -1 and 0 are decided before any option list is consulted.
            if (m_RecordID == -1) {
                //当这个 recordId == -1时，所有权限被取消，这是初始化变量的值，用来检测是否权限对象没有被初始化的。
                return false;
            }
            if (m_RecordID == 0) {
                //本变量只用于全部收藏夹的D7902操作业务类型
                return true;
            }

            //「取消了隐藏模块授权能力，这个方法执行IsModuleVisible没有意义了，对于业务过滤器，任何这部分授权都不起作用
            if (moduleid > 0 && m_OptionsList != null) {
                // With options "3,5", module 5 is visible and module 4 is not. Module 0 or a
                // negative ID skips this check and is visible.
                if (HasOption(moduleid.ToString())) {
                    return true;
                }
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 投射任务列表
    /// </summary>
    public class ProjectProfileList : List<ProjectProfile>
    {
        //「无权项目」权限对象
        public static ProjectProfile NoProjectProfile = new ProjectProfile(-1);
        //「所有和子工程」权限对象
        public static ProjectProfile AllProjectProfile = new ProjectProfile(0);

        /// <summary>
        /// ID 0 always returns the shared AllProjectProfile, even if the list holds its own profile
        /// with ID 0. Otherwise the first match wins, and null means none was found.
        /// </summary>
        public ProjectProfile GetProjectProfile(int recid) {
            if (recid == 0) return AllProjectProfile;
            for (int i = 0; i < Count; i++) {
                if (this[i].m_RecordID == recid) {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive title match; the first match is returned, or null if there is
        /// none.
        /// </summary>
        public ProjectProfile GetProjectProfile(string title) {
            for (int i = 0; i < Count; i++) {
                if (this[i].m_Title == title) {
                    return this[i];
                }
            }
            return null;
        }
    }
}
