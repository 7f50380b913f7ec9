/*
 * Keeps a fixed-size ring of timed slots: AddCache gives each object a new serial from a shared
 * counter and stores it in slot serial modulo size, RemoveCache stamps that slot's end time, and
 * the indexer reads the slot for a serial. A slot counts as open while its EndTime year is below
 * 2014, which holds for an unset DateTime (year 1), so AddCache steps past open slots and reuses
 * closed or empty ones.
 */
using System;
using System.Threading;

namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("CacheIndex={CacheIndex},Start={StartTime},End={EndTime}")]
    public class CacheHolder<T>
    {
        public int SerialIndex { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public T Cache { get; set; }

        /// <summary>
        /// Elapsed milliseconds from creation to close; 0 while the holder is still open.
        /// </summary>
        public double TimeSpan
        {
            get
            {
                if (EndTime.Year < 2014)
                    return 0d;

                return (EndTime - StartTime).TotalMilliseconds;
            }
        }

        public CacheHolder(T obj)
        {
            StartTime = DateTime.Now;
            Cache = obj;
        }

        /// <summary>
        /// Open holders get 1000000, above every closed value, since Ticks modulo 1000000 lies in 0
        /// to 999999; e.g. a closed holder whose EndTime has 12345678 ticks gives 345678.
        /// </summary>
        public int SortKey
        {
            get
            {
                if (EndTime.Year < 2014)
                    return 1000000;

                return (int)(EndTime.Ticks % 1000000L);
            }
        }
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("CacheSerialIndex={CacheSerialIndex}")]
    public class CacheConservation<T> where T : ISerialCache, new()
    {
        private int CacheSerialIndex;

        public int ContainerSize { get; set; }

        public int OverlapCount { get; set; }

        public CacheHolder<T>[] CacheContainer { get; set; }

        public T this[int SerialId]
        {
            get
            {
                var index = SerialId % ContainerSize;
                if (index >= ContainerSize || CacheContainer[index] == null)
                    return default(T);

                return CacheContainer[index].Cache;
            }
        }

        public CacheConservation(int size)
        {
            ContainerSize = size;
            CacheContainer = new CacheHolder<T>[ContainerSize];
        }

        public void RemoveCache(T objCache)
        {
            var index = objCache.SerialId % ContainerSize;
            CacheContainer[index].EndTime = DateTime.Now;
        }

        public void AddCache(T objCache)
        {
            var holder = new CacheHolder<T>(objCache);
            objCache.SerialId = Interlocked.Increment(ref CacheSerialIndex);

            var index = objCache.SerialId % ContainerSize;
            var attempts = 0;
            // Probes while the slot holds an open holder, drawing a fresh serial each time; after
            // ContainerSize retries it returns without storing the holder, though objCache keeps
            // the last serial it was given.
            while (CacheContainer[index] != null && CacheContainer[index].EndTime.Year < 2014)
            {
                if (++attempts > ContainerSize)
                    return;
                OverlapCount++;
                objCache.SerialId = Interlocked.Increment(ref CacheSerialIndex);
                index = objCache.SerialId % ContainerSize;
            }

            holder.SerialIndex = index;
            CacheContainer[index] = holder;
        }
    }
}
