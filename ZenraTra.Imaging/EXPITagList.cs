using System.Collections.Generic;

namespace ZenraTra.Imaging {
    /// <summary>
    /// managed list of property tags
    /// </summary>
    public class EXPITagList : List<EXIFTagBase> {
        /// <summary>
        /// constructor
        /// </summary>
        public EXPITagList() { }
    }
}
