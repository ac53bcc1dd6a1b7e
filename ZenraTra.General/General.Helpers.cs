/*
 * Case-insensitive string comparison, substring search with a chosen comparison, and PascalCase
 * splitting.
 */
using System;
using System.Text;

namespace ZenraTra.General
{
	public static class StandardHelpers
	{
		static public bool StringsEqual(string sa, string sb)
		{
			return string.Compare(sa, sb, true) == 0;
		}
		/// <summary>
		/// A space goes before a capital that follows a non-capital, or before every capital when
		/// bSplitAllCaps is set: "MyHTTPServer" gives "My HTTPServer", or "My H T T P Server" with
		/// the flag.
		/// </summary>
		static public string SplitPascalCase(string sName, bool bSplitAllCaps = false)
		{
			StringBuilder
				sb = new StringBuilder();
			bool
				bIsCap = false;
			foreach (char c in sName)
			{
				if (Char.IsUpper(c) == false)
				{
					bIsCap = false;
				}
				else
				{
					if (sb.Length > 0)
					{
						if (bSplitAllCaps || (!bIsCap))
							sb.Append(' ');
					}
					bIsCap = true;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		static public bool Contains(this string source, string toCheck, StringComparison comp)
		{
			return source.IndexOf(toCheck, comp) >= 0;
		}
	}

}
