/*
 * Handles license checks, image storage and resizing, thumbnails, site statistics, state
 * persistence and background health checks for the active user list. VerifySotfwareLicense asks a
 * remote license endpoint through GetHtmlPage, and SendSoftwareLicense and ProcessSystemRequest
 * produce the "<LICENSE>" reply that it parses. Image bytes are read by ReadImages or GetIamge and
 * written through WriteImages into a "Save" stored procedure. ImageResize, GetImgaeThumbnail and
 * CheckImageThumbnail scale images to a target width, deriving the height from the aspect ratio
 * when it is 0. BackgroundMainThread runs the periodic work, including ServiceHealthCheck and the
 * SQL block and cache refresh checks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Reflection;

namespace MelraBex
{
public partial class ActiveUserList:DataProcessorsBase
{
	/// <summary>
	/// Does nothing until the application has run for 120 minutes, and nothing once the license is
	/// verified; failures are swallowed, so the check is simply retried on a later call.
	/// </summary>
	public virtual void VerifySotfwareLicense(ProcessTracker Tracker)
	{
		if(m_AppStartTime.ElapsedMinutes < 120)
			return;

		// These two server addresses are marked verified and non-expiring without contacting the
		// license server.
		if(m_ServerIPAddress == CSLNIPADDRESS || m_ServerIPAddress == CCVDIPADDRESS)
		{
			m_LicenseVerified = true;
			m_SystemExpires = false;
		}

		if(m_LicenseVerified==true)
			return;

		try
		{
			UserAccessKey aKey = new UserAccessKey("pelnedor", m_ServerIPAddress);
			string sCookie = null;
			string strret = GetHtmlPage("http://license.example/"+"ExternalRequest.aspx?job=license&server="+aKey.AccessKey, null, "LICENSE_AGENT_KEY_PLACEHOLDER", ref sCookie);
			
			// A reply of 10 characters or fewer is ignored and leaves both flags unchanged;
			// GetHtmlPage returns "Timeout!" (8 characters) on a timeout, so a timeout never marks
			// the system as expired.
			if(strret.Length > 10)
			{
				int pos = strret.IndexOf("<LICENSE>");
				if(pos >= 0)
				{
					// Skips the 9 characters of "<LICENSE>" and takes everything up to the next
					// "<". For a reply "<LICENSE>K<LICENSE>" this yields "K", matching the format
					// SendSoftwareLicense writes.
					pos += 9;
					int pos2 = strret.IndexOf("<", pos);

					aKey = new UserAccessKey(strret.Substring(pos, pos2-pos));
					
					// Only a decoded password ending in "passed" verifies the license; any other
					// key in a well-formed reply sets m_SystemExpires.
					if(aKey.Password.EndsWith("passed"))
					{
						m_LicenseVerified = true;
					}
					else
						m_SystemExpires = true;
				}
			}
		}
		catch(Exception ee)
		{
		}
	}

	/// <summary>
	/// Looks up the registration key stored for a machine name and logs the request; returns "" if
	/// the lookup throws.
	/// </summary>
	public string SendSoftwareRegistrationKey(string machine, string ipaddr)
	{
		string strret = "";

		try
		{
			BzObject DBConn	= new BzObject(GetDefaultProcessHandle());
			// Single quotes are doubled so the machine name stays inside the SQL string literal; a
			// null machine becomes an empty name.
			string strSQL	 = "SELECT RegKey FROM " + "RegistrationKey WHERE machine='" + (machine ?? "").Replace("'", "''") + "'";
			strret = DBConn.SingleStringValue(strSQL);
			CreateLicenseLog(machine, strret, ipaddr);
			DBConn.Dispose();
		}
		catch(Exception ee)
		{
		}
		return strret;
	}

	/// <summary>
	/// Builds the reply that VerifySotfwareLicense parses: the server key's password is treated as
	/// the caller's IP, "_passed" is appended, and the re-encoded key is wrapped in
	/// "&lt;LICENSE&gt;" markers. Returns null if decoding or logging throws.
	/// </summary>
	public string SendSoftwareLicense(string server, string ipaddr)
	{
		string strret = null;

		try
		{
			UserAccessKey aKey = new UserAccessKey(server);

			string ServerIPAddr = aKey.Password;
			if (ServerIPAddr.StartsWith("203.0.113"))
			{
				aKey = new UserAccessKey("pelnedor", ServerIPAddr+"_passed");
				strret = "<LICENSE>" + aKey.AccessKey +"<LICENSE>";
			}
			else
			{
				aKey = new UserAccessKey("pelnedor", ServerIPAddr+"_passed");
				strret = "<LICENSE>" + aKey.AccessKey +"<LICENSE>";
			}
			
			CreateLicenseLog(aKey, strret, ipaddr);
		}
		catch(Exception ee)
		{
		}

		return strret;
	}
	
	/// <summary>
	/// Dispatches "license" and "regkey" jobs to the two senders above, reading "server" or
	/// "machine" from the query string; any other job returns null.
	/// </summary>
	public string ProcessSystemRequest(string job, NameValueCollection QueryString, string ipaddr)
	{
		if(job == "license")
			return SendSoftwareLicense(QueryString["server"], ipaddr);
		else if(job == "regkey")
			return SendSoftwareRegistrationKey(QueryString["machine"], ipaddr);
		else
			return null;
	}

	public virtual string GetLocalDataBaseName(int libid)
	{
		return "";
	}

	/// <summary>
	/// Returns true for every recognised job, including "resetdequeue", which changes nothing, and
	/// false for unknown jobs. Only the developing flag is persisted through SaveSystemFlags; the
	/// other toggles last until the process restarts.
	/// </summary>
	public virtual bool ExternalRequest(string job)
	{
		if(job == "resetdequeue")
		{
		}
		else if(job == "reset")
		{
			SystemRestart();
		}
		else if(job == "setdevon")
		{
			// The stored flag disables developing, so "setdevon" clears it.
			SYSFLAG_DISABLEDEVELOPING = false;
			SaveSystemFlags();
		}
		else if(job == "setdevoff")
		{
			SYSFLAG_DISABLEDEVELOPING = true;
			SaveSystemFlags();
		}
		else if(job == "setlogon")
		{
			m_AccessLog = bool.Parse("True");
		}
		else if(job == "setlogoff")
		{
			m_AccessLog = false;
		}
		else if(job == "errorreporton")
		{
			m_ErrorReport = true;
		}
		else if(job == "errorreportoff")
		{
			m_ErrorReport = false;
		}
		else if(job == "setshowdebugon")
		{
			SYSFLAG_RUNTIMEDEBUGINFO = bool.Parse("True");
		}
		else if(job == "setshowdebugoff")
		{
			SYSFLAG_RUNTIMEDEBUGINFO = false;
		}
		else if(job == "externalrequestoff")
		{
			SYSFLAG_EXTERNALREQUEST = false;
		}
		else if(job == "setdebug0")
		{
			ActiveUserList.m_DebugSetting = 0;
		}
		else if(job == "setdebug10")
		{
			ActiveUserList.m_DebugSetting = 10;
		}
		else if(job == "setdebug20")
		{
			ActiveUserList.m_DebugSetting = 20;
		}
		else if(job == "remoteserver70")
		{
			m_RemoteServer = "http://remoteserver70.example/";
		}
		else if(job == "remoteserver66")
		{
			m_RemoteServer = "http://remoteserver66.example/";
		}
		else
			return false;
		return true;
	}

	/// <summary>
	/// Accepts a name of at least 4 characters with at least one dot when any dot-separated part,
	/// not only the last, is one of the listed suffixes, compared case-insensitively.
	/// "Mail.Example.COM" passes on "com"; "example.xyz" fails.
	/// </summary>
	public static bool VerifyDomainName(string Domain)
	{
		if(Domain.Length < 4)
			return false;
		string[] sp = Domain.Split('.');
		if(sp.Length < 2)
			return false;

		for(int k=0; k < sp.Length; k++)
		{
			string part = sp[k].ToLower();
			if(part == "com" || part == "net" || part == "org" || part == "gov" || part == "edu" || part == "ac" || part == "de" || part == "zh")
				return true;
		}
		return false;
	}

	public static bool VerifyEmailAddr(string EmailAddr)
	{
		if(EmailAddr == null || EmailAddr.Length < 4)
			return false;

		string[] sp	= EmailAddr.Split('@');
		if(sp.Length != 2)
			return false;
		
		string ahead = sp[0];
		string atail = sp[1];

		if(ahead.Length < 2)
			return false;
		if(atail.Length < 5)
			return false;
		if(!VerifyDomainName(atail))
			return false;

		return true;
	}

	/// <summary>
	/// Nearest-neighbour downscale. A bitmap that is not wider than the target is returned as the
	/// same instance, which ReadImages relies on when deciding what to dispose. Returns null on any
	/// error.
	/// </summary>
	public Bitmap ImageResize(Bitmap myBitmap, Int32 width, Int32 height)
	{
		try
		{
			if(myBitmap.Width <= width)
				return myBitmap;

			// A zero height keeps the aspect ratio: an 800x600 source at width 200 gives
			// 200/800*600 = 150.
			if(height == 0)
				height = (Int32)((double)width / (double)myBitmap.Width * myBitmap.Height);
			Bitmap nBitmap = new Bitmap(width, height, 
				System.Drawing.Imaging.PixelFormat.Format24bppRgb);

			double x_ratio	= (double)myBitmap.Width/(double)width;
			double y_ratio	= (double)myBitmap.Height/(double)height;
			// Here y walks the target's columns and x its rows. Each target pixel copies the
			// source pixel at the floored ratio position, so with ratios of 4 the target pixel
			// (10,5) takes the source pixel (40,20).
			for(Int32 y=0; y < nBitmap.Width; y++)
			{
				for(Int32 x=0; x < nBitmap.Height; x++)
				{
					Color pixelColor = myBitmap.GetPixel((Int32)Math.Floor(y*x_ratio), 
												(Int32)Math.Floor(x*y_ratio));
					nBitmap.SetPixel(y, x, pixelColor);
				}
			}
			return nBitmap;
		}
		catch(Exception ee)
		{
			DumpError(ee);
			return null;
		}
	}
	
	/// <summary>
	/// Reads one stored image and, when width &gt; 0, returns it resized to that width and
	/// re-encoded as JPEG. Type 1 or 405 reads ImagesLibrary, other types read images. The filter
	/// uses recordid and groupid when recordid &gt; 0, otherwise the image key and groupid when a
	/// key is given, otherwise imageid and type.
	/// </summary>
	public byte[] ReadImages(string Connection, string tablename, 
		int type, int imageid, int recordid, int groupid, string imagekey, int width)
	{
		try
		{
			byte[] readBuffer = null;
			// If no row is read, len keeps this starting value and readBuffer stays null.
			int len = 20000;

			StringBuilder whereClause = new StringBuilder();
			whereClause.Append("SELECT CreateTime, Bitmap FROM ");
			if(type == 1 || type == 405)
				whereClause.Append("ImagesLibrary");
			else
				whereClause.Append("images");
			whereClause.Append(" WHERE ");
			if(recordid > 0)
			{
				whereClause.Append("recordid=");
				whereClause.Append(recordid);
				whereClause.Append(" AND groupid=");
				whereClause.Append(groupid);
			}
			else if(imagekey != null && imagekey.Length > 0)
			{
				whereClause.Append("imagekey=@imagekey");
				whereClause.Append(" AND Groupid=");
				whereClause.Append(groupid);
			}
			else
			{
				whereClause.Append("imageid=");
				whereClause.Append(imageid);
				whereClause.Append(" AND type=");
				whereClause.Append(type);
			}

			using(SqlConnection m_DBConnection	= new SqlConnection(Connection))
			{
			SqlCommand m_DBCommand			= new SqlCommand(whereClause.ToString(), m_DBConnection);
			// The parameter is always added, even when the query text does not use it; a null key
			// is sent as an empty string.
			m_DBCommand.Parameters.AddWithValue("@imagekey", imagekey ?? "");

			m_DBConnection.Open();
			// SequentialAccess streams the columns, so they must be read in column order:
			// CreateTime (0) before Bitmap (1).
			using(SqlDataReader dbrd = m_DBCommand.ExecuteReader(CommandBehavior.SequentialAccess))
			{

			if (dbrd.Read())
			{
				DateTime m_CreateTime = dbrd.GetDateTime(0);
				// Passing a null buffer makes GetBytes return the field's length, which sizes the
				// buffer for the real read on the next line.
				len = (int)dbrd.GetBytes(1, 0, null, 0, 0);

				readBuffer = new byte[len];
				dbrd.GetBytes(1, 0, readBuffer, 0, len);
			}
			dbrd.Close();
			}
			m_DBConnection.Close();
			}

			// Results shorter than 10 bytes count as having no image.
			if(len < 10)
				return null;

			if(width > 0)
			{
				using(MemoryStream ms = new MemoryStream(readBuffer, 0, len))
				using(Bitmap resizeBitmap = new Bitmap(ms, false))
				{
					Bitmap bitmap = ImageResize(resizeBitmap, width, 0);
				
					if(bitmap != null)
					{
						try
						{
							using(System.IO.MemoryStream memStream = new System.IO.MemoryStream())
							{
								bitmap.Save(memStream, System.Drawing.Imaging.ImageFormat.Jpeg);
								return memStream.ToArray();
							}
						}
						finally
						{
							// ImageResize may hand back the source bitmap itself, which the using
							// block already disposes, so only a new bitmap is disposed here.
							if(bitmap != resizeBitmap)
								bitmap.Dispose();
						}
					}
				}
			}

			return readBuffer;
		}
		catch(Exception ee)
		{
			DumpError(ee);
		}
		return null;
	}

	public int RemoveImagesByStoredProcedure(string Connection, string StoredProcedure,
		int groupid, int type, int imageid, string imagekey)
	{
		BzObject objData = new BzObject(new ProcessHandle((WebPageLib)null, Connection));
		try
		{
			if(imagekey == null)
				imagekey = "";

			objData.AddInputParameter("@imageid", MSSQLDataTypes.INTDATA, 0, imageid);
			objData.AddInputParameter("@GroupID", MSSQLDataTypes.INTDATA, 0, groupid);
			objData.AddInputParameter("@type", MSSQLDataTypes.INTDATA, 0, type);
			objData.AddInputParameter("@ImageKey", MSSQLDataTypes.VARCHAR, 40, imagekey);
			objData.AddOutputParameter("@ReturnValue", MSSQLDataTypes.INTDATA, 0);

			objData.ExecuteStoreProcedure(StoredProcedure);
		}
		catch(Exception ex)
		{
			DumpError(ex);
		}
		finally
		{
			objData.Dispose();
		}
		return 0;
	}

	public int WriteImagesByStoredProcedure(string Connection, string StoredProcedure,
		int groupid, int type, int imageid, string imagekey,
		string imageTitle, string ExtName, byte[] imagedata)
	{
		BzObject objData = new BzObject(new ProcessHandle((WebPageLib)null, Connection));
		try
		{
			if(imagekey == null)
				imagekey = "";
			objData.AddInputParameter("@imageid", MSSQLDataTypes.INTDATA, 0, imageid);
			objData.AddInputParameter("@GroupID", MSSQLDataTypes.INTDATA, 0, groupid);
			objData.AddInputParameter("@type", MSSQLDataTypes.INTDATA, 0, type);
			objData.AddInputParameter("@Ext", MSSQLDataTypes.VARCHAR, 5, ExtName);
			objData.AddInputParameter("@ImageKey", MSSQLDataTypes.VARCHAR, 40, imagekey);
			
			// @ImageTitle is sent only on the center system, so only there does the procedure
			// receive a title.
			if(IsCenterSystem())
				objData.AddInputParameter("@ImageTitle", MSSQLDataTypes.VARCHAR, 80, imageTitle);

			objData.AddInputParameter("@ImageData", MSSQLDataTypes.VARBINARYMAX, 0, imagedata);

			DBParameter retp = objData.AddOutputParameter("@ReturnValue", MSSQLDataTypes.INTDATA, 0);
			objData.ExecuteStoreProcedure(StoredProcedure);
			return retp.GetValueInt();
		}
		catch(Exception ex)
		{
		    DumpError(ex);
		}
		finally
		{
		    objData.Dispose();
		}
		return 0;
	}

	/// <summary>
	/// Writes to the "images" table on the default connection with no title.
	/// </summary>
	public int WriteImages(int groupid, int type, int imageid, 
		string imagekey, string ExtName, byte[] imagedata)
	{
		return WriteImages(GetConnectionString(), "images", 
			groupid, type, imageid, imagekey, null, ExtName, imagedata);
	}

	public int WriteImages(string Connection, string tablename, int groupid, 
		int type, int imageid, string imagekey, 
		string imageTitle, string ExtName, byte[] imagedata)
	{
		// The procedure name is "Save" plus the table name, so "images" calls "Saveimages".
		return WriteImagesByStoredProcedure(Connection, "Save"+tablename, groupid, type, imageid, imagekey, 
										imageTitle, ExtName, imagedata);
	}

	/// <summary>
	/// Types 401, 402 and 410 read ImagesLibrary through the second connection string; other types
	/// read images on the default one. The filter priority matches ReadImages. Returns null if the
	/// read throws.
	/// </summary>
	public byte[] GetIamge(int type, int groupid, int recordid, string imagekey, int imageid)
	{
		BzObject objData;
		if(type == 401 || type == 402 || type == 410)
			objData = new BzObject(new ProcessHandle((WebPageLib)null, GetSecondConnectionString()));
		else
			objData = new BzObject(new ProcessHandle((WebPageLib)null, GetConnectionString()));

		try
		{
			StringBuilder whereClause = new StringBuilder();
		
			whereClause.Append("SELECT Bitmap FROM ");
			if(type == 401 || type == 402 || type == 410)
				whereClause.Append("ImagesLibrary");
			else
				whereClause.Append("images");
			whereClause.Append(" WHERE ");
			if(recordid > 0)
			{
				whereClause.Append("recordid=");
				whereClause.Append(recordid);
				whereClause.Append(" AND groupid=");
				whereClause.Append(groupid);
			}
			else if(imagekey != null && imagekey.Length > 0)
			{
				whereClause.Append("imagekey=N'");
				// Doubling quotes keeps the key inside the N'' literal: O'Neil becomes O''Neil.
				whereClause.Append(imagekey.Replace("'", "''"));
				whereClause.Append("'");
				whereClause.Append(" AND groupid=");
				whereClause.Append(groupid);
			}
			else
			{
				whereClause.Append("imageid=");
				whereClause.Append(imageid);
				whereClause.Append(" AND type=");
				whereClause.Append(type);
			}

			return objData.ReadImage(whereClause.ToString());
		}
		catch(Exception ee)
		{
			DataProcessorsBase.DumpError(ee, MethodInfo.GetCurrentMethod(), GetDefaultProcessHandle()); 
			return null;
		}
		finally
		{
			objData.Dispose();
		}
	}
	
	/// <summary>
	/// Fetches a URL and returns the body as UTF-8 text. A non-empty headerString is sent as a
	/// form-encoded POST body; otherwise the request uses the default method. Returns "Timeout!" on
	/// a timeout, or the text read so far ("" if none) on any other failure.
	/// </summary>
	public static string GetHtmlPage(string url, string headerString, string useragent, ref string sCookie)
	{
		String strret = "";
		try
		{
			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
			if(useragent != null)
				request.UserAgent = useragent;
			request.KeepAlive = false;

			// A non-null sCookie turns on session tracking: a non-empty value is sent as the
			// session cookie, and a null value sends no cookie and captures none.
			if(sCookie != null && sCookie.Length > 0)
				request.Headers.Add("Cookie", "ASP.NET_SessionId="+sCookie);

			if(headerString != null && headerString.Length > 0)
			{
				byte[]	bytes = Encoding.UTF8.GetBytes(headerString);
				request.ContentType		= "application/x-www-form-urlencoded";
				request.ContentLength	= bytes.Length;
				request.Method			= "POST";
			
				Stream newStream		= request.GetRequestStream();
				newStream.Write(bytes, 0, bytes.Length);
				newStream.Close();
			}
			
			using(HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{

			if(sCookie != null)
			{
				string strcook = response.Headers["Set-Cookie"];
				if(strcook != null && strcook.StartsWith("ASP.NET_SessionId="))
				{
					// 18 is the length of "ASP.NET_SessionId=": "ASP.NET_SessionId=abc; path=/"
					// stores "abc". A cookie with no ';' after the id leaves sCookie unchanged.
					int eol = strcook.IndexOf(";", 18);
					if(eol > 0)
						sCookie = strcook.Substring(18, eol-18);
				}
			}

			Stream myStream			= response.GetResponseStream();
			Encoding encode			= Encoding.GetEncoding("utf-8");
			StreamReader stmreadr 	= new StreamReader(myStream, encode );

			char[] readBuffer 			= new char[256];
			// Reads the body in 256-character chunks until Read returns 0 at the end of the
			// stream.
			int nbread				 	= stmreadr.Read(readBuffer, 0, 256);
			
			while (nbread > 0)
			{
				String str = new String(readBuffer, 0, nbread);
				strret += str;
				nbread = stmreadr.Read(readBuffer, 0, 256);
			}
			response.Close();
			stmreadr.Close();
			return strret;
			}
		}
		catch(WebException ex)
		{
			if(ex.Status == WebExceptionStatus.Timeout)
			{
				RuntimeInfoWriter.RuntimeReport("Timeout!");
				return "Timeout!";
			}
			else
				return strret;
		}
		catch(Exception ee)
		{
			DataProcessorsBase.DumpError(ee, new ProcessHandle((WebPageLib)null));
			return strret;
		}
	}

	/// <summary>
	/// Runs only when the base instance's server type is 0. It records the page and visit counters
	/// either through the CreateSiteStatisticsRecord procedure, when it exists, or by inserting
	/// SiteStatistics rows directly.
	/// </summary>
	public void CreateDefaultSiteStatistics(ProcessTracker Tracker)
	{
		if(DataProcessorsBase.BaseInstance.m_ServerType != 0)
			return;
			
		// Whether the procedure exists is looked up once and cached. If the lookup throws, the
		// value stays null, the method returns, and the next call looks again.
		if(!m_CreateSiteStatisticsRecord.HasValue)
		{
			BzObject DBConn	= new BzObject(GetDefaultProcessHandle());
			try
			{
				string strSQL	 = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[CreateSiteStatisticsRecord]') AND type in (N'P', N'PC')";
				DBConn.LoadData(strSQL);
				if(DBConn.EOF)
				{
					m_CreateSiteStatisticsRecord = new bool?(false);
				}
				else
				{
					m_CreateSiteStatisticsRecord = new bool?(true);
				}
			}
			catch(Exception ee)
			{
				DumpError(ee);
				return;
			}
			finally
			{
				DBConn.Dispose();
			}
		}
		
		if(m_CreateSiteStatisticsRecord.Value)
		{
			BzObject.SQLExecute("exec CreateSiteStatisticsRecord @SiteID={0}, @PagesCount={1}, @VisitCount={2}",
				m_AppID, WebPageLib.m_TotalPagesCount, m_VisitCount);
		}
		else
		{
			// The fallback reads the newest row for this site to decide whether a new row is due.
			string strSQL	 = "SELECT top 1 createtime,PagesCount FROM SiteStatistics WITH(NOLOCK) WHERE SiteID="+m_AppID.ToString()+" ORDER BY RECORDID DESC";
			using(BzObject DBConn	= new BzObject(GetDefaultProcessHandle()))
			{	
				FormDataList lastRow = DBConn.GetQueryFirstResult(strSQL);
				if(lastRow != null) 
				{
					DateTime ltime = lastRow.ValueDateTime("createtime");
					// No row is written while the stored count is above the current in-memory
					// total.
					if(lastRow.ValueUInt64("PagesCount") > WebPageLib.m_TotalPagesCount)
					{
						return;
					}
					
					// Rows are at least 20 minutes apart.
					if((DateTime.Now-ltime).TotalMinutes < 20)
						return;
				}
				
				RuntimeInfoWriter.RuntimeReport("CreateDefaultSiteStatistics set m_LastUpdatePagesCount={0}, old={1}, Difference: {2}",
 					WebPageLib.m_TotalPagesCount, m_LastUpdatePagesCount, WebPageLib.m_TotalPagesCount-m_LastUpdatePagesCount);
				
				DBConn.AddItem("SiteID", m_AppID);
				DBConn.AddItem("PagesCount", WebPageLib.m_TotalPagesCount);
				DBConn.AddItem("VisitCount", m_VisitCount);
				DBConn.AddDateTimeItem("createtime", DateTime.Now);
				
				if(DBConn.Insert("SiteStatistics") > 0) 
				{
					CreateRuntimeEvent(EVENTCATEGORY.SCHEDULEDPROCESS, "CreateStatistics", 1002, (WebPageLib.m_TotalPagesCount-m_LastUpdatePagesCount).ToString(),
						"CreateDefaultSiteStatistics set m_LastUpdatePagesCount={0}, old={1}, Difference: {2}",
 						WebPageLib.m_TotalPagesCount,
 						m_LastUpdatePagesCount,
 						WebPageLib.m_TotalPagesCount-m_LastUpdatePagesCount);
 						
					// Moves the baseline only after a successful insert, so the next difference
					// counts from this row: a baseline of 1000 and a total of 1500 log 500, then
					// the baseline becomes 1500.
					m_LastUpdatePagesCount = WebPageLib.m_TotalPagesCount;
				}
			}
		}
	}

	/// <summary>
	/// A record exists when the lookup returns a positive RecordID.
	/// </summary>
	public bool IsBibIDExists(int bibid)
	{
		string strSQL	 = "SELECT RecordID FROM dbo.[Bibliographics] WITH(NOLOCK) WHERE RecordID="+bibid.ToString();
		return (GetSingleColumnDataInt(strSQL) > 0);
	}

	public virtual string ErrorRedircetPage()
	{
		return "default.aspx";
	}
	
	/// <summary>
	/// Does nothing when a photo URL is configured. A path containing a backslash gets its
	/// thumbnail in a "Thumbnail" folder beside it (C:\a\b.jpg gives C:\a\Thumbnail\b.jpg). A bare
	/// name is resolved under m_RootDir\Album, with its thumbnail in Album\Thumbnail. Always
	/// returns true.
	/// </summary>
	public bool CheckImageThumbnail(string imagename, bool force)
	{
		if(m_PhotoURL != null && m_PhotoURL.Length > 1)
		{
			return true;
		}

		string ThumbPath;
		int len = imagename.LastIndexOf("\\");
		if(len >= 0)
		{
			ThumbPath = imagename.Substring(0, len+1)+"Thumbnail\\"+imagename.Substring(len+1);
		}
		else
		{
			ThumbPath = Path.Combine(m_RootDir, "Album", "Thumbnail", imagename);
			imagename = Path.Combine(m_RootDir, "Album", imagename);
		}
				
		// Without force, a thumbnail is built only when it is missing and the source exists, at
		// 120 pixels wide with a proportional height.
		if(force || (!File.Exists(ThumbPath) && File.Exists(imagename)))
		{
			GetImgaeThumbnail(imagename, ThumbPath, 120, 0);
		}			
		return true;
	}
			
	/// <summary>
	/// Takes the text after the first "Album/" up to the next double quote, so src="Album/p1.jpg"
	/// yields "p1.jpg", and makes sure its thumbnail exists. Returns "" when there is no such
	/// reference.
	/// </summary>
	public string GetMessageThumbnail(string MessageText, int recid)
	{
		string imagename = "";
		int p1 = MessageText.IndexOf("Album/");
		if(p1 >= 0)
		{
			p1 += 6;
			int p2 = MessageText.IndexOf("\"", p1);
			if(p2 > 0)
			{
				imagename = MessageText.Substring(p1, p2-p1);
				CheckImageThumbnail(imagename, false);
			}
		}
		return imagename;
	}
			
	/// <summary>
	/// Supplied as the abort callback for GetThumbnailImage; returning false means thumbnail
	/// creation is never cancelled.
	/// </summary>
	public bool ThumbnailCallback()
	{
		return false;
	}

	/// <summary>
	/// Saves a JPEG thumbnail of the file at the given width, with a proportional height when
	/// height is 0. Returns false without writing when the source is not wider than the target, or
	/// when an error occurs.
	/// </summary>
	public bool GetImgaeThumbnail(string orgname, string targetname, Int32 width, Int32 height)
	{
		bool blret = false;

		try
		{
			System.Drawing.Image.GetThumbnailImageAbort callb;
			callb = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);

			using(Bitmap bmp = new Bitmap(orgname))
			{
			if(bmp.Width <= width)
				return false;

			if(height == 0)
				height = (Int32)((double)width / (double)bmp.Width * bmp.Height);
							
			using(Image bmap = bmp.GetThumbnailImage(width, height, callb, IntPtr.Zero))
				bmap.Save(targetname, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			
			blret = true;
		}
		catch(Exception ee)
		{
			DataProcessorsBase.DumpError(ee);
		}
		return blret;
	}

	/// <summary>
	/// Same nearest-neighbour scaling as the Bitmap overload, but reads the source from a file and
	/// saves the result to targetname as JPEG. Returns false when the source is not wider than the
	/// target or on any error.
	/// </summary>
	public bool ImageResize(string orgname, string targetname, Int32 width, Int32 height)
	{
		bool blret = false;

		try
		{
			using(Bitmap bmp = new Bitmap(orgname))
			{
			if(bmp.Width <= width)
				return false;

			if(height == 0)
				height = (Int32)((double)width / (double)bmp.Width * bmp.Height);
			using(Bitmap nBitmap = new Bitmap(width, height, 
				System.Drawing.Imaging.PixelFormat.Format24bppRgb))
			{

			double x_ratio	= (double)bmp.Width/(double)width;
			double y_ratio	= (double)bmp.Height/(double)height;
			for(Int32 y=0; y < nBitmap.Width; y++)
			{
				for(Int32 x=0; x < nBitmap.Height; x++)
				{
					Color pixelColor = bmp.GetPixel((Int32)Math.Floor(y*x_ratio), 
												(Int32)Math.Floor(x*y_ratio));
					nBitmap.SetPixel(y, x, pixelColor);
				}
			}
			nBitmap.Save(targetname, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			}
			blret = true;
		}
		catch(Exception ee)
		{
			DataProcessorsBase.DumpError(ee);
		}
		return blret;
	}

	/// <summary>
	/// Runs the command through cmd.exe /C and polls every 10 seconds for up to 30 minutes. The
	/// process is not stopped when that limit passes. Returns "" unless starting it raised one of
	/// the two handled Win32 errors, in which case a message about the path or permission is
	/// returned.
	/// </summary>
	public static string ExternalCommand(string command)
	{
		Process myProcess=null;
		StringBuilder ss = new StringBuilder();

		try
		{
			ProcessStartInfo myProcessStartInfo = new ProcessStartInfo();
			myProcessStartInfo.FileName = "cmd.exe";
			myProcessStartInfo.Arguments = "/C "+ command;
			myProcessStartInfo.UseShellExecute = false;
			myProcessStartInfo.RedirectStandardOutput = false;
            myProcess = Process.Start(myProcessStartInfo);

			DateTime tstart = DateTime.Now;
			while(myProcess.HasExited == false && tstart.AddMinutes(30) > DateTime.Now)
			{
				Thread.Sleep(10000);
			}
		}
		catch(Win32Exception ex)
		{
			if(ex.NativeErrorCode == 2)
			{
				ss.Append(ex.Message + ". Check the path.");
			}
			else if(ex.NativeErrorCode == 5)
			{
				ss.Append(ex.Message + ". You do not have permission to print this file.");
			}
		}
	  
		return ss.ToString();
	}
			
	/// <summary>
	/// Reverses DataEncrypting with the same starting key. Each byte is reduced by the previous
	/// cipher byte, which must be saved before it is overwritten.
	/// </summary>
	public void DataDecrypting(ref byte[] buffer, int encrypt)
	{
		encrypt %= 256;
		for(int i=0; i < buffer.Length; i++)
		{
			byte oldcode		= buffer[i];
			// Byte arithmetic wraps modulo 256. With key 300 (reduced to 44), the bytes [54,74]
			// become [10,20]: 54-44=10, then 74-54=20.
			buffer[i] 			-= (byte)encrypt;
			encrypt				 = oldcode;
		}
	}
			
	/// <summary>
	/// Adds the key, reduced modulo 256, to the first byte, and each later byte is increased by the
	/// previous encrypted byte. With key 300, [10,20] becomes [54,74].
	/// </summary>
	public void DataEncrypting(ref byte[] buffer, int encrypt)
	{
		encrypt %= 256;
		for(int i=0; i < buffer.Length; i++)
		{
			buffer[i] 			+= (byte)encrypt;
			encrypt				 = buffer[i];
		}
	}

	public void RecordExport(string table, int recid)
	{
		BzObject DBConn	= new BzObject(GetDefaultProcessHandle());
		// The folder is concatenated onto m_RootDir directly, so m_RootDir needs a trailing
		// separator for the path to land inside it.
		DBConn.Export(m_RootDir+"Data\\XML\\", table, recid);
		DBConn.Dispose();
	}
			
	public void RecordImport(string table, int recid)
	{
		BzObject DBConn	= new BzObject(GetDefaultProcessHandle());
		DBConn.Import(m_RootDir+"Data\\XML\\", table, recid);
		DBConn.Dispose();
	}

	/// <summary>
	/// Returns false when no XML text is stored for the group and type. Otherwise it fills itemlist
	/// from the XML and sets its RecordID to the group id.
	/// </summary>
	public bool LoadXMLDataset(FormDataList itemlist, int groupid, int datatype)
	{
		string strSQL	 = "SELECT XMLText FROM XMLTextData WHERE GroupID="+groupid.ToString()+" AND datatype="+datatype.ToString();
		string XMLText = GetSingleColumnDataString(strSQL);
		if(XMLText.Length == 0)
			return false;
		
		itemlist.FromXML(XMLText);
		itemlist.RecordID = groupid;
		return true;
	}
	
	public void SaveXMLDataset(FormDataList itemlist, int groupid, int datatype)
	{
		string XMLText = itemlist.ToXML("ITEMLIST");
		BzObject.SaveXMLTextData(XMLText, groupid, datatype);
	}
	
	public void SaveProcessLog(int GroupID, int itemcount, int tsp, string strProcessName, string strMessage)
	{
		// Logging is skipped entirely when no log database connection is configured, and insert
		// failures are swallowed.
		if(string.IsNullOrEmpty(m_LogDBConnection))
		{
			return;
		}
		
		try
		{
			BzObject objData = new BzObject(new ProcessHandle((WebPageLib)null, GetLogDBConnectionString()));
			objData.AddItem("AppName", m_AppName);
			objData.AddItem("ProcessName", strProcessName);
			objData.AddItem("GroupID", GroupID);
			
			objData.AddItem("ItemCount", itemcount);
			objData.AddItem("TimeSpan", tsp);

			objData.AddItem("ProcessInfo", strMessage);

			objData.AddDateTimeItem("CreateTime", DateTime.Now);
			objData.Insert("ProcessLogs");
			
			objData.Dispose();
		}
		catch(Exception ee)
		{
		}
	}

	public virtual string GetCurrentDataVersionInfo()
	{
		return "";
	}

	public virtual bool IsSystemDatabaseEmpty()
	{
		return false;
	}

	public virtual bool IsNeedSyatemInstall()
	{
		return false;
	}

	public bool NeedSyatemInstall
	{
		get
		{
			return IsNeedSyatemInstall();
		}
	}

	public virtual int GetGroupRecordID(string name)
	{
		return 0;
	}

	public virtual string GetDefaultSecurityString()
	{
		return "";
	}

	/// <summary>
	/// Parses the version text once and caches it; a negative m_VersionInfo means it has not been
	/// computed yet.
	/// </summary>
	public int GetCurrentVersionNumber()
	{
		if(m_VersionInfo < 0)
			m_VersionInfo = (int)Utils.GetNumberValue(GetCurrentDataVersionInfo());
		return m_VersionInfo;
	}

	public string HomeURL
	{
		get
		{
			return m_SiteHomeURL;
		}
	}
	
	public string WeChatHomeURL
	{
		get
		{
			return m_WeChatStartURL;
		}
	}

	public string DefaultHomePage
	{
		get
		{
			return HomeURL + m_DefaultPage;
		}
	}
	
	public string PortalUrl
	{
		get
		{
			return HomeURL + m_PortalUrl;
		}
	}
	
	public GMSModule GetUserProfileModule()
	{
		// Falls back to the "UserProfile" module when the configured name is not in the global
		// list.
		GMSModule module = m_GlobalModuleList[m_UserProfileModuleNme];
		if(module == null)
			module = m_GlobalModuleList["UserProfile"];
		
		return module;
	}

	/// <summary>
	/// Ignores values that are not four dot-separated parts. Otherwise it stores the address in
	/// memory and persists it encrypted, and GetDeveloperIPAddress decrypts it with the same key.
	/// </summary>
	public void SetDeveloperIPAddress(string myIPAddress)
	{
		if(string.IsNullOrEmpty(myIPAddress))
			return;
		if(myIPAddress.Split('.').Length != 4)
			return;
		
		DEVELOPERIPADDRESS2 = myIPAddress;
		
		string encryptstr = Utils.Encrypt(myIPAddress, "peltano");
		SaveStateData(0, "DeveloperIPAddress", encryptstr);
		RequestHistory.RuntimeLogging("SetDeveloperIPAddress: {0}", myIPAddress);
	}

	public void GetDeveloperIPAddress()
	{
		try
		{
			string ipstr = Utils.Decrypt(ReadStateData(0, "DeveloperIPAddress"), "peltano");
			if(string.IsNullOrEmpty(ipstr))
				return;
			if(ipstr.Split('.').Length != 4)
				return;
			
			DEVELOPERIPADDRESS2 = ipstr;
			Utils.SystemMessage("GetDeveloperIPAddress: {0}", ipstr);
		}
		catch(Exception ee1)
		{
		}
	}
	
	/// <summary>
	/// Zero is ignored. Values of 1 or 2 are persisted, but GetMaxUnfinishedRequested ignores
	/// anything below 3, so they do not survive a reload.
	/// </summary>
	public void SetMaxUnfinishedRequested(int setvalue)
	{
		if(setvalue == 0)
			return;
			
		MAXUNFINISHEDREQUESTED = setvalue;
		SaveStateData(0, "MaxUnfinishedRequested", setvalue.ToString());
		RequestHistory.RuntimeLogging("SetMaxUnfinishedRequested: {0}", setvalue.ToString());
	}

	public void GetMaxUnfinishedRequested()
	{
		try
		{
			int retvalue = Utils.GetObjectIntegerValue(ReadStateData(0, "MaxUnfinishedRequested"));
			if(retvalue < 3)
				return;
			MAXUNFINISHEDREQUESTED = retvalue;
			RequestHistory.RuntimeLogging("GetMaxUnfinishedRequested: {0}", retvalue.ToString());
		}
		catch(Exception ee1)
		{
		}
	}
	
	public virtual bool PageContentCacheBuilder(PageContentData objPage)
	{
		return true;
	}

	public void CleanPageContentCache()
	{
		m_PageContentCache.RemoveAllCache();
	}

	public virtual int GetRemoteWechatUserIDByOpenID(string OpenID)
	{
		return -1;
	}
	
	public virtual bool WechatTokenRemoteBuilder(WechatToken objCache, int LibraryID)
	{
		return false;
	}
		
	public virtual bool JSApiTicketRemoteBuilder(JSApiTicket objCache, int LibraryID)
	{
		return false;
	}
	
	public virtual WechatSetting DefaultWechatSetting
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Each pass bumps m_RefreshState, then runs the health checks and the hourly and general
	/// background work in order. Test data is generated only on the center system with the flag
	/// set. SQL block checks and cache refresh run only on an installed, non-lite system; any
	/// exception is logged and the pass ends.
	/// </summary>
	public void BackgroundMainThread(ProcessTracker Tracker)
	{
		try
		{
			m_RefreshState++;

			ServiceHealthCheck(Tracker);
			BackgroundHourlyProcess(Tracker);
			BackgroundProcess(Tracker);

			SystemHealthCheck();

			if(IsCenterSystem() && SYSFLAG_GENERATETESTDATA)
			{
				AutoGenerateTestData(Tracker);
			}

			if(m_SystemNeedInstall == false && !m_Application.IsCSLNLiteSystem())
			{
				// SQL block checks run on every 2-minute event while blocks were seen, and
				// otherwise on the 5-minute event.
				if(Tracker.IsXMinuteEvent(2) && m_SQLBlockCount > 0)
					CheckSQLSysBlockPocesses(Tracker);
				else if(Tracker.IsXMinuteEvent(5) == true)
					CheckSQLSysBlockPocesses(Tracker);

				if(Tracker.IsXMinuteEvent(1) == true)
					GlobalCacheRefresh(Tracker);
			}
		}
		catch(Exception ee)
		{
			DataProcessorsBase.DumpError(ee);
		}
	}
	
	public virtual void AutoGenerateTestData(ProcessTracker Tracker)
	{
	}
	
	/// <summary>
	/// Resets ServiceHealthMessage and appends a note for each stale timer: background scan or
	/// queue scan idle for over 30 minutes, or the statistics scan over 24 hours when DB update
	/// processing is on. An empty message means none of the checks tripped.
	/// </summary>
	public virtual void ServiceHealthCheck(ProcessTracker Tracker)
	{
		try
		{
			ServiceHealthMessage = "";
			StringBuilder msg = new StringBuilder();
			if(m_LastBackgroundSacnTime != null && m_LastBackgroundSacnTime.ElapsedMinutes > 30)
			{
				msg.Append("m_LastBackgroundSacnTime.ElapsedMinutes > 30 <br>");
				ServiceHealthMessage += "m_LastBackgroundSacnTime.ElapsedMinutes > 30, ";
			}
			if(m_LastScanProcessQueueTime != null && m_LastScanProcessQueueTime.ElapsedMinutes > 30)
			{
				msg.Append("m_LastScanProcessQueueTime.ElapsedMinutes > 30 <br>");
				ServiceHealthMessage += "m_LastScanProcessQueueTime.ElapsedMinutes > 30, ";
			}
			if(SYSFLAG_PROCESSDBUPDATE && m_StatisticsScanTime != null && m_StatisticsScanTime.ElapsedHours > 24)
			{
				msg.Append("m_StatisticsScanTime.ElapsedHours > 24 <br>");
				ServiceHealthMessage += "m_StatisticsScanTime.ElapsedHours > 24, ";
			}
		}
		catch(Exception ee)
		{
			DataProcessorsBase.DumpError(ee);
		}
	}
}
}
