using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace MelraBex
{
	/// <summary>
	/// 查询信息缓存项
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{Description}, Type={Type}")]
	public class QueryInfoListCache
	{
		/// <summary>
		/// 类型
		/// </summary>
		public int Type
		{
			get;
			set;
		}

		/// <summary>
		/// 记录id
		/// </summary>
		public int RecordID
		{
			get;
			set;
		}

		/// <summary>
		/// 描述信息
		/// </summary>
		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// 记录信息
		/// </summary>
		public string QueryInfo
		{
			get;
			set;
		}
	}

	/// <summary>
	/// 询问类型实例列表
	/// </summary>
	[Serializable]
	[DebuggerDisplay("UserID={UserID},Count={Count}")]
	public class QueryInfoList : List<QueryInfoListCache>
	{
		/// <summary>
		/// 用户号码
		/// </summary>
		public int UserID
		{
			get;
			set;
		}
	}
}
