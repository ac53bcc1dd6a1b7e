using System.Collections.Generic;
using System.IO;

namespace ZenraTra.General
{
    /// <summary>
    /// Managed MRU list of folder paths which evaluates for existance on pruning
    /// </summary>
    public class FolderHistoryList : FileHistoryList
    {
        /// <summary>
        /// Constructor of FolderHistoryList
        /// </summary>
        public FolderHistoryList(int cLimitCount=0) : base(cLimitCount) 
        {
            // Replaces the inherited file test after the base constructor has run, so Prune keeps
            // existing directories instead.
            EntryTester = FolderTester;
        }

        /// <summary>
        /// Constructor of FolderHistoryList with IEnumerable initilization
        /// </summary>
        /// <param name="ien">IEnumerable list</param>
        /// <param name="cLimit">Maximum entry limit</param>
        public FolderHistoryList(IEnumerable<string> ien, int cLimit=10) : base(ien, cLimit)
        {
            // The base constructor has already added the entries, which are not tested on add, so
            // the tester affects only later Prune calls.
            EntryTester = FolderTester;
        }

        /// <summary>
        /// Delegate for folder evaluation
        /// </summary>
        private static TestEntry FolderTester = (s) => Directory.Exists(s);
    }
}
