/*
 * Parses schedule text into date-hour values, reads display options from a marker comment in page
 * HTML, and rounds widths to a fixed table of steps. DayHourScheduled splits a comma list into
 * DayHourly entries, and each entry turns "date_hours" text into a DateTime. DisplayControl.Parse
 * scans one marker comment and sets only the properties whose keys appear in it. DivWUtils
 * binary-searches the sorted PredefineWidth table to move a width to a neighbouring step.
 */
namespace MelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Web;

    #region Class DayHourlyFlags
    public class DayHourlyFlags
    {
        public DateTime DayHour { get; set; }
        public int[] Flags { get; set; }
        public DayHourlyFlags(DateTime dt)
        {
            DayHour = dt;
            // 24 slots, one for each value of DateTime.Hour from 0 to 23.
            Flags = new int[24];
        }
    }
    #endregion

    #region Class DayHourly
    public class DayHourly
    {
        public DateTime DayHour { get; set; }
        public int Hour
        {
            get { return DayHour.Hour; }
        }
        public DayHourly(string txt)
        {
            var A = txt.Split('_');
            // Text before the first underscore goes to DateTime.Parse, which uses the current
            // culture and throws on text it cannot read. Anything after a second underscore is
            // ignored.
            DayHour = DateTime.Parse(A[0]);
            if (A.Length > 1)
                DayHour = DayHour.AddHours(A[1].GetObjectIntegerValue());
        }
    }
    public class DayHourScheduled
    {
        public List<DayHourly> Scheduled { get; set; }
        public DayHourScheduled(string txt)
        {
            Scheduled = new List<DayHourly>();
            // Empty entries from doubled or trailing commas are dropped. One unreadable entry
            // throws out of the constructor, and no list is kept.
            foreach (var T in txt.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                Scheduled.Add(new DayHourly(T));
        }
    }
    #endregion

    #region Class DisplayControl
    /// <summary>
    /// <!--{@@ L:250, W:120, H:150, 评论:false, 报名:false , 点赞:false @@}-->
    /// </summary>
    [Serializable]
    public class DisplayControl
    {
        public int Length { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Background { get; set; }
        public bool CommentsOff { get; set; }
        public bool OptionOff { get; set; }
        public bool ApprovalOff { get; set; }
        public bool KeepTag { get; set; }

        /// <summary>
        /// Keys may come in any order, and each value is fetched with GetNextPhrase using a comma
        /// as separator. A missing key leaves its property unchanged, and a repeated key keeps its
        /// last value. Letter keys and Chinese keys are aliases: 评论 and C set CommentsOff, 报名 and O
        /// set OptionOff, and 点赞 and A set ApprovalOff. Any exception ends parsing silently,
        /// keeping what was already set.
        /// </summary>
        public void Parse(string text)
        {
            try
            {
                var start = text.IndexOf("<!--{@@");// "<!--{@@ L:150, W:120, H:150 @@}-->";
                // Without the marker nothing changes, so the defaults of 0, null and false stay.
                if (start < 0)
                    return;
                // The offset of 6 is one short of the 7-character marker, so msg begins with the
                // marker's last '@'. The scan steps over that character like any other unmatched
                // one.
                start += 6;
                // The end marker is searched from start onward, so an "@@}-->" that appears before
                // the opening marker is not taken.
                var end = text.IndexOf("@@}-->", start);
                if (end < 0)
                    return;
                var msg = text.Substring(start, end - start);
                var p = 0;
                while (p < msg.Length)
                {
                    if (msg.LeftCompare(p, "L:"))
                    {
                        p += 2;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        // A null phrase is treated as the last entry: the rest of msg after the
                        // colon becomes the value and parsing ends there.
                        if (s == null)
                        {
                            Length = msg.Substring(p).GetObjectIntegerValue();
                            return;
                        }
                        Length = s.GetObjectIntegerValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "W:"))
                    {
                        p += 2;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        if (s == null)
                        {
                            Width = msg.Substring(p).GetObjectIntegerValue();
                            return;
                        }
                        Width = s.GetObjectIntegerValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "H:"))
                    {
                        p += 2;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        if (s == null)
                        {
                            Height = msg.Substring(p).GetObjectIntegerValue();
                            return;
                        }
                        Height = s.GetObjectIntegerValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "评论:"))
                    {
                        // Each Chinese key is two characters plus the colon, hence the step of 3.
                        p += 3;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);

                        if (s == null)
                        {
                            // The value is inverted: a value read as false, as in the sample
                            // marker above, sets CommentsOff to true.
                            CommentsOff = !msg.Substring(p).GetObjectStringBooleanValue();
                            return;
                        }
                        CommentsOff = !s.GetObjectStringBooleanValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "C:"))
                    {
                        p += 2;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        if (s == null)
                        {
                            CommentsOff = !msg.Substring(p).GetObjectStringBooleanValue();
                            return;
                        }
                        CommentsOff = !s.GetObjectStringBooleanValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "O:"))
                    {
                        p += 2;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        if (s == null)
                        {
                            OptionOff = !msg.Substring(p).GetObjectStringBooleanValue();
                            return;
                        }
                        OptionOff = !s.GetObjectStringBooleanValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "报名:"))
                    {
                        p += 3;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        if (s == null)
                        {
                            OptionOff = !msg.Substring(p).GetObjectStringBooleanValue();
                            return;
                        }
                        OptionOff = !s.GetObjectStringBooleanValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "A:"))
                    {
                        p += 2;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        if (s == null)
                        {
                            ApprovalOff = !msg.Substring(p).GetObjectStringBooleanValue();
                            return;
                        }
                        ApprovalOff = !s.GetObjectStringBooleanValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "点赞:"))
                    {
                        p += 3;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        if (s == null)
                        {
                            ApprovalOff = !msg.Substring(p).GetObjectStringBooleanValue();
                            return;
                        }
                        ApprovalOff = !s.GetObjectStringBooleanValue();
                        continue;
                    }
                    if (msg.LeftCompare(p, "BK:"))
                    {
                        p += 3;
                        var s = msg.GetNextPhrase(new char[] { ',' }, ref p);
                        if (s == null)
                        {
                            Background = msg.Substring(p);
                            return;
                        }
                        Background = s;
                        continue;
                    }
                    // Spaces, separators and unknown keys are skipped one character at a time
                    // until a known key starts.
                    p++;
                }
            }
            catch (Exception) { }
        }
    }
    #endregion

    #region Class DivWUtils, take div max width into fixed steps
    /// <summary>
    /// Both searches rely on PredefineWidth being sorted ascending without repeats, as the table
    /// below is.
    /// </summary>
    public class DivWUtils
    {
        private static List<int> BuildPredefineWidth()
        {
            return new List<int>(){ 5,8,10,12,15,18,20,25,30,35,40,45,50,55,60,
				65,70,75,80,85,90,95,100,110,120,130,140,150,160,170,180,190,
				200,210,220,230,240,250,260,270,280,290,300,310,320,330,340,
				350,360,370,380,390,400,420,450,480,500,550,600,650,700,710,
				720,750,780,800,820,850,900,920,950,1000,1020, 1050,1100,1200,1300,1400,1500,1600};

        }
        /// <summary>
        /// Built once when the class is first used. It is a public List, so any change to it
        /// affects every later search.
        /// </summary>
        public static readonly List<int> PredefineWidth = BuildPredefineWidth();

        /// <summary>
        /// Rounds w up to the smallest step not below it. For w = 13, the search checks 270, 85, 35
        /// and then 15; the step before 15 is 12, which is below 13, so it returns 15. Any w at or
        /// under 5 returns 5, and a w over 1600 ends the loop and returns 0.
        /// </summary>
        public static int FindIndexLowerBound(int w)
        {
            var low = 0;
            var high = PredefineWidth.Count - 1;
            while (low <= high)
            {
                var mid = (low + high) / 2;
                var cmp = w - PredefineWidth[mid];
                if (cmp < 0)
                {
                    if (mid <= 0)
                        return PredefineWidth[mid];
                    if (w > PredefineWidth[mid - 1])
                        return PredefineWidth[mid];
                    high = mid - 1;
                }
                else if (cmp > 0)
                    low = mid + 1;
                else
                    return PredefineWidth[mid];
            }
            return 0; // key not found.
        }
        /// <summary>
        /// For a w strictly between two steps, returns the lower one. For w = 13, the search
        /// narrows through 270, 85, 35, 15, 8 and 10 to 12; the next step, 15, is above 13, so it
        /// returns 12. A w under 5 ends the loop and returns 0.
        /// </summary>
        public static int FindIndexUpperBound(int w)
        {
            var low = 0;
            var high = PredefineWidth.Count - 1;
            while (low <= high)
            {
                var mid = (low + high) / 2;
                var cmp = w - PredefineWidth[mid];
                if (cmp < 0)
                {
                    high = mid - 1;
                }
                else if (cmp > 0)
                {
                    if (mid >= PredefineWidth.Count - 1)
                        return PredefineWidth[mid];
                    if (w < PredefineWidth[mid + 1])
                        return PredefineWidth[mid];
                    low = mid + 1;
                }
                else// key found.
                    return PredefineWidth[mid];
            }
            return 0; // key not found.
        }
    }
    #endregion
}
