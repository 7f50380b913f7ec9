/*
 * Holds one search record: a group id, the term, a search type, a match count and a time span,
 * with a creation time set by the constructor. CreateObject fills every field except SerialID,
 * which stays 0 until assigned. BuildDebugInfoHeader and BuildDebugInfo write a matching HTML
 * table header and row with the columns in the same order, so the two must be changed together.
 */
namespace MelraBex
{
	using System;
	using System.Text;
	/// <summary>
	/// 检索请求数据日志
	/// </summary>
	public class SearchLog : IDebugInfo<SearchLog>
	{
		/// <summary>
		/// 编号ID
		/// </summary>
		public int SerialID
		{
			get;
			set;
		}

		/// <summary>
		/// 创建时间
		/// </summary>
		public DateTime CreateTime
		{
			get;
			set;
		}

		/// <summary>
		/// 关键词组ID
		/// </summary>
		public int GroupId
		{
			get;
			set;
		}

		/// <summary>
		/// 关键词
		/// </summary>
		public string Trem
		{
			get;
			set;
		}

		/// <summary>
		/// 匹配的个数
		/// </summary>
		public int Matched
		{
			get;
			set;
		}

		/// <summary>
		/// 消耗的时长
		/// </summary>
		public int SearchTimeSpan
		{
			get;
			set;
		}

		/// <summary>
		/// 检索类型
		/// </summary>
		public string SearchType
		{
			get;
			set;
		}

		/// <summary>
		/// 创建实例
		/// </summary>
		public static SearchLog CreateObject(int groupid, string trem, string type, int match, int timespan)
		{
			// SerialID is not set here and keeps its default of 0.
			return new SearchLog()
			{
				GroupId = groupid,
				SearchType = type,
				Trem = trem,
				Matched = match,
				SearchTimeSpan = timespan
			};
		}

		/// <summary>
		/// 创建实例
		/// </summary>
		public SearchLog()
		{
			// The local time at construction, which CreateObject also relies on.
			this.CreateTime = DateTime.Now;
		}

		/// <summary>
		/// 生成调试信息
		/// </summary>
		public void BuildDebugInfo(StringBuilder strInfo, bool bDetail)
		{
			// Column order must match BuildDebugInfoHeader. Only SearchType and Trem are
			// HTML-encoded; the numbers and the time are appended as their default text.
			strInfo.Append("<tr>");
			strInfo.Append("<td>");
			strInfo.Append(this.SerialID);
			strInfo.Append("</td>");
			strInfo.Append("<td>");
			strInfo.Append(this.CreateTime);
			strInfo.Append("</td>");
			strInfo.Append("<td>");
			strInfo.Append(this.GroupId);
			strInfo.Append("</td>");
			strInfo.Append("<td>");
			strInfo.Append(System.Net.WebUtility.HtmlEncode(this.SearchType));
			strInfo.Append("</td>");
			strInfo.Append("<td>");
			strInfo.Append(System.Net.WebUtility.HtmlEncode(this.Trem));
			strInfo.Append("</td>");
			strInfo.Append("<td>");
			strInfo.Append(this.Matched);
			strInfo.Append("</td>");
			strInfo.Append("<td>");
			strInfo.Append(this.SearchTimeSpan);
			strInfo.Append("</td>");
			strInfo.Append("</tr>");
		}

		/// <summary>
		/// 生成调试信息Header
		/// </summary>
		public void BuildDebugInfoHeader(StringBuilder strInfo, bool bDetail)
		{
			strInfo.Append("<tr>");
			strInfo.Append("<th>");
			strInfo.Append("SerialID");
			strInfo.Append("</th>");
			strInfo.Append("<th>");
			strInfo.Append("CreateTime");
			strInfo.Append("</th>");
			strInfo.Append("<th>");
			strInfo.Append("GroupId");
			strInfo.Append("</th>");
			strInfo.Append("<th>");
			// This header label belongs to the SearchType column, which is the fourth cell in
			// BuildDebugInfo.
			strInfo.Append("SearchTypeCode");
			strInfo.Append("</th>");
			strInfo.Append("<th>");
			strInfo.Append("Trem");
			strInfo.Append("</th>");
			strInfo.Append("<th>");
			strInfo.Append("Matched");
			strInfo.Append("</th>");
			strInfo.Append("<th>");
			strInfo.Append("SearchTimeSpan");
			strInfo.Append("</th>");
			strInfo.Append("</tr>");
		}
	}
}
