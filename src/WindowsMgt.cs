/*
 * Wraps Win32 calls that manage the local machine: reading the current thread id, enabling the
 * shutdown privilege on the process token and asking the system to exit Windows, and finding a
 * window by title to bring it to the foreground. RebootWindows is the public entry to the exit
 * path and passes the reboot flag to DoExitWin. A separate route calls the Shutdown method of an
 * operating-system instance through System.Management.
 */
using System;
using System.Runtime.InteropServices;

namespace MelraBex
{
	/// <summary>
	/// WMI API
	/// </summary>
	/// 
	public class WindowsMgt
	{
		// Windows API DLLImport
		[DllImport("Kernel32", EntryPoint="GetCurrentThreadId", ExactSpelling=true)]
		public static extern Int32 GetCurrentWin32ThreadId(); 
		/// <summary>
		/// Pack=1 gives the layout of a TOKEN_PRIVILEGES with one LUID_AND_ATTRIBUTES: a count, the
		/// 64-bit LUID and its attribute flags, 16 bytes with no padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		internal struct TokPriv1Luid
		{
			public int Count;
			public long Luid;
			public int Attr;
		}
		internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
		internal const int TOKEN_QUERY = 0x00000008;
		internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
		internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
		/// <summary>
		/// Exit options for ExitWindowsEx can be combined with OR, so EWX_REBOOT | EWX_FORCE is 6.
		/// </summary>
		internal const int EWX_LOGOFF = 0x00000000;
		internal const int EWX_SHUTDOWN = 0x00000001;
		internal const int EWX_REBOOT = 0x00000002;
		internal const int EWX_FORCE = 0x00000004;
		internal const int EWX_POWEROFF = 0x00000008;
		internal const int EWX_FORCEIFHUNG = 0x00000010;

		[DllImport("kernel32.dll", ExactSpelling=true)]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport("advapi32.dll", ExactSpelling=true, SetLastError=true)]
		internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok) ;

		[DllImport("advapi32.dll", SetLastError=true)]
		internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid) ;

		[DllImport("advapi32.dll", ExactSpelling=true, SetLastError=true)]
		internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, 
			ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen) ;

		[DllImport("user32.dll", ExactSpelling=true, SetLastError=true)]
		internal static extern bool ExitWindowsEx(int flg, int rea);

		[DllImport("user32.dll")]
		public static extern int SetForegroundWindow(int hWnd);

		[DllImport("user32.dll")]
		public static extern int FindWindow(string lpClassName,string lpWindowName);

		/// <summary>
		/// The order is required: open the process token with adjust and query rights, look up the
		/// shutdown privilege's LUID, enable it on the token, and only then call ExitWindowsEx,
		/// which fails without that privilege. Results are logged rather than acted on, so a failed
		/// step does not stop the next one.
		/// </summary>
		private static void DoExitWin(int flg)
		{
		
			IntPtr htok = IntPtr.Zero;
			bool ok;
			TokPriv1Luid tp;
			IntPtr hproc = WindowsMgt.GetCurrentProcess();
			
			ok=WindowsMgt.OpenProcessToken(hproc, WindowsMgt.TOKEN_ADJUST_PRIVILEGES|WindowsMgt.TOKEN_QUERY, ref htok);
			// Count 1 tells AdjustTokenPrivileges that the struct holds one privilege; the lookup
			// below fills in Luid.
			tp.Count = 1 ;
			tp.Luid = 0 ;
			tp.Attr = WindowsMgt.SE_PRIVILEGE_ENABLED ;
			ok=WindowsMgt.LookupPrivilegeValue(null, WindowsMgt.SE_SHUTDOWN_NAME, ref tp.Luid ) ;
            RuntimeInfoWriter.RuntimeReport("DoExitWin LookupPrivilegeValue={0}", ok);
			// False keeps other privileges as they are, and the zero length with null pointers
			// asks for no previous state.
			ok=WindowsMgt.AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            RuntimeInfoWriter.RuntimeReport("DoExitWin AdjustTokenPrivileges={0}", ok);
			// The second argument is the shutdown reason; 0 passes none.
			ok=WindowsMgt.ExitWindowsEx(flg, 0) ;
            RuntimeInfoWriter.RuntimeReport("DoExitWin ExitWindowsEx={0}", ok);
		}
		void Shutdown()
        {
			// Binds to a Win32_OperatingSystem instance by its full key on the named server and
			// invokes its Shutdown method with privileges enabled on the scope; the earlier
			// EnablePrivileges setting is restored only if the call returns without throwing.
			System.Management.ManagementPath path = new System.Management.ManagementPath();
			path.Server = "yourpcname";
			path.NamespacePath = @"root\CIMV2";     
			path.RelativePath = "Win32_OperatingSystem.Name=\"Microsoft Windows 2000 Professional|C:\\\\WINNT|\\\\Device\\\\Harddisk0\\\\Partition1\"";
			System.Management.ManagementObject m = new System.Management.ManagementObject(path);
			System.Management.ManagementBaseObject obj = null;
			bool enablepri = m.Scope.Options.EnablePrivileges;
			m.Scope.Options.EnablePrivileges = true;
			m.InvokeMethod("Shutdown", obj, null);
			m.Scope.Options.EnablePrivileges = enablepri;
		}
		// Reboot local windows
		public static void RebootWindows()
		{
			DoExitWin(EWX_REBOOT);
		}

		public static int SetFocus(string strTitle)
		{
			// FindWindow matches a top-level window by exact title with any class; the handle is
			// returned, or 0 when nothing matches, and the window is brought forward only when
			// found.
			int hWnd = FindWindow(null, strTitle);
			if(hWnd!=0)
			{
				SetForegroundWindow(hWnd);
			}
			return hWnd;
		}
		public static void KeyStrokes(string strTitle, string strKeyVal, int intCount)
		{
			try
			{
				// Calls SetFocus for the titled window intCount times and discards each handle; a
				// zero or negative count does nothing, and any exception is swallowed.
				for(int i=0; i<intCount; i++)
				{
					int hWnd = SetFocus(strTitle);
				}
			}
			catch(Exception)
			{
			}
		}
	}
}
