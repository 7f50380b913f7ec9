/*
 * Wraps one timestamp and answers how long ago it was and whether it is older than a given span.
 * ObjectAging is a class that SynchStatus derives from, and CacheAging is a struct with the same
 * checks, so it is copied on assignment. Two cut-offs recur: a year before 2010 counts as unset
 * for IsValid, the Elapsed values and ToString, and a year before 2012 makes every Is...Old check
 * report old. Implicit conversions to and from DateTime let the comparison operators mix the two
 * types.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraBex
{
    [Serializable()]
    [DebuggerDisplay("Time={Time}, Elapsed={Elapsed}")]
    public class ObjectAging
    {
        public DateTime Time {get; set;}

        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                // The default DateTime is year 1, so a time that was never set is not valid.
                return Time.Year >= 2010;
            }
        }

        public override int GetHashCode()
        {
            return Time.GetHashCode();
        }

        public static bool operator < (ObjectAging objA, ObjectAging objB)
        {
            return (objA.CompareTo(objB) < 0);
        }

        public static bool operator > (ObjectAging objA, ObjectAging objB)
        {
            return (objA.CompareTo(objB) > 0);
        }

        /// <summary>
        /// objB converts to its Time through the implicit operator below; the cast on objA does
        /// nothing.
        /// </summary>
        public static bool operator < (DateTime objA, ObjectAging objB)
        {
            return (((DateTime)objA).CompareTo((DateTime)objB) < 0);
        }

        public static bool operator > (DateTime objA, ObjectAging objB)
        {
            return (((DateTime)objA).CompareTo((DateTime)objB) > 0);
        }

        public static bool operator < (ObjectAging objA, DateTime objB)
        {
            return (objA.Time.CompareTo(objB) < 0);
        }

        public static bool operator > (ObjectAging objA, DateTime objB)
        {
            return (objA.Time.CompareTo(objB) > 0);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ObjectAging))
            {
                return false;
            }
            return this.Time == ((ObjectAging)obj).Time;
        }

        public static implicit operator ObjectAging(DateTime value)
        {
            return new ObjectAging(value);
        }

        /// <summary>
        /// A null value throws NullReferenceException on conversion.
        /// </summary>
        public static implicit operator DateTime(ObjectAging value)
        {
            return value.Time;
        }

        /// <summary>
        /// A year before 2005 is replaced with this moment one day ago. Any other time goes through
        /// ToLocalTime, which shifts UTC and unspecified kinds and leaves local ones unchanged. A
        /// default DateTime therefore becomes yesterday at the current hour.
        /// </summary>
        public void Init(DateTime dt)
        {
            Time = dt;
            if (Time.Year < 2005)
            {
                Time = DateTime.Now.AddDays(-1);
            }
            else
            {
                Time = Time.ToLocalTime();
            }
        }

        public int CompareTo(object objB)
        {
            return this.Time.CompareTo(((ObjectAging)objB).Time);
        }

        /// <summary>
        /// A new object starts at now; the named constructor in SynchStatus resets that to the
        /// default DateTime.
        /// </summary>
        public ObjectAging()
        {
            Time = DateTime.Now;
        }

        public ObjectAging(DateTime dt)
        {
            this.Time = dt;
        }

        public virtual void Update()
        {
            Time = DateTime.Now;
        }

        /// <summary>
        /// SynchStatus overrides this overload to save after each change; Update() and
        /// Update(ObjectAging) set Time without going through it.
        /// </summary>
        public virtual void Update(DateTime dt)
        {
            Time = dt;
        }

        public virtual void Update(ObjectAging dt)
        {
            Time = dt.Time;
        }

        /// <summary>
        /// Only years after 2010 are taken, one year later than the bound IsValid uses; an earlier
        /// time leaves Time unchanged.
        /// </summary>
        public void UpdateIfValid(ObjectAging dt)
        {
            if (dt.Time.Year > 2010)
            {
                Time = dt.Time;
            }
        }

        public void UpdateIfValid(DateTime dt)
        {
            if (dt.Year > 2010)
            {
                Time = dt;
            }
        }

        /// <summary>
        /// Time only moves forward, because the later of the two times is kept.
        /// </summary>
        public void UpdateIfOld(DateTime dt)
        {
            if (Time < dt)
            {
                Time = dt;
            }
        }

        public void UpdateIfOld(ObjectAging dt)
        {
            if (Time < dt.Time)
            {
                Time = dt.Time;
            }
        }

        /// <summary>
        /// A time before 2012 is always old. Otherwise the result is false only when dt is earlier
        /// than Time, so an equal dt counts as old. With Time at noon, dt at 11:00 gives false and
        /// dt at 13:00 gives true.
        /// </summary>
        public bool IsOld(DateTime dt)
        {
            if (Time.Year >= 2012)
            {
                if (dt < Time)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsOld(ObjectAging dt)
        {
            if (Time.Year >= 2012)
            {
                if (dt.Time < Time)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Old means Time plus the given months is not after now. A Time 2 months and 5 days back
        /// with month 2 returns true, one only 1 month back returns false, and month 0 returns true
        /// for any past Time.
        /// </summary>
        public bool IsMonthOld(int month)
        {
            if (Time.Year >= 2012)
            {
                if (Time.AddMonths(month) > DateTime.Now)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsHourOld(int hours)
        {
            if (Time.Year >= 2012)
            {
                if (Time.AddHours(hours) > DateTime.Now)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsMinuteOld(int Minutes)
        {
            if (Time.Year >= 2012)
            {
                if (Time.AddMinutes(Minutes) > DateTime.Now)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsSecondOld(int Seconds)
        {
            if (Time.Year >= 2012)
            {
                if (Time.AddSeconds(Seconds) > DateTime.Now)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The argument is added as milliseconds.
        /// </summary>
        public bool IsMillisecondOld(int Seconds)
        {
            if (Time.Year >= 2012)
            {
                if (Time.AddMilliseconds(Seconds) > DateTime.Now)
                {
                    return false;
                }
            }
            return true;
        }

        [XmlIgnore]
        public TimeSpan Elapsed
        {
            get
            {
                // Negative when Time lies in the future.
                return DateTime.Now - Time;
            }
        }

        [XmlIgnore]
        public long ElapsedMilliseconds
        {
            get
            {
                // A time before 2010 gives int.MaxValue, so a greater-than threshold test on an
                // unset time passes.
                if (Time.Year < 2010)
                {
                    return int.MaxValue;
                }
                return (long)(Elapsed.TotalMilliseconds);
            }
        }

        [XmlIgnore]
        public int ElapsedSeconds
        {
            get
            {
                if (Time.Year < 2010)
                {
                    return int.MaxValue;
                }
                // The cast truncates toward zero, so 90.9 seconds reports 90.
                return (int)(Elapsed.TotalSeconds);
            }
        }

        [XmlIgnore]
        public int ElapsedMinutes
        {
            get
            {
                if (Time.Year < 2010)
                {
                    return int.MaxValue;
                }
                return (int)(Elapsed.TotalMinutes);
            }
        }

        [XmlIgnore]
        public int ElapsedHours
        {
            get
            {
                if (Time.Year < 2010)
                {
                    return int.MaxValue;
                }
                return (int)Elapsed.TotalHours;
            }
        }

        /// <summary>
        /// Hides object.ToString rather than overriding it, and returns an empty string for an
        /// unset time.
        /// </summary>
        public string ToString()
        {
            if (Time.Year < 2010)
            {
                return "";
            }
            return string.Format("Time={0}, Elapsed={1}", Time.ToString(), Elapsed.ToString());
        }
    }

    /// <summary>
    /// As a struct, default(CacheAging) holds year 1, and Init on a copy, such as a value returned
    /// from a property, changes only that copy.
    /// </summary>
    [Serializable()]
    [DebuggerDisplay("Time={Time}, Elapsed={Elapsed}")]
    public struct CacheAging
    {
        public DateTime Time;

        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                return Time.Year >= 2010;
            }
        }

        public override int GetHashCode()
        {
            return Time.GetHashCode();
        }

        public static bool operator < (CacheAging objA, CacheAging objB)
        {
            return (objA.CompareTo(objB) < 0);
        }

        public static bool operator > (CacheAging objA, CacheAging objB)
        {
            return (objA.CompareTo(objB) > 0);
        }

        public static bool operator < (DateTime objA, CacheAging objB)
        {
            return (((DateTime)objA).CompareTo((DateTime)objB) < 0);
        }

        public static bool operator > (DateTime objA, CacheAging objB)
        {
            return (((DateTime)objA).CompareTo((DateTime)objB) > 0);
        }

        /// <summary>
        /// Uses the CompareTo(DateTime) overload, which compares Time directly.
        /// </summary>
        public static bool operator < (CacheAging objA, DateTime objB)
        {
            return (objA.CompareTo(objB) < 0);
        }

        public static bool operator > (CacheAging objA, DateTime objB)
        {
            return (objA.CompareTo(objB) > 0);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CacheAging))
            {
                return false;
            }
            // Compares Time only, which matches GetHashCode, so two values with the same time are
            // equal.
            return this.Time == ((CacheAging)obj).Time;
        }

        public static implicit operator CacheAging(DateTime value)
        {
            return new CacheAging(value);
        }

        public static implicit operator DateTime(CacheAging value)
        {
            return value.Time;
        }

        public void Init(DateTime dt)
        {
            Time = dt;
            if (Time.Year < 2005)
            {
                Time = DateTime.Now.AddDays(-1);
            }
            else
            {
                Time = Time.ToLocalTime();
            }
        }

        public int CompareTo(object objB)
        {
            return this.Time.CompareTo(((CacheAging)objB).Time);
        }

        public int CompareTo(DateTime objB)
        {
            return this.Time.CompareTo(objB);
        }

        public CacheAging(DateTime dt)
        {
            this.Time = dt;
        }

        public bool IsOld(DateTime dt)
        {
            if (Time.Year >= 2012)
            {
                if (dt < Time)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsOld(CacheAging dt)
        {
            if (Time.Year >= 2012)
            {
                if (dt.Time < Time)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule as ObjectAging.IsHourOld, written as one condition: true for a time before
        /// 2012, or when Time plus the hours is not after now.
        /// </summary>
        public bool IsHourOld(int hours)
        {
            if (Time.Year >= 2012 && Time.AddHours(hours) > DateTime.Now)
            {
                return false;
            }
            return true;
        }

        public bool IsMinuteOld(int Minutes)
        {
            if (Time.Year >= 2012 && Time.AddMinutes(Minutes) > DateTime.Now)
            {
                return false;
            }
            return true;
        }

        public bool IsSecondOld(int Seconds)
        {
            if (Time.Year >= 2012 && Time.AddSeconds(Seconds) > DateTime.Now)
            {
                return false;
            }
            return true;
        }

        public bool IsMillisecondOld(int Seconds)
        {
            if (Time.Year >= 2012 && Time.AddMilliseconds(Seconds) > DateTime.Now)
            {
                return false;
            }
            return true;
        }

        [XmlIgnore]
        public TimeSpan Elapsed
        {
            get
            {
                return DateTime.Now - Time;
            }
        }

        [XmlIgnore]
        public long ElapsedMilliseconds
        {
            get
            {
                if (Time.Year < 2010)
                {
                    return int.MaxValue;
                }
                return (long)(Elapsed.TotalMilliseconds);
            }
        }

        [XmlIgnore]
        public int ElapsedSeconds
        {
            get
            {
                if (Time.Year < 2010)
                {
                    return int.MaxValue;
                }
                return (int)(Elapsed.TotalSeconds);
            }
        }

        [XmlIgnore]
        public int ElapsedMinutes
        {
            get
            {
                if (Time.Year < 2010)
                {
                    return int.MaxValue;
                }
                return (int)(Elapsed.TotalMinutes);
            }
        }

        [XmlIgnore]
        public int ElapsedHours
        {
            get
            {
                if (Time.Year < 2010)
                {
                    return int.MaxValue;
                }
                return (int)Elapsed.TotalHours;
            }
        }

        public string ToString()
        {
            if (Time.Year < 2010)
            {
                return "";
            }
            return string.Format("Time={0}, Elapsed={1}", Time.ToString(), Elapsed.ToString());
        }

        /// <summary>
        /// Formats Time with the pattern that ConstLabel.GetLabel returns for DATETIMEFORMAT.
        /// </summary>
        public string FormatedText
        {
            get
            {
                return Time.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT));
            }
        }
    }
}
