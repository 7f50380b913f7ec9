/*
 * Sets the operating system clock from a DateTime through the native SetSystemTime call, which
 * expects UTC. The value is converted to universal time and its fields are copied into a struct
 * with the native SYSTEMTIME layout. A false return from the native call becomes a Win32Exception
 * that carries the last error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace MelraBex
{
    /// <summary>
    /// Change System DateTime
    /// </summary>
    public class TimeSetter
    {
        /// <summary>
        /// Sequential layout keeps the eight ushort fields in the order and size that the native
        /// SYSTEMTIME expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        protected struct SystemTime
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        [DllImport("kernel32.dll", EntryPoint="SetSystemTime", SetLastError = true)]
        protected static extern bool SetSystemTime(ref SystemTime systemTime);

        public static void SetSystemTime(DateTime dt)
        {
            SystemTime st;
            // A local time is shifted to UTC before the fields are copied, so 10:00 local at UTC+2
            // becomes 08:00; a value whose Kind is already Utc stays unchanged.
            dt = dt.ToUniversalTime();
            st.wYear = (ushort)dt.Year; 
            st.wMonth = (ushort)dt.Month; 
            // DayOfWeek casts Sunday to 0 through Saturday to 6, the same numbering as the native
            // field.
            st.wDayOfWeek = (ushort)dt.DayOfWeek;
            st.wDay = (ushort)dt.Day;
            st.wHour = (ushort)dt.Hour;
            st.wMinute = (ushort)dt.Minute;
            st.wSecond = (ushort)dt.Second;
            st.wMilliseconds = (ushort)dt.Millisecond;
            if (!SetSystemTime(ref st))
            {
                // The import sets SetLastError, which is what lets GetLastWin32Error read the
                // native failure code here.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
