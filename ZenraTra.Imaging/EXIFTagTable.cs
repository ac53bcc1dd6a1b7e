using System.Collections.Generic;

namespace ZenraTra.Imaging
{
    /// <summary>
    /// Simplest instance of a collection of EXIF tags.
    /// </summary>
    public class EXIFTagTable : Dictionary<KnownEXIFIDCodes, EXIFTagBase>
    {
		/// <summary>
		/// One tag per code: Add throws on a duplicate, while the indexer replaces.
		/// </summary>
		public EXIFTagTable() : base()
		{
		}

	}
}
