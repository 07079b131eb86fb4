namespace ZenneNor.CyleVel.Core.Util.Lists
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;

    public class ExpirableList<T> : IList<T>
    {
        private readonly Timer _timer;

        private volatile List<Tuple<DateTime, T>> _collection = new List<Tuple<DateTime, T>>();

        public ExpirableList(int _interval, TimeSpan _expiration)
        {
            this._timer = new Timer();
            this._timer.Interval = _interval;
            this._timer.Elapsed += this.Timer_Elapsed;
            this._timer.Start();

            this.Expiration = _expiration;
        }

        public TimeSpan Expiration { get; set; }

        public T this[int index]
        {
            get
            {
                return this._collection[index].Item2;
            }

            set
            {
                this._collection[index] = new Tuple<DateTime, T>(DateTime.Now,
                    value);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this._collection.Select(x => x.Item2).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._collection.Select(x => x.Item2).GetEnumerator();
        }

        public void Add(T item)
        {
            this._collection.Add(new Tuple<DateTime, T>(DateTime.Now, item));
        }

        public int Count
        {
            get
            {
                return this._collection.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void CopyTo(T[] array, int index)
        {
            for (int i = 0; i < this._collection.Count; i++)
            {
                array[i + index] = this._collection[i].Item2;
            }
        }

        public bool Remove(T item)
        {
            var retVal = this.Contains(item);
            for (int i = this._collection.Count - 1; i >= 0; i--)
            {
                if ((object)this._collection[i].Item2 == (object)item)
                {
                    this._collection.RemoveAt(i);
                }
            }

            return retVal;
        }

        public void RemoveAt(int i)
        {
            this._collection.RemoveAt(i);
        }

        public bool Contains(T item)
        {
            for (int i = 0; i < this._collection.Count; i++)
            {
                if ((object)this._collection[i].Item2 == (object)item)
                {
                    return true;
                }
            }

            return false;
        }

        public void Insert(int index, T item)
        {
            this._collection.Insert(index, new Tuple<DateTime, T>(DateTime.Now, item));
        }

        public int IndexOf(T item)
        {
            for (int i = 0; i < this._collection.Count; i++)
            {
                if ((object)this._collection[i].Item2 == (object)item)
                {
                    return i;
                }
            }

            return -1;
        }

        public void Clear()
        {
            this._collection.Clear();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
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
