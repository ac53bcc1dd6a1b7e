using System;
using System.Collections;
using System.Linq;


/************************************************************************************
 * 
 * A Command Line Parser.
 * 
 * A CmdParser instance analyses a command line (a number of strings) and splits it
 * into a collection of items (as a Hashtable), where each item is either:
 *     
 *     a) an option: a string starting with an option signal character (by default
 *        '-' or '/'), keyed by the character following the signal (upper-cased when
 *        option case is ignored). The rest of the string is kept as the option text.
 *        
 *     b) an argument: any other string, keyed by a number starting at zero which
 *        counts the non-option arguments in order, value unmodified.
 *     
 *     Examples
 *     
 *         CmdLine: -csv File1.csv -data /int:33 File3.dat
 *         Items:
 *              C      -csv       (option text: "sv")
 *              0      File1.csv
 *              D      -data      (option text: "ata")
 *              I      /int:33    (option text: "nt:33", head "nt", tail "33")
 *              1      File3.dat
 *     
 *     Option text may carry a tail, separated by the tail marker (a colon by default).
 *     Tails can be read as numbers or dates and times. Each option character may only
 *     appear once on the command line.
 *     
 *     Parse() takes the legitimate option characters and the maximum number of
 *     arguments, and returns false (with ErrorMessage set) on duplicate options,
 *     unknown options or too many arguments.
 ************************************************************************************/

namespace ZenraTra.General
{
    /// <summary>
    /// Items mixes two key types: a boxed char for each option and a boxed int for each argument.
    /// The two never collide, because a char key and an int key are never equal in the Hashtable.
    /// </summary>
    public class CmdParser
    {
        /// <summary>
        /// Representton of a single command line item with the same order base as the
        /// Command Line array's index array, with that index value. Also, a more complex command line
        /// item which places the index in a separate Order member. It's the same in simple cases.
        /// </summary>
        public class CmdLineItem
        {
            /// <summary>
            /// the string item as it appeared on the command line - unparsed or altered in any way
            /// </summary>
            internal string sItem;
            /// <summary>
            /// Stays -1 until Parse sets it. It counts only the non-empty strings before this one,
            /// so empty command-line strings do not take up a position.
            /// </summary>
            internal int iOrderBase = -1;
            /// <summary>
            /// Set by LegitimateOptions, and also set as a side effect whenever Option() finds this
            /// item.
            /// </summary>
            internal bool bLegitimate;
            internal CmdParser parser = null;
            public CmdLineItem(CmdParser parser)
            {
                this.parser = parser;
            }
            public CmdParser Parser
            {
                get
                {
                    return parser;
                }
            }
            /// <summary>
            /// the string item as it appeared on the command line - unparsed or altered in any way
            /// </summary>
            public string Item
            {
                get
                {
                    return sItem;
                }
            }
            /// <summary>
            /// Index into the command line array of strings, which is generally the same as Order
            /// but which has been dispensed with for the name command line structure
            /// </summary>
            public int OrderBase
            {
                get
                {
                    return iOrderBase;
                }
            }
            public bool Legitimate
            {
                get
                {
                    return bLegitimate;
                }
            }
        }
        /// <summary>
        /// just the order index, which normally matches the index into the input array, but which
        /// is updated to be a base for the options command line style so can't be relied upon to
        /// match its .OrderBase index.
        /// </summary>
        public class CmdLineArgument : CmdLineItem
        {
            internal int iOrder = -1;
            public CmdLineArgument(CmdParser parser)
                : base(parser)
            {
            }
            public int Order
            {
                get
                {
                    return iOrder;
                }
            }
        }
        /// <summary>
        /// Option stuff get complicated. The item is likely to be more than one character long,
        /// so the order can be two or more off from the .OrderBase index into the input string
        /// + the option character like this: OrderBase + chOpt). The Option (not character) can
        /// also be separated by the tail marker into the head/tail combination. Both the Head and the 
        /// Tail may not be present at all, and head/tail can be tested separately if there are chance
        /// matches in either which are not to be taken into consideration.
        /// </summary>
        public class CmdLineOption : CmdLineItem
        {
            internal char chOpt;
            internal string sOpt;
            public CmdLineOption(CmdParser parser)
                : base(parser)
            {
            }
            public char Character
            {
                get
                {
                    return chOpt;
                }
            }
            public string Option
            {
                get
                {
                    return sOpt;
                }
            }

            internal bool HasChar(char ch, bool bTail)
            {
                return IndexOf(ch, bTail) >= 0;
            }
            public bool HasHeadChar(char ch)
            {
                return HasChar(ch, false);
            }
            public bool HasTailChar(char ch)
            {
                return HasChar(ch, true);
            }

            public int IndexOf(char ch, bool bTail)
            {
                // Head() is null for a bare option such as "-c". Tail() is null when there is no
                // marker or nothing follows it.
                string sWhere = bTail ? Tail() : Head();
                if (sWhere == null)
                    return -1;
                // Both sides are normalized, so with IgnoreOptionCase a search for 'x' also
                // matches 'X'.
                sWhere = this.parser.Normalize(sWhere);
                char[] chs = { this.parser.Normalize(ch) };
                return sWhere.IndexOfAny(chs);
            }
            public string Tail()
            {
                int iMark = TailMark();
                if (iMark < 0)
                    return null;
                // Example: with sOpt "nt:33" the marker is at 2, so the tail is "33". With "nt:"
                // the substring is empty and null is returned.
                string sRet = sOpt.Substring(iMark + 1);
                if (sRet == null || sRet.Length < 1)
                    return null;
                return sRet;
            }
            /// <summary>
            /// Where in the item is the tail marker present?
            /// </summary>
            /// <returns>Returns -1 if not present</returns>
            internal int TailMark()
            {
                if (sOpt == null)
                    return -1;
                char chMark = this.parser.Normalize(this.parser.TailMarker);
                // Only the first marker counts, so "a:b:c" has head "a" and tail "b:c".
                return this.parser.Normalize(sOpt).IndexOf(chMark);
            }
            public string Head()
            {
                int iMark = TailMark();
                if (iMark < 0)
                    return sOpt;
                // A marker at position 0 gives an empty head rather than null.
                return sOpt.Substring(0, iMark);
            }

            public bool NumericTail(out int iTail)
            {
                bool bRet = false;
                iTail = -1;
                string sTail = Tail();
                if (sTail == null)
                    return bRet;
                try
                {
                    // If the conversion throws (bad format or out of Int32 range), iTail keeps -1
                    // and false is returned.
                    iTail = Convert.ToInt32(sTail);
                    bRet = true;
                }
                catch
                {
                }
                return bRet;
            }
            public bool DateTimeTail(out DateTime dt)
            {
                bool bRet = false;
                // On failure dt is left at the current time, so only the return value tells
                // whether a date was read.
                dt = DateTime.Now;
                string sTail = Tail();
                if (sTail == null)
                    return bRet;
                try
                {
                    dt = Convert.ToDateTime(sTail);
                    bRet = true;
                }
                catch
                {
                }
                return bRet;
            }
        }
        protected static readonly char chTailMarkerDefault = ':';
        protected char chTailMarker = chTailMarkerDefault;
        public char TailMarker
        {
            get
            {
                return chTailMarker;
            }
            set
            {
                chTailMarker = value;
            }
        }
        protected static readonly char[] chOptionSignalsDefault = { '-', '/' };
        /// <summary>
        /// By default every instance shares the same static array. Editing its elements through the
        /// getter changes the signals for all parsers, while assigning a new array through the
        /// setter does not.
        /// </summary>
        protected char[] chOptionSignals = chOptionSignalsDefault;
        public char[] OptionSignals
        {
            get
            {
                return chOptionSignals;
            }
            set
            {
                chOptionSignals = value;
            }
        }
        protected bool bIgnoreOptionCase = true;
        public bool IgnoreOptionCase
        {
            get
            {
                return bIgnoreOptionCase;
            }
            set
            {
                bIgnoreOptionCase = value;
            }
        }

        protected char Normalize(char ch)
        {
            if (!bIgnoreOptionCase)
                return ch;
            // Option keys are stored upper-cased when case is ignored, so lookups must normalize
            // the same way. Changing IgnoreOptionCase after Parse can therefore make stored
            // options unreachable.
            return char.ToUpper(ch);
        }
        protected string Normalize(string s)
        {
            if (!bIgnoreOptionCase)
                return s;
            return s.ToUpper();
        }
        /// <summary>
        /// What is the number of actual arguments on the command line?
        /// </summary>
        protected int cArg;
        public int ArgumentCount
        {
            get
            {
                return cArg;
            }
        }
        /// <summary>
        /// And the number of options on the command line?
        /// </summary>
        protected int cOpt;
        public int OptionCount
        {
            get
            {
                return cOpt;
            }
        }
        /// <summary>
        /// Is the option present on the parse line?
        /// </summary>
        public bool OptionPresent(char ch)
        {
            CmdLineOption opt = Option(ch);
            return opt != null;
        }
        /// <summary>
        /// What was the ith nonOption argument on the command line?
        /// 
        /// Assumes that all options will have been extracted first. In any case, it's the
        /// ith item on the input line which doesn't start with an option signal.
        /// </summary>
        public string GetArgument(int i)
        {
            CmdLineArgument arg = Argument(i);
            if (arg == null)
                return null;
            return arg.sItem;
        }

        /// <summary>
        /// return the option with the char (case-insensitive, as below) if present
        /// </summary>
        public CmdLineOption Option(char ch)
        {
            // The Hashtable indexer returns null for a missing key. A successful lookup also marks
            // the option legitimate, so any option queried here no longer counts in
            // IllegitimateOptions or Valid.
            CmdLineOption copt = Items[Normalize(ch)] as CmdLineOption;
            if (copt != null)
                copt.bLegitimate = true;
            return copt;
        }
        /// <summary>
        /// return the index'ed argument with the char (case-insensitive, as below) if present
        /// </summary>
        public CmdLineArgument Argument(int i)
        {
            // Items.Values.Count includes options, so this bound is loose. An index with no
            // argument entry still returns null through the indexer and the "as" cast.
            if (i < 0 || i >= Items.Values.Count)
                return null;
            // The key is the boxed int Order, not OrderBase, so argument i is the i-th non-option
            // string.
            return Items[i] as CmdLineArgument;
        }
        public string ArgumentString(int i)
        {
            CmdLineArgument arg = Argument(i);
            if (arg == null)
                return null;
            return arg.sItem;
        }

        /// <summary>
        /// Follow this up with a call to set the ones which are expected. Then there's a
        /// good chance of turning up garbage on the command line. Something you may want
        /// to check for...
        /// </summary>
        public void LegitimateOptions(string sOptChars)
        {
            // Clears every flag first, so only the characters passed in this call count as
            // legitimate.
            foreach (CmdLineItem item in this.Items.Values)
            {
                CmdLineOption opt = item as CmdLineOption;
                if (opt != null)
                    opt.bLegitimate = false;
            }
            if (sOptChars == null || sOptChars.Length == 0)
                return;
            foreach (char ch in sOptChars)
            {
                // Option() normalizes, so the listed characters match regardless of case when case
                // is ignored.
                CmdLineOption opt = this.Option(ch);
                if (opt != null)
                    opt.bLegitimate = true;
            }
        }
        public int IllegitimateOptions()
        {
            int cIll = 0;
            foreach (CmdLineItem item in this.Items.Values)
            {
                CmdLineOption opt = item as CmdLineOption;
                if (opt != null)
                {
                    if (opt.bLegitimate == false)
                    {
                        cIll++;
                        continue;
                    }
                }
            }
            return cIll;
        }
        public bool Valid(int cMaxArgs)
        {
            // Only non-option arguments count here. Example: cMaxArgs 1 with "-v a.txt b.txt"
            // fails.
            if (ArgumentCount > cMaxArgs)
            {
                // The argument count is checked before unknown options, so only this first message
                // is reported when both problems occur.
                sError = "too many arguments present";
                return false;
            }
            if (IllegitimateOptions() > 0)
            {
                sError = "unknown options found";
                return false;
            }
            return true;
        }
        protected Hashtable htblItems = new Hashtable();
        public Hashtable Items
        {
            get
            {
                return htblItems;
            }
        }
        private string sError = null;
        public string ErrorMessage
        {
            get
            {
                return sError;
            }
        }
        public CmdParser()
        {
        }
        /// <summary>
        /// A null args array, or a null element in it, throws NullReferenceException.
        /// </summary>
        public bool Parse(string[] args, string sLegitimateOptions, int cArgsAllowed)
        {
            // Clears all state so the same parser can be reused for another command line.
            sError = null;
            cOpt = 0;
            cArg = 0;
            htblItems.Clear();
            int iOrder = 0;
            foreach (string arg in args)
            {
                // Empty strings are skipped completely and do not advance iOrder.
                if (arg.Length >= 1)
                {
                    // A signal found anywhere other than position 0 does not make an option. For
                    // example, "a-b" and "x/y" are plain arguments.
                    int iIndex = arg.IndexOfAny(this.chOptionSignals);
                    CmdLineOption opt;
                    CmdLineArgument clArg;
                    if (iIndex == 0) // If it has a command line option signal directly at the beginning...
                    {
                        // a single option signal char on its own is ignored
                        if (arg.Length > 1)
                        {
                            // A lone signal such as "-" is still counted in iOrder, so the next
                            // item's OrderBase skips a position.
                            opt = new CmdLineOption(this);
                            opt.sItem = arg;
                            opt.iOrderBase = iOrder;
                            // The key is the normalized character, so "-c" and "-C" collide as
                            // duplicates when case is ignored.
                            opt.chOpt = Normalize(arg[1]);
                            if (arg.Length > 2)
                                opt.sOpt = arg.Substring(2);
                            // Parsing stops at the first duplicate. Items keeps what was added so
                            // far, and the legitimacy and argument-count checks are skipped.
                            if (Items.Contains(opt.chOpt))
                            {
                                sError = string.Format("command line contains duplicate option specification: '{0}'", opt.chOpt);
                                return false;
                            }
                            Items.Add(opt.chOpt, opt);
                            cOpt++;
                        }
                    }
                    else
                    {
                        clArg = new CmdLineArgument(this);
                        clArg.sItem = arg;
                        clArg.iOrderBase = iOrder;
                        // Order counts arguments only. In "-csv File1.csv -data File3.dat",
                        // File3.dat has OrderBase 3 and Order 1.
                        clArg.iOrder = cArg++;
                        Items.Add(clArg.iOrder, clArg);
                    }
                    iOrder++;
                }
            }
            // Legitimacy is applied only after every item is in place. Valid then sets
            // ErrorMessage for too many arguments or unknown options.
            LegitimateOptions(sLegitimateOptions);
            return Valid(cArgsAllowed);
        }
    }
}
