using System;
using System.Collections;

namespace ZenraTra.Imaging
{
    //
    // various helpers
    //
	public static class ImagingHelper
	{
        #region string scanning
        //
        // parse a string of the form n or n/m into rational
        //
        public static bool GetRat(string s, out EXIFRational rat)
        {
            // rat is set even on failure, as an out parameter must be. A string without a slash
            // gets denominator 1: "7" gives 7/1, and " 3 / 4 " gives 3/4 after trimming.
            // Convert.ToInt32 throws FormatException on non-numeric parts.
            rat = new EXIFRational();
            string[] ss = s.Split('/');
            if (ss.Length == 0) { return false; }
            //
            int n = Convert.ToInt32(ss[0].Trim());
            int m = 1;
            if (ss.Length > 1)
                m = Convert.ToInt32(ss[1].Trim());
            rat = new EXIFRational(n, m);
            return true;
        }
        private static bool GetRat(string s, int ioffs, int ilgt, out EXIFRational rat)
        {
            return GetRat(s.Substring(ioffs, ilgt), out rat);
        }
        private enum EScanRatState
        {
            White,
            Numr,
            Slash, 
            Denom
        }
        //
        // scan input as a string of potential rationals, separated by whitespace
        //
        public static int ScanRats(string s, out EXIFRational[] arat)
        {
            // default out array of length zero
            arat = new EXIFRational[0];

            EXIFRational rat;
            ArrayList alRats = new ArrayList();
            int i0 = -1;
            EScanRatState state = EScanRatState.White;
            int i = 0;
            char c;
            bool bNext;
            while (i < s.Length)
            {
                c = s[i];
                // bNext false makes the next loop pass read the same character again under the new
                // state.
                bNext = true;
                switch (state)
                {
                    case EScanRatState.White:
                        // expecting numerator or whitespace
                        if (char.IsDigit(c))
                        {
                            state = EScanRatState.Numr;
                            i0 = i;
                            bNext = false;
                        }
                        else if (!char.IsWhiteSpace(c))
                        {   // error
                            // Any character other than a digit or whitespace between fractions
                            // aborts the scan with 0 and an empty array, dropping fractions
                            // already found.
                            return 0;
                        }
                        break;
                    case EScanRatState.Numr:
                        // expecting numerator or separator character(slash)
                        if (!char.IsDigit(c))
                        {
                            state = EScanRatState.Slash;
                            bNext = false;
                        }
                        break;
                    case EScanRatState.Slash:
                        // expecting slash
                        if (c == '/')
                        {
                            state = EScanRatState.Denom;
                        }
                        else
                        {   // no slash is allowed (int): it ends here, and this character is
                            // rescanned in the White state
                            if (!GetRat(s, i0, i - i0, out rat))
                            {   // internal error
                                return -1;
                            }
                            alRats.Add(rat);
                            state = EScanRatState.White;
                            bNext = false;
                        }
                        break;
                    case EScanRatState.Denom:
                        if (!char.IsDigit(c))
                        {
                            // end of rational scan: slurp next rational
                            int ilgt = i - i0;
                            // A fraction runs from i0 up to the first non-digit after the slash,
                            // and that character is then rescanned in the White state.
                            if (!GetRat(s, i0, ilgt, out rat))
                            {   // internal error
                                return -1;
                            }
                            alRats.Add(rat);
                            state = EScanRatState.White;
                            i0 = i;
                            bNext = false;
                        }
                        break;
                    default:
                        return -1;
                }
                if (bNext) i++;
            }
            //
            // finish up: 
            //
            if (state == EScanRatState.Denom || state == EScanRatState.Numr)
            {   // probable numbers on the end
                // A fraction or integer reaching the end of the string is collected here, since the
                // loop only closes one when a non-digit follows.
                int ilgt = s.Length - i0;
                if (!GetRat(s, i0, ilgt, out rat))
                {   // internal error
                    return -1;
                }
                alRats.Add(rat);
            }
            // Returns the count, with arat holding the fractions in input order; -1 signals a
            // failed parse.
            if (alRats.Count < 1)
            {
                return 0;
            }
            //
            // actual and modal return type
            //
            arat = new EXIFRational[alRats.Count];
            int j = 0;
            foreach (EXIFRational r1 in alRats)
            {
                arat[j++] = r1;
            }
            return arat.Length;
        }
        #endregion // string scanning
    }
}
