/*
 * Keeps a thread-safe list in which each item is stamped with the time it was last added, inserted
 * or set, and a timer regularly drops items older than Expiration. Every member locks _syncRoot,
 * so timer sweeps and caller operations never interleave. Enumeration hands out a copied list, so
 * callers can iterate while items expire.
 */
namespace ZenneNor.CyleVel.Core.Util.Lists
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;

    public class ExpirableList<T> : IList<T>
    {
        /// <summary>
        /// Started in the constructor. Its Elapsed handler runs the expiry sweep.
        /// </summary>
        private readonly Timer _timer;

        private readonly object _syncRoot = new object();

        /// <summary>
        /// Item1 is the timestamp that expiry compares against, and Item2 is the stored value.
        /// </summary>
        private volatile List<Tuple<DateTime, T>> _collection = new List<Tuple<DateTime, T>>();

        /// <summary>
        /// _interval is the sweep period in milliseconds. With 1000 and an expiration of 5 seconds,
        /// an item added at time 0 is dropped on the first tick at or after 5 seconds, so it can
        /// live up to about 6 seconds.
        /// </summary>
        public ExpirableList(int _interval, TimeSpan _expiration)
        {
            this._timer = new Timer();
            this._timer.Interval = _interval;
            this._timer.Elapsed += this.Timer_Elapsed;
            this._timer.Start();

            this.Expiration = _expiration;
        }

        /// <summary>
        /// Read on every sweep, so a change applies from the next tick, including to items already
        /// stored.
        /// </summary>
        public TimeSpan Expiration { get; set; }

        public T this[int index]
        {
            get
            {
                lock (this._syncRoot)
                {
                    return this._collection[index].Item2;
                }
            }

            set
            {
                lock (this._syncRoot)
                {
                    // Replacing a value also resets its timestamp, so setting an item keeps it
                    // alive for another full Expiration.
                    this._collection[index] = new Tuple<DateTime, T>(DateTime.Now,
                        value);
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (this._syncRoot)
            {
                // Copies the values into a new list under the lock, so the enumerator sees a
                // snapshot that later adds or expiry do not change.
                return this._collection.Select(x => x.Item2).ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (this._syncRoot)
            {
                return this._collection.Select(x => x.Item2).ToList().GetEnumerator();
            }
        }

        public void Add(T item)
        {
            lock (this._syncRoot)
            {
                this._collection.Add(new Tuple<DateTime, T>(DateTime.Now, item));
            }
        }

        public int Count
        {
            get
            {
                lock (this._syncRoot)
                {
                    return this._collection.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The target array needs room for Count items starting at index.
        /// </summary>
        public void CopyTo(T[] array, int index)
        {
            lock (this._syncRoot)
            {
                for (int i = 0; i < this._collection.Count; i++)
                {
                    array[i + index] = this._collection[i].Item2;
                }
            }
        }

        public bool Remove(T item)
        {
            lock (this._syncRoot)
            {
                // Captured before removal so the result tells whether any match existed. The lock
                // is re-entrant, so Contains can take it again.
                var retVal = this.Contains(item);
                // Walks backwards so RemoveAt does not shift entries not yet visited. Every equal
                // item is removed, not just the first.
                for (int i = this._collection.Count - 1; i >= 0; i--)
                {
                    if (EqualityComparer<T>.Default.Equals(this._collection[i].Item2, item))
                    {
                        this._collection.RemoveAt(i);
                    }
                }

                return retVal;
            }
        }

        public void RemoveAt(int i)
        {
            lock (this._syncRoot)
            {
                this._collection.RemoveAt(i);
            }
        }

        public bool Contains(T item)
        {
            lock (this._syncRoot)
            {
                for (int i = 0; i < this._collection.Count; i++)
                {
                    if (EqualityComparer<T>.Default.Equals(this._collection[i].Item2, item))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void Insert(int index, T item)
        {
            lock (this._syncRoot)
            {
                this._collection.Insert(index, new Tuple<DateTime, T>(DateTime.Now, item));
            }
        }

        public int IndexOf(T item)
        {
            lock (this._syncRoot)
            {
                for (int i = 0; i < this._collection.Count; i++)
                {
                    if (EqualityComparer<T>.Default.Equals(this._collection[i].Item2, item))
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        public void Clear()
        {
            lock (this._syncRoot)
            {
                this._collection.Clear();
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this._syncRoot)
            {
                // Walks backwards for the same reason as Remove. An item whose age exactly equals
                // Expiration is also removed.
                for (int i = this._collection.Count - 1; i >= 0; i--)
                {
                    if (DateTime.Now - this._collection[i].Item1 >= this.Expiration)
                    {
                        this._collection.RemoveAt(i);
                    }
                }
            }
        }
    }
}
