using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenraTra.General
{
    /// <summary>
    /// Circular list for maintaining a defined number of recently added values
    /// </summary>
    /// <typeparam name="T">Side type, must be comparable</param>
    public class HistoryHeap<T> : RecentHeap<T> where T : IComparable
    {
        public HistoryHeap(int cMax=0) : base(cMax) { }
        /// <summary>
        /// The base default constructor runs first and allocates the default size, and FromList
        /// then reallocates it.
        /// </summary>
        public HistoryHeap(List<T> lstt, int cMax=0)
        {
            FromList(lstt, cMax);
        }

        /// <summary>
        /// Return a list of the current contents
        /// </summary>
        public virtual List<T> ToList()
        {
            return new List<T>(this);
        }

        /// <summary>
        /// Convert from a list
        /// </summary>
        /// <param name="lstt">New heap content</param>
        public virtual void FromList(List<T> lstt, int cMax = 0)
        {
            // Reset(0) keeps the default size, because Reset turns a limit below 1 into the
            // current Maximum.
            Reset(cMax);
            foreach (T t in lstt)
            {
                Add(t);
            }
        }

        /// <summary>
        /// Add a T to the list, removing the earliest one if there are too
        /// many.
        /// </summary>
        /// <param name="t">New item</param>
        public override void Add(T t)
        {
            // Deconstruct heap to a list
            List<T> lst = ToList();

            // Reset heap
            Reset(Maximum);

            // Add new item to heap
            base.Add(t);
            int cAdded = 1;

            // Add the previous contents back in uniquely
            foreach (T tPrev in lst)
            {
                // The new item is first in enumeration order, so "oldest" here means the most
                // recently added. The ordering is reversed relative to RecentHeap.
                if (tPrev.CompareTo(t) != 0 && cAdded < Maximum)
                {
                    base.Add(tPrev);
                    cAdded++;
                }
            }
        }

        /// <summary>
        /// Remove a value from the heap, returning true if it was there
        /// </summary>
        public bool Remove(T t)
        {
            // First check if the item exists
            bool bFound = false;
            foreach (T tHeap in this)
            {
                if (tHeap.CompareTo(t) == 0)
                {
                    bFound = true;
                    break;
                }
            }
            if (!bFound)
            {
                return false;
            }

            // Deconstruct heap to a list
            List<T> lst = ToList();

            // Reset heap
            Reset(Maximum);

            // Add the previous contents back in uniquely
            foreach (T tPrev in lst)
            {
                // Removes every entry equal to t, not just the first.
                if (tPrev.CompareTo(t) != 0)
                {
                    base.Add(tPrev);
                }
            }
            return true;
        }
    }
}
