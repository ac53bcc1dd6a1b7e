using System;
using System.Collections.Generic;

namespace ZenraTra.General
{
	/// <summary>
	/// This class provides a string comparer which is not case sensitive
	/// and is therefore useful for syntactic identifiers in keyword lists
	/// and other things of that sort.
	/// </summary>
	public class StringInsensitiveComparer : IEqualityComparer<string>,
												IComparer<string>
	{

        #region IEqualityComparer<string> members

        bool IEqualityComparer<string>.Equals(string x, string y)
        {
			return string.Compare(x, y, true) == 0;
        }

        /// <summary>
        /// The hash is the length, since case folding never changes it, and null hashes to -1.
        /// Strings of the same length all land in the same bucket.
        /// </summary>
        int IEqualityComparer<string>.GetHashCode(string obj)
		{
			if (obj == null)
				return -1;
			return obj.Length;
		}

		int IComparer<string>.Compare(string x, string y)
		{
			return string.Compare(x, y, true);
		}
		#endregion
    }

	/// <summary>
	/// This clase provides an IEqualityComparer<char> compatible object
	/// which will only compare the case insensitive versions of two characters
	/// for equality. This implementation was specifically designed for usage
	/// by validation where qualifiers are specified as a case-insensitive string.
	/// </summary>
	public class CharInsensitiveComparer : IEqualityComparer<char>
	{
		#region IEqualityComparer<Char> Members

		bool IEqualityComparer<char>.Equals(char x, char y)
		{
			return Char.ToUpper(x) == Char.ToUpper(y);
		}

		int IEqualityComparer<char>.GetHashCode(char obj)
		{
			// Hashes the uppercase form, which keeps it consistent with Equals.
			return Char.ToUpper(obj);
		}
		#endregion
	}

}
