/*
 * Measures throughput over a sliding time window. AddVolume hands each volume to a process pool
 * shared by all instances. The pool's handler adds a timestamped entry and recomputes
 * per-millisecond, second, minute and hour rates from the entries within the last measureSeconds.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Time={Time}, Volume={Volume}")]
    public class TimeVolume
    {
        public DateTime Time { get; set; }
        public int Volume { get; set; }
        /// <summary>
        /// The entry is stamped with the local time when it is constructed. That happens on a pool
        /// thread, so the stamp marks when the volume was processed, not when AddVolume was called.
        /// </summary>
        public TimeVolume(int vol)
        {
            this.Time = DateTime.Now;
            this.Volume = vol;
        }
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Info}")]
    public class FlowSpeedAnalysis
    {
        private class FlowSpeedAnalysisItem : IProcesseRequest<FlowSpeedAnalysisItem>
        {
            public DateTime CreateTime { get; set; }
            public int TimeSpan { get; set; }
            public int ProcessTime { get; set; }
            public int Volume { get; set; }
            public FlowSpeedAnalysisItem()
            {
            }
            public FlowSpeedAnalysis objAnalysis { get; set; }
            public FlowSpeedAnalysisItem(FlowSpeedAnalysis obj, int val) { this.objAnalysis = obj; this.Volume = val; }

            public void SetProcessCompleted(int processtime)
            {
                this.ProcessTime = processtime;
            }

            public void SetRequestCompleted()
            {
                this.TimeSpan = (int)(DateTime.Now - this.CreateTime).TotalMilliseconds;
            }

            public void ProcessRequest(WorkThreadInfo objThread)
            {
            }
        }
        /// <summary>
        /// One queue serves every FlowSpeedAnalysis instance; each item carries its owning analysis
        /// so the handler can route the volume back to it.
        /// </summary>
        private static ProcessThreadPool<FlowSpeedAnalysisItem> m_AnalysisRequestQueue = new ProcessThreadPool<FlowSpeedAnalysisItem>("FlowSpeedAnalysisItem", 5, ProcessAnalysisRequest);

        private static void ProcessAnalysisRequest(WorkThreadInfo objThread, FlowSpeedAnalysisItem Request)
        {
            Request.objAnalysis.CalculatorFlowSpeed(Request.Volume);
        }

        public double HourSpeed = 0;
        public double SecondSpeed = 0;
        public double MinuteSpeed = 0;
        public double MillisecondSpeed = 0;
        public int TotalMilliseconds = 0;

        private int _Seconds = 0;
        public double VolumeSummmary = 0;
        private TimeSpan _TimeSpan ;
        private List<TimeVolume> _List = new List<TimeVolume>();

        public FlowSpeedAnalysis(int measureSeconds)
        {
            this._Seconds = measureSeconds;
            _TimeSpan = TimeSpan.FromMilliseconds(0);
        }

        public void AddVolume(int Volume)
        {
            m_AnalysisRequestQueue.AddRequestObject(new FlowSpeedAnalysisItem(this, Volume));
        }

        /// <summary>
        /// Sums volumes from newest to oldest until an entry is older than now minus the window.
        /// That entry and all before it are dropped, and the span is measured from the oldest entry
        /// kept. Example: a 60-second window holds entries 90, 30 and 10 seconds old with volumes
        /// 5, 10 and 20, and a new 1 arrives. The sum is 31, the 90-second entry is removed and the
        /// span is about 30 seconds, so SecondSpeed is near 1.03 and MinuteSpeed near 62.
        /// </summary>
        private void CalculatorFlowSpeed(int Volume)
        {
            lock (_List)
            {
                _List.Add(new TimeVolume(Volume));
                if (this._List.Count == 0)
                {
                    _TimeSpan = TimeSpan.FromMilliseconds(0);
                    this.VolumeSummmary = 0;
                    this.MillisecondSpeed = 0;
                    return;
                }

                DateTime n = DateTime.Now.AddSeconds(0 - _Seconds);
                TimeVolume objTemp = null;
                ulong  vol = 0;
                for (int i = _List.Count - 1; i >= 0; i--)
                {
                    objTemp = _List[i];
                    if (objTemp.Time < n)
                    {
                        // Steps objTemp forward to the oldest entry inside the window, so the span
                        // starts there.
                        if (i < _List.Count - 1) objTemp = _List[i + 1];
                        for (int j = 0; j <= i; j++)
                        {
                            _List.RemoveAt(0);
                        }
                        break;
                    }
                    vol += (ulong)objTemp.Volume;
                }
                this.VolumeSummmary = vol;
                // If no entry fell outside the window, objTemp is the list's first entry when the
                // loop ends.
                this._TimeSpan =  DateTime.Now - objTemp.Time;
            
            TotalMilliseconds = (int)_TimeSpan.TotalMilliseconds;
            // Rates change only when the span is positive; otherwise each keeps its last value.
            if (_TimeSpan.TotalSeconds > 0)
                MillisecondSpeed = this.VolumeSummmary / _TimeSpan.TotalMilliseconds;
           
            if (_TimeSpan.TotalSeconds > 0)
                SecondSpeed = this.VolumeSummmary / _TimeSpan.TotalSeconds;
            
            if (_TimeSpan.TotalSeconds > 0)
                MinuteSpeed = this.VolumeSummmary / _TimeSpan.TotalMinutes;
            
            if (_TimeSpan.TotalSeconds > 0)
                HourSpeed = this.VolumeSummmary / _TimeSpan.TotalHours;
            }
        }


    }


}
