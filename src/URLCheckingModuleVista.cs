/*
 * An ASP.NET HTTP module that, at the start of each request, splits the app-relative path into its
 * first folder and the remainder. Folders listed in SystemFolderList get html, css, js, ico, gif
 * and jpg files streamed straight from the application root before the response is ended, and
 * other requests under them pass on untouched. For any other folder the same file types are served
 * from the remainder path; otherwise the folder name goes into Context.Items["FolderName"] and the
 * request is rewritten to the remainder under the application path.
 */
using System;

using System.Web;
using System.Web.UI;
using System.IO;
using System.ServiceModel;

namespace MelraBex
{
	public class URLCheckingModuleVista : IHttpModule
	{
		#region IHttpModule Members

		public String ModuleName
		{
			get	{ return "URLChecking";}
		}

		/// <summary>
		/// Static and shared by every module instance; only whether a key is present is checked
		/// here, and the values are not read in this class.
		/// </summary>
		public static System.Collections.Specialized.NameValueCollection  SystemFolderList;

		// In the Init function, register for HttpApplication 
		// events by adding your handlers.
		public void Init(HttpApplication context)
		{
			// Built only by the first Init to find it null; every Init still hooks BeginRequest.
			if(SystemFolderList == null)
			{
				System.Collections.Specialized.NameValueCollection list = new System.Collections.Specialized.NameValueCollection();
				list.Add("images", "system");
				list.Add("selfservices", "folder");
				list.Add("ui", "folder");

				list.Add("data", "system");
				list.Add("home", "folder");
				list.Add("clients", "folder");
				list.Add("photos", "system");
				list.Add("management", "internal");
				list.Add("internal", "internal");
				list.Add("ads", "folder");
				list.Add("portal", "folder");
				list.Add("gms", "folder");
				list.Add("rating", "folder");
				list.Add("rda", "system");
				list.Add("reports", "folder");
				list.Add("rfid", "folder");
				list.Add("upload", "folder");
				SystemFolderList = list;
			}
			context.BeginRequest +=new EventHandler(ApplicationBeginRequest);
		}
		

		private void ApplicationBeginRequest(Object sender, EventArgs e)
		{
			try
			{
				HttpApplication app    = (HttpApplication) sender;
				HttpContext     context   = HttpContext.Current;
				HttpRequest     request   = context.Request;

				String ext = Path.GetExtension(request.FilePath).ToLower();

				// Drops the leading "~/": "~/home/list.aspx" gives dirname "home" and scriptpath
				// "list.aspx", while "~/home" with no slash or extension gives scriptpath
				// "default.aspx".
				string filepath = request.AppRelativeCurrentExecutionFilePath.Substring(2);
				string scriptpath;
				string dirname;
				int n = filepath.IndexOf("/");
				if (n < 0)
				{
					if (!String.IsNullOrEmpty(ext))
					{
						return;
					}
					dirname = filepath;
					scriptpath = "default.aspx";
				}
				else
				{
					dirname = filepath.Substring(0, n);
					scriptpath = filepath.Substring(n + 1);
					if (ext == null || ext.Length == 0)
					{
						// A folder path gets default.aspx: "~/home/sub/" gives "sub/default.aspx",
						// and "~/home/" gives "default.aspx".
						scriptpath += (scriptpath.Length > 0 && !scriptpath.EndsWith("/") ? "/" : "") + "default.aspx";
					}
				}

				// Lookup by folder name in a NameValueCollection, which by default ignores case.
				if(SystemFolderList[dirname] != null)
				{
					if (ext == ".html" || ext == ".htm")
					{
						SendFile(filepath, context.Response);
						context.Response.End();
					}
					else if (ext == ".css" || ext == ".js")
					{
						context.Response.ContentType = ext == ".css" ? "text/css" : "text/javascript";
						SendFile(filepath, context.Response);
						context.Response.End();
					}
					else if (ext == ".ico")
					{
						context.Response.ContentType = "image/x-icon";
						SendFile(filepath, context.Response);
						context.Response.End();
					}
					else if (ext == ".gif")
					{
						context.Response.ContentType = "image/gif";
						SendFile(filepath, context.Response);
						context.Response.End();
					}
					else if (ext == ".jpg")
					{
						context.Response.ContentType = "image/pjpeg"; 
						SendFile(filepath, context.Response);
						context.Response.End();
					}
					return;
				}

				// Serves from scriptpath, so "~/home/css/a.css" is read from root\css\a.css; when
				// a file is sent, Response.End stops the rest of this handler.
				SendNoneProgramFile(context, ext, scriptpath);

				app.Context.Items.Add("FolderName", dirname);
				// With ApplicationPath "/app", "~/home/list.aspx" is rewritten to
				// "/app/list.aspx".
				context.RewritePath(request.ApplicationPath + "/" + scriptpath);
			}
			catch
			{
			}
		}

		public void SendNoneProgramFile(HttpContext context, string ext, string newpath)
		{
			if (ext == ".html" || ext == ".htm")
			{
				SendFile(newpath, context.Response);
				context.Response.End();
			}
			else if (ext == ".css" || ext == ".js")
			{
				context.Response.ContentType = ext == ".css" ? "text/css" : "text/javascript";
				SendFile(newpath, context.Response);
				context.Response.End();
			}
			else if (ext == ".ico")
			{
				context.Response.ContentType = "image/x-icon";
				SendFile(newpath, context.Response);
				context.Response.End();
			}
			else if (ext == ".gif")
			{
				context.Response.ContentType = "image/gif";
				SendFile(newpath, context.Response);
				context.Response.End();
			}
			else if (ext == ".jpg")
			{
				context.Response.ContentType = "image/pjpeg"; 
				SendFile(newpath, context.Response);
				context.Response.End();
			}
		}

		public void Dispose()
		{
		}
		#endregion


		private void SendFile(string filename, HttpResponse response)
		{
			FileStream fs = null;
			BinaryReader r = null;        

			// m_RootDir is joined to the path directly, with no separator added between them.
			string FileName = ActiveUserList.m_Application.m_RootDir + filename.Replace("/", "\\");
			long fileSize    = 0;

			try
			{
				if (!IsUnderRootDir(ActiveUserList.m_Application.m_RootDir, FileName))
				{
					return;
				}

				fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				fileSize = fs.Length;

				// An empty file writes nothing and leaves the status unchanged.
				if(fileSize < 1L)
				{
					return;
				}

				int sLen = (int) fileSize;
				r = new BinaryReader(fs);

				byte[] b = r.ReadBytes(sLen);
				if (b.Length == 0)
					return;

				response.BinaryWrite(b);
			}
			catch(FileNotFoundException)
			{			
				// Only a missing file sets 404; other exceptions pass to the caller after the
				// streams are closed.
				response.StatusCode = 404;
			}
			finally
			{
				if (r != null) r.Close();
				if (fs != null) fs.Close();
			}
		}

		private static bool IsUnderRootDir(string rootDir, string fileName)
		{
			// Both paths are resolved to full form; a trailing separator is added only when
			// rootDir was empty or already ended in a slash, and the match is a case-insensitive
			// prefix test.
			string basePath = Path.GetFullPath(String.IsNullOrEmpty(rootDir) ? "." : rootDir);
			if (String.IsNullOrEmpty(rootDir) || rootDir.EndsWith("\\") || rootDir.EndsWith("/"))
			{
				if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
					basePath += Path.DirectorySeparatorChar;
			}
			string fullName = Path.GetFullPath(fileName);
			return fullName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}
	}
}
