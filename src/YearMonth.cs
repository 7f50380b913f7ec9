/*
 * Packs a year and month into one integer, year*100+month, where month 0 means the whole year, and
 * reads Year and Month back by division and remainder. Constructors build that number from two
 * ints, a raw int or text. Comparisons use the raw number between two values, or year then month
 * against a DateTime. ToString and ReportString turn it back into text. Only Value is written to
 * XML, since the derived properties are ignored.
 */
using System;
using System.Xml.Serialization;

namespace MelraBex
{
  [Serializable]
  [System.Diagnostics.DebuggerDisplay("{ToString()}")]
  public class YearMonth
  {
    /// <summary>
    /// Example: 202403 gives Year 2024 and Month 3.
    /// </summary>
    public int Value { get; set; }
    [XmlIgnore]
    public int Year { get { return Value / 100; } }
    [XmlIgnore]
    public int Month { get { return Value % 100; } }

    public YearMonth()
    {
    }
    public YearMonth(int v)
    {
      this.Value = v;
    }
    public YearMonth(string datetime)
    {
      // Text shorter than four characters is read as a number and stored as a year with month 0.
      if (datetime.Length < 4)
      {
        Value = 100 * ((int)Utils.GetNumberValue(datetime));
        return;
      }
      if (datetime.Length == 4)
      {
        int NewYear = Utils.GetObjectIntegerValue(datetime);
        Value = 100 * NewYear;
        return;
      }
      // The first four characters are the year. One non-digit separator after them is dropped, so
      // "2024-03", "2024.03" and "202403" all give 202403.
      int NewYear2 = Utils.GetObjectIntegerValue(datetime.Substring(0, 4));
      datetime = datetime.Substring(4);
      if (!char.IsDigit(datetime[0]))
        datetime = datetime.Substring(1);
      int newMonth = (int)Utils.GetNumberValue(datetime);

      // A longer remainder read as 315 is cut to 3. A month still above 12 becomes 0, meaning year
      // only.
      if (newMonth > 100)
        newMonth /= 100;
      if (newMonth > 12)
        newMonth = 0;
      Value = NewYear2 * 100 + newMonth;
    }

    public YearMonth(int y, int m)
    {
      this.Value = y * 100 + m;
    }
    public bool IsEmpty()
    {
      // Any year below 1900 counts as empty, including the default Value 0.
      return Year < 1900;
    }
    public int CompareTo(object objB)
    {
      YearMonth vB = (YearMonth)objB;
      // The sign of the result gives the order: years are compared first, and months only when the
      // years are equal.
      if (Year == vB.Year)
        return Month - vB.Month;
      return Year - vB.Year;
    }
    public static bool operator <(YearMonth objA, YearMonth objB)
    {
      // Comparing raw values matches calendar order because the month always sits in the last two
      // digits.
      return objA.Value < objB.Value;
    }
    public static bool operator >(YearMonth objA, YearMonth objB)
    {
      return objA.Value > objB.Value;
    }
    public static bool operator <(DateTime objA, YearMonth objB)
    {
      // The day is ignored. A month-0 value sorts before every month of its year, so 2024-01-15
      // compared with 202400 is greater.
      if (objA.Year < objB.Year)
        return true;
      if (objA.Year == objB.Year)
        return (objA.Month < objB.Month);
      return false;
    }
    public static bool operator >(DateTime objA, YearMonth objB)
    {
      if (objA.Year > objB.Year)
        return true;
      if (objA.Year == objB.Year)
        return (objA.Month > objB.Month);
      return false;
    }
    public static bool operator <(YearMonth objA, DateTime objB)
    {
      if (objA.Year < objB.Year)
        return true;
      if (objA.Year == objB.Year)
        return (objA.Month < objB.Month);
      return false;
    }
    public static bool operator >(YearMonth objA, DateTime objB)
    {
      if (objA.Year > objB.Year)
        return true;
      if (objA.Year == objB.Year)
        return (objA.Month > objB.Month);
      return false;
    }
    public static bool operator >=(YearMonth objA, DateTime objB)
    {
      if (objA.Year > objB.Year)
        return true;
      if (objA.Year == objB.Year)
        return (objA.Month >= objB.Month);
      return false;
    }
    public static bool operator <=(YearMonth objA, DateTime objB)
    {
      if (objA.Year < objB.Year)
        return true;
      if (objA.Year == objB.Year)
        return (objA.Month <= objB.Month);
      return false;
    }
    public override string ToString()
    {
      if (Year < 1900)
        return "";
      // Example: 202403 gives "2024.3" with no month padding, and 202400 gives "2024".
      if (Month == 0)
        return Year.ToString("D4");
      return Year.ToString("D4") + "." + Month.ToString();
    }
    public string ReportString(int style)
    {
      if (Year < 1900)
        return "";
      // Style 1 gives "2024-03". Any other style gives "2024年3月", or "2024年" for month 0.
      if (style == 1)
      {
        if (Month == 0)
          return Year.ToString("D4");
        return Year.ToString("D4") + "-" + Month.ToString("D2");
      }
      else
      {
        if (Month == 0)
          return Year.ToString("D4") + "年";
        return Year.ToString("D4") + "年" + Month.ToString() + "月";
      }
    }
  }
}
