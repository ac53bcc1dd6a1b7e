/*
 * Shortens a path for display by keeping as many leading directories as fit, then "...", then the
 * last component.
 */
using System;
using System.IO;

namespace ZenraTra.General
{
    public static class TextHelpers
    {
        public static string TruncatePath(string sPath, int cchMax)
        {
            char chSep = Path.DirectorySeparatorChar;

            if (string.IsNullOrEmpty(sPath))
            {
                return string.Empty;
            }

            if ( sPath.Length <= cchMax )
            {
                return sPath;
            }

            // The split uses the platform's own separator, so a path without it comes back
            // unchanged however long it is.
            string[] aPart = sPath.Split(chSep);
            if (aPart.Length < 2)
            {
                return sPath;
            }

            string sTrunc = aPart[aPart.Length-1];
            // The budget is cchMax less the ellipsis, the last component and two separators. For
            // "C:\Users\me\report.txt" with cchMax 18, cchLeft is 3: "C:" costs 3 and fits,
            // "Users" does not, giving "C:\...\report.txt".
            int cchActual = "...".Length + sTrunc.Length + 2;
            int cchLeft = cchMax - cchActual;
            int i = 0;
            System.Text.StringBuilder sbTrunc = new System.Text.StringBuilder();

            for (i = 0; i < aPart.Length - 1; i++ )
            {
                string sCur = aPart[i];
                int cchCur = sCur.Length + 1;

                if ( (cchLeft - cchCur) < 0 )
                {
                    break;
                }

                sbTrunc.Append(sCur);
                sbTrunc.Append(chSep);
                cchLeft -= cchCur;
            }

            if (i < aPart.Length - 1)
            {
                // When nothing fit and no budget remains, the ellipsis is left out, so a long last
                // component comes back alone, possibly longer than cchMax.
                if ((cchLeft > 0) || (sbTrunc.Length > 0))
                {
                    sbTrunc.Append("...");
                    sbTrunc.Append(chSep);
                }
            }

            sbTrunc.Append(sTrunc);
            return sbTrunc.ToString();
        }

    }
}
