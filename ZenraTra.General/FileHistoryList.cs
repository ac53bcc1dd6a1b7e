using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenraTra.General
{
    /// <summary>
    /// Managed MRU list of file names with abstract destructive autotest based on file type
    /// </summary>
    public class FileHistoryList : List<string>
    {
        protected delegate bool TestEntry(string sfn);

        /// <summary>
        /// Defaults to 10 entries. A constructor argument of 0 or less keeps the default.
        /// </summary>
        protected int cLimit = 10;
        protected TestEntry EntryTester = DefaultEntryTester;
        /// <summary>
        /// By default Prune keeps only names of files that currently exist.
        /// </summary>
        protected static TestEntry DefaultEntryTester = (sfn) => File.Exists(sfn);

        /// <summary>
        /// Maximum number of entries
        /// </summary>
        public int Limit
        {
            get { return cLimit; }
        }

        /// <summary>
        /// Constructor for base type
        /// </summary>
        public FileHistoryList(int cLimitCount=0)
        {
            if (cLimitCount > 0)
            {
                cLimit = cLimitCount;
            }
        }

        /// <summary>
        /// Constructor for base type for initialization from other collection
        /// </summary>
        /// <param name="ien">IEnumerable list of string</param>
        /// <param name="cLimit">Maximum number of entries in list</param>
        public FileHistoryList(IEnumerable<string> ien, int cLimit=10) : this(cLimit)
        {
            // As in the other constructor, a limit of 0 or less keeps the default.
            if (cLimit > 0) this.cLimit = cLimit;
            if (ien != null)
            {
                foreach (string sfn in ien)
                {
                    Add(sfn);
                }
            }
        }

        /// <summary>
        /// Add a file name to the list first if it's not there.  Remove if it is
        /// to put it first.  Remove last entry if it has too many.
        /// </summary>
        public void Add(string sfn)
        {
            // Names compare case-insensitively, so "A.txt" and "a.txt" count as one entry and the
            // newest spelling is kept at the front.
            int i = Find(sfn);
            if (i >= 0)
            {
                RemoveAt(i);
            }
            Insert(0, sfn);
            // Trims from the end, so the least recently added entries are dropped first.
            while (Count > cLimit)
            {
                RemoveAt(Count - 1);
            }
        }

        /// <summary>
        /// Find the file name and return its position in the current list
        /// </summary>
        /// <returns>Position in list (-1 if not present)</returns>
        public int Find(string sfn)
        {
            int iRet = -1;
            for (int i = 0; i < Count; i++)
            {
                // Case-insensitive ordinal-less comparison. It returns the first match only, which
                // is enough because Add keeps entries unique.
                if (string.Compare(this[i], sfn, true) == 0)
                {
                    iRet = i;
                    break;
                }
            }
            return iRet;
        }

        /// <summary>
        /// Evaluate the file list and remove entries that should not remain for the 
        /// specific derived type.  Destructive.
        /// </summary>
        public void Prune()
        {
            // Derived class determines how to evaluate
            List<string> lst = new List<string>();
            foreach (string s in this)
            {
                if (EntryTester(s))
                {
                    lst.Add(s);
                }
            }
            // Rebuilding preserves the original order of the surviving entries.
            Clear();
            InsertRange(0, lst);
        }
    }
}
