/*
 * Three plain data holders with public fields and no behavior: an emoticon's identifier and name,
 * a titled message with two integers, and four access counters.
 */
namespace MelraBex
{
    public class Emoticon
    {
        public string m_ID;
        public string m_Name;

        public Emoticon()
        {
        }
    }

    public class ShortMessage
    {
        public int m_Type;
        public int m_DispCount;
        public string m_Title;

        /// <summary>
        /// Note the argument order: t fills m_Type and cn fills m_DispCount.
        /// </summary>
        public ShortMessage(string Title, int t, int cn)
        {
            m_DispCount = cn;
            m_Title = Title;
            m_Type = t;
        }
    }
    
    public class AccessStatistic
    {
        public int m_LastMonthCount;
        public int m_MonthStartCount;
        public int m_DayStartCount;
        public int m_YearStartCount;
        public AccessStatistic()
        {
        }
    }
}
