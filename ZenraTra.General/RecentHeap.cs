using System;
using System.Collections;
using System.Collections.Generic;

namespace ZenraTra.General
{
    /// <summary>
    /// Circular list for maintaining a defined number of recently added values
    /// </summary>
    /// <typeparam name="T">Side type</param>
    public class RecentHeap<T> : IEnumerable<T>
    {
        protected static int cMaxDefault = 50;
        protected class Enumerator : IEnumerator<T>
        {
            private RecentHeap<T> rhp;
            private int iNext = -1;
            private int iSerial = -1;

            public Enumerator(RecentHeap<T> rhp)
            {
                this.rhp = rhp;
                ((IEnumerator)this).Reset();
            }
            protected void CheckSerial()
            {
                // Any Add, removal or Reset bumps iSerial, so an enumerator created before the
                // change throws on its next access.
                if (iSerial != rhp.iSerial)
                {
                    throw new ApplicationException("RecentHeap changed during enumeration: enumerator invalid");
                }
            }
            protected T Next
            {
                get 
                {
                    CheckSerial();
                    return rhp.aitm[iNext]; 
                }
            }
            #region IEnumerator<T> Members

            T IEnumerator<T>.Current
            {
                get { return Next; }
            }

            #endregion

            #region IDisposable Members

            void IDisposable.Dispose()
            {
                rhp = null;
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return Next; }
            }

            bool IEnumerator.MoveNext()
            {
                CheckSerial();
                if (rhp.Range() == 0)
                {
                    return false;
                }

                // The first MoveNext starts at the oldest entry. Enumeration ends when the index
                // reaches cHigh, the slot after the newest.
                iNext = (iNext < 0) ? rhp.cLow : rhp.Inc(iNext);
                return (iNext != rhp.cHigh);
            }

            void IEnumerator.Reset()
            {
                iSerial = rhp.iSerial;
                iNext = -1;
            }

            #endregion
        }

        /// <summary>
        /// Ring buffer of cMax slots holding at most cMax - 1 items. cLow == cHigh means empty, so
        /// one slot is always left unused.
        /// </summary>
        protected int cHigh;    // next entry goes here
        protected int cLow;     // oldest entry
        protected T[] aitm;     // entry storage
        protected int iSerial;  // for enumeration check
        protected int cMax = cMaxDefault;       // storage length (limit + 1)

        /// <summary>
        /// Constructor for RecentHeap
        /// </summary>
        /// <param name="cLimit">Maximum number of entries.  0 uses default.</param>
        public RecentHeap(int cLimit)
        {
            if (cLimit == 0)
            {
                Reset();
            }
            else
            {
                Reset(cLimit);
            }
        }

        /// <summary>
        /// Default constructor.  Uses default maximum.
        /// </summary>
        public RecentHeap() 
        { 
            Reset(); 
        }

        /// <summary>
        /// Max entries
        /// </summary>
        public int Maximum
        {
            get { return cMax - 1; }
        }

        /// <summary>
        /// Reset object for new use
        /// </summary>
        /// <param name="cLimit">limit on entries</param>
        public void Reset(int cLimit)
        {
            // A limit of 0 or less keeps the current Maximum instead.
            if (cLimit < 1)
            {
                cLimit = Maximum;
            }

            iSerial++;                      // for invalidate of any existing enumerator
            // One extra slot distinguishes full from empty. For example, a limit of 49 gives 50
            // slots.
            cMax = cLimit + 1;
            aitm = new T[cMax];
            cLow = cHigh = 0;
        }

        /// <summary>
        /// Reset object for new use using default type.
        /// </summary>
        public void Reset()
        {
            Reset(cMaxDefault-1);
        }

        /// <summary>
        /// Add a T to the list, removing the earliest one if there are too
        /// many.
        /// </summary>
        /// <param name="t"></param>
        public virtual void Add(T t)
        {
            // If the list is full, adjust cLow at index
            // There is always at least one empty entry, because
            // the length of aitm is 1 greater than the allowed max.

            aitm[cHigh++] = t;
            if (cHigh == cMax)
            {
                cHigh = 0;
            }

            // The buffer wrapped onto the oldest entry, so that entry is dropped by advancing
            // cLow.
            if (cHigh == cLow)
            {
                cLow = Inc(cLow);
            }

            iSerial++;      // for enumeration check
        }


        /// <summary>
        /// Take the oldest value in the heap, optionally removing it.  
        /// Returning default(T) indicates empty.
        /// </summary>
        /// <param name="bRemove">Remove or not</param>
        public T Oldest(bool bRemove)
        {
            // default(T) also comes back for a stored default value such as 0, so it signals empty
            // only when such values are never added.
            if (Range() == 0)
            {
                return default(T);
            }

            T tRet = aitm[cLow];
            if (bRemove)
            {
                aitm[cLow] = default(T);
                cLow = Inc(cLow);

                iSerial++;      // for serial check
            }
            return tRet;
        }

        /// <summary>
        /// Take the newest value in the heap, optionally removing it.  
        /// Returning default(T) indicates empty.
        /// </summary>
        /// <param name="bRemove">remove or not</param>
        public T Newest(bool bRemove)
        {
            if (Range() == 0)
            {
                return default(T);
            }

            int i = Dec(cHigh);
            T tRet = aitm[i];
            if (bRemove)
            {
                aitm[i] = default(T);
                cHigh = Dec(cHigh);

                iSerial++;      // for serial check
            }
            return tRet;
        }

        /// <summary>
        /// Overall count of current entries
        /// </summary>
        public int Range()
        {
            if (cLow == cHigh)
            {
                return 0;
            }

            // Unwraps cLow when the range crosses the array end. For example, with cMax 5, cLow 3
            // and cHigh 1, the result is 1 - (3 - 5) = 3 entries.
            int i = cLow;
            if (i >= cHigh)
            {
                i -= cMax;
            }
            return cHigh - i;
        }

        private int Inc(int i)
        {
            if (++i >= cMax)
            {
                i = 0;
            }

            return i;
        }

        private int Dec(int i)
        {
            if (--i < 0)
            {
                i = cMax - 1;
            }

            return i;
        }

        #region IEnumerable<T> Members

        /// <summary>
        /// The public non-generic GetEnumerator is what foreach binds to, so foreach over a
        /// RecentHeap yields object values cast to T.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        #endregion

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new Enumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }

        #endregion
    }
}
