/*
 * Two list wrappers that walk a captured list from the last element to the first, optionally
 * stopping after a maximum number of items, plus NavigatorObjects methods that feed a window of
 * items to a callback until it returns false. A List<T> passed in is held by reference, so the
 * caller's later changes show through, while any other sequence is copied once with ToList.
 * ReverseEnumerator keeps its walk position in the public Count and Index properties, and
 * RemoveObjects reads Index during its own foreach to delete the current item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelraBex
{
    //user can move the reader backard and forward 
    public class CacheEnumerator<T> : IEnumerable<T>
    {
        /// <summary>
        /// Upper bound on the items one enumeration yields; 0 or less means the whole list.
        /// </summary>
        private int _maxItem = 0;
        private List<T> Container;
        public int Count
        {
            get { return Container.Count; }
        }

        public CacheEnumerator(IEnumerable<T> obj) : this(obj, 0)
        { }

        public CacheEnumerator(IEnumerable<T> obj, int max)
        {
            Container = obj.ToList<T>();
            _maxItem = max;
        }

        public CacheEnumerator(List<T> obj)
            : this(obj, 0)
        { }

        public CacheEnumerator(List<T> obj, int max)
        {
            // Keeps the caller's list itself, so later edits by the caller are seen until
            // ApplyFilter swaps in a new list.
            Container = obj;
            _maxItem = max;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator<T>(Container) { Count = _maxItem };
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Builds a new list of the matching items in their order and replaces Container;
        /// enumerators already handed out keep reading the old list, and a list passed to the
        /// constructor is left untouched.
        /// </summary>
        public void ApplyFilter(Predicate<T> callback)
        {
            var temp = new List<T>();
            foreach (var item in Container)
            {
                if (callback(item)) temp.Add(item);
            }
            Container = temp;
        }

        public int NavigatorObjects(Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        /// <summary>
        /// Walks forward from start until the callback returns false or the window ends; the count
        /// includes the item that returned false. With total 0 the window runs to the end. Example:
        /// 4 items, start 2, total 3 gives 5, which is cut to 4, so indices 2 and 3 are visited.
        /// </summary>
        public int NavigatorObjects(int start, int total, Predicate<T> callback)
        {
            int CntProcess = 0;
            int AtMostCnt = start + total;
            T item;
            try
            {
                if (total == 0 || AtMostCnt >= Container.Count) AtMostCnt = Container.Count;
                for (var cnt = start; cnt < AtMostCnt; cnt++)
                {
                    item = Container[cnt];
                    CntProcess++;
                    if (!callback(item)) break;
                }
            }
            catch (Exception exp)
            {
                throw;
            }
            return CntProcess;
        }

        /// <summary>
        /// Index is one past the next item to yield, starting at Container.Count; Count is the item
        /// limit.
        /// </summary>
        protected class Enumerator<Y> : IEnumerator<Y>
        {
            private List<Y> Container;
            public int Count { get; set; }
            public int Index { get; set; }
            public Enumerator(List<Y> obj)
            {
                Container = obj;
                Index = Container.Count;
            }

            void IDisposable.Dispose()
            {
            }

            public void Reset()
            {
                Index = Container.Count;
            }

            public bool MoveNext()
            {
                // The number already yielded is Container.Count - Index. Example: 5 items, Count 2
                // yields index 4, then index 3, and at Index 3 the difference 5 - 3 = 2 stops it.
                if (Index <= 0 || (Count > 0 && Container.Count - Index >= Count)) return false;
                _Current = Container[--Index];
                return true;
            }

            private Y _Current;
            public Y Current
            {
                get { return _Current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }
        }
    }

    public class ReverseEnumerator<T> : IEnumerable
    {
        private int _maxItem = 0;
        private List<T> Container;
        /// <summary>
        /// Live state of the most recent walk: GetEnumerator and NavigatorObjects both write Index.
        /// </summary>
        public int Count { get; set; }
        public int Index { get; set; }

        public ReverseEnumerator(List<T> obj, int max)
        {
            Container = obj;
            _maxItem = max;
        }

        public ReverseEnumerator(List<T> obj)
            : this(obj, 0)
        { }

        public ReverseEnumerator(IEnumerable<T> obj, int max)
        {
            Container = obj.ToList<T>();
            _maxItem = max;
        }

        public ReverseEnumerator(IEnumerable<T> obj)
            : this(obj, 0)
        { }

        public int NavigatorObjects(Predicate<T> callback)
        {
            return NavigatorObjects(0, 0, callback);
        }

        public int NavigatorObjects(int start, int total, Predicate<T> callback)
        {
            int CntProcess = 0;
            // Lowest index to visit; start counts back from the last item. Example: 10 items,
            // start 2, total 3 visits 7, 6, 5.
            int AtLeastCnt = total == 0 ? 0 : Container.Count - start - total;
            T item;
            try
            {
                if (AtLeastCnt < 0) AtLeastCnt = 0;

                for (Index = Container.Count - 1 - start; Index >= AtLeastCnt; Index--)
                {
                    item = Container[Index];
                    CntProcess++;
                    if (!callback(item)) break;
                }
            }
            catch (Exception exp)
            {
                throw;
            }
            return CntProcess;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // As an iterator, this body first runs on the first MoveNext, which is when Count and
            // Index reset. With _maxItem 2, Count reaches 2 on the second resume and the loop ends
            // after two items.
            for (Count = 0, Index = Container.Count - 1; Index >= 0; Index--)
            {
                yield return Container[Index];
                Count++;
                if (_maxItem > 0 && Count >= _maxItem) break;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Uses Index from the running iteration. Because the walk goes from high to low indices,
        /// RemoveAt only shifts items that were already visited, so no item is skipped. A positive
        /// _maxItem limits how many items are examined.
        /// </summary>
        public int RemoveObjects(Predicate<T> callback)
        {
            int CntRemoved = 0;
            try
            {
                foreach (var item in this)
                {
                    if (callback(item))
                    {
                        Container.RemoveAt(Index);
                        CntRemoved++;
                    }
                }
            }
            catch (Exception exp)
            {
                throw;
            }
            return CntRemoved;
        }
    }
}
