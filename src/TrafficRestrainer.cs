/*
 * Limits how much volume can be recorded within a sliding time window. AddVolume first drops
 * expired entries through CalculatorTotalVolume. It then accepts the new amount only if the
 * running total plus that amount stays within VolumeLimit, and in that case appends a timestamped
 * entry. The list and the cached total change only under a lock on _List. TotalVolume and Info
 * also trim expired entries before they report.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    /// <summary>
    /// Traffic Restrainer
    /// Keyword: 平滑流量
    /// &lt;traffic second="30" volume="8" /&gt;
    /// Second: 记录多少秒之内的总流量
    /// Volume: 总流量的绝对值
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Info}")]
    public class TrafficRestrainer
    {
        /// <summary>
        /// Traffic Limit
        /// PeakTraffic/NormalTraffic, 0 means off
        /// </summary>
        private int _VolumeLimit;
        /// <summary>
        /// Window length in seconds; entries stamped earlier than now minus this value are dropped.
        /// </summary>
        private int _Seconds;
        /// <summary>
        /// Cached sum of the entries in _List; CalculatorTotalVolume refreshes it and AddVolume
        /// adds to it.
        /// </summary>
        private int _TotalVolume;

        public int TotalVolume
        {
            get
            {
                CalculatorTotalVolume();
                return _TotalVolume;
            }
        }

        public int VolumeLimit
        {
            get { return _VolumeLimit; }
            set { _VolumeLimit = value; }
        }

        private List<TimeVolume> _List = new List<TimeVolume>();

        public TrafficRestrainer(int Seconds, int maxVolume)
        {
            _Seconds = Seconds;
            _VolumeLimit = maxVolume;
        }

        /// <summary>
        /// 在_Seconds秒之内的流量总和不要超过VolumeLimit
        /// </summary>
        /// <returns> True: OK, False: 超标</returns>
        public bool AddVolume(int Volume)
        {
            CalculatorTotalVolume();

            // Example with a 30-second window and a limit of 8: entries of 3 and 4 inside the
            // window total 7, so AddVolume(1) is accepted (8 <= 8) and a following AddVolume(2) is
            // refused (10 > 8).
            if (_VolumeLimit == 0 || _TotalVolume + Volume <= _VolumeLimit)
            {
                lock (_List)
                {
                    // 再次判断，有可能其他线程刚刚更新了
                    if (_VolumeLimit > 0 && _TotalVolume + Volume > _VolumeLimit)
                        return false;

                    _List.Add(new TimeVolume(Volume));

                    _TotalVolume += Volume;
                }

                return true;
            }

            return false;
        }

        public DateTime Bottom
        {
            get
            {
                // An empty list yields the default DateTime, the earliest possible value.
                if (_List.Count == 0) return new DateTime();
                return _List[0].Time;
            }
        }
        public DateTime Top
        {
            get
            {
                if (_List.Count == 0) return new DateTime();
                return _List[_List.Count - 1].Time;
            }
        }

        private void CalculatorTotalVolume()
        {
            // Cutoff: entries stamped before this instant have left the window.
            DateTime dtNow = DateTime.Now.AddSeconds(-1 * _Seconds);

            // 无需计算了
            if (dtNow <= this.Bottom)
            {
                // Even the oldest entry is still inside the window, so the cached total holds. An
                // empty list has the earliest possible Bottom and falls through to the reset
                // below.
                return;
            }

            int n = 0;

            lock (_List)
            {
                if (_List.Count == 0)
                {
                    _TotalVolume = 0;
                    return;
                }

                // The newest entry has already expired, so every entry is removed at once.
                if (dtNow > Top)
                {
                    _List.Clear();
                    _TotalVolume = 0;
                    return;
                }

                // Walks from newest to oldest, summing until the first expired entry, then removes
                // that entry and every one before it from the front (i + 1 removals). With entries
                // 40, 20 and 10 seconds old in a 30-second window, the 10 and 20 are summed and
                // the 40 at index 0 is removed.
                for (int i = _List.Count - 1; i >= 0; i--)
                {
                    TimeVolume tv = _List[i];
                    if (tv.Time < dtNow)
                    {
                        for (int j = 0; j <= i; j++)
                            _List.RemoveAt(0);

                        // stop processing
                        break;
                    }
                    n += tv.Volume;
                }

                _TotalVolume = n;
            }
        }

        public string Info
        {
            get
            {
                if (_List.Count == 0)
                    return "[ ... ]";
                // Reading TotalVolume here also trims expired entries before the count is shown.
                return String.Format("[{0}-{1}] Volume: {2}({3}), Limit:{4}", this.Bottom, DateTime.Now, this.TotalVolume, _List.Count, _VolumeLimit);
            }
        }

    }
}
