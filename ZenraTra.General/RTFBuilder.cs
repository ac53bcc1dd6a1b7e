/*
 * Builds an RTF document piece by piece. The header and a fixed color table are created lazily by
 * the first call that needs them. Formatting calls write their opening control words and push a
 * record onto a stack, and Pop writes the matching closing text. Unmark and ToString therefore
 * close formatting in last-opened, first-closed order. ToString closes everything on a copy, so
 * appending can continue afterwards.
 */
using System;
using System.Collections;
using System.Text;

namespace ZenraTra.General
{
    public class RTFBuilder
    {
        /// <summary>
        /// Values start at 1 because the color table's entry 0 is empty; each value is the table
        /// index written after \cf.
        /// </summary>
        public enum EColor
        {
            Black = 1,
            Blue,
            Cyan,
            Green,
            Magenta,
            Red,
            Violet,
            White,
        };

        /// <summary>
        /// Records what Pop must close. Mark writes nothing and only serves as a stopping point for
        /// Unmark, and None means the stack is empty.
        /// </summary>
        private enum EStack
        {
            None = 0,
            Bold,
            Color,
            Mark,
        }
        
        const string sRtfFgClrEnd = "} ";

        const string sColorStart = @"{\colortbl;" +
                @"\red0\green0\blue0;" + // 1 black
                @"\red0\green0\blue255;" + // 2 blue
                @"\red0\green255\blue255;" + // 3 cyan
                @"\red0\green255\blue0;" + // 4 green
                @"\red255\green0\blue255;" + // 5 magenta
                @"\red255\green0\blue0;" + // 6 red
                @"\red255\green255\blue0;" + // 7 violet
                @"\red255\green255\blue255;" + // 8 white
                @"\red0\green0\blue128;" + // 9 darkblue
                @"\red0\green128\blue128;" + // 10 darkcyan
                @"\red0\green128\blue0;" + // 11 darkgreen
                @"\red128\green0\blue128;" + // 12 darkmagenta
                @"\red128\green0\blue0;" + // 13 darkred
                @"\red128\green128\blue0;" + // 14 darkviolet
                @"\red128\green128\blue128;" + // 15 darkgray
                @"\red192\green192\blue192;" + // 16 lightgray
                @"}";

        private System.Text.StringBuilder sbld;
        private ArrayList alStack = new ArrayList();

        public RTFBuilder()
        {
        }

        public override string ToString()
        {
            Init();
            // Stack and text are saved before draining and restored afterwards. After Bold() and
            // Append("x"), the result ends "\b x\b0 }", yet the builder still holds "\b x" with
            // Bold open.
            ArrayList alPushes = (ArrayList)(alStack.Clone()); 

            string sSaved = sbld.ToString();

            //pop all unterminated into stream.
            while (Pop() != EStack.None) ; // drain the stack

            sbld.Append("}");

            string sRtf = sbld.ToString();
            alStack = alPushes;
            sbld = new System.Text.StringBuilder(sSaved);

            return sRtf;
        }

        public void Reset()
        {
            Reinit();
        }

        public void Tab()
        {
            Append(@"\tab ");
        }

        public void NewLine()
        {
            Append(@"\par ");
            Append(Environment.NewLine);
        }

        public void Bold()
        {
            Append(@"\b ");
            Push(EStack.Bold);
        }

        /// <summary>
        /// Opens an RTF group that Pop closes with "} ". Any table index is accepted, so 9 to 16
        /// select the dark and gray entries that EColor does not name.
        /// </summary>
        public void Color(int clr)
        {
            // latest win32 rich text must NOT contain space between cf and number
            AppendFormat("{{\\cf{0} ", clr);
            Push(EStack.Color);
        }

        public void Color( EColor eclr )
        {
            Color( (int) eclr );
        }

        public void Mark()
        {
            // captures current state of format stack
            Push(EStack.Mark);
        }

        public void Unmark()
        {
            // pops stack back to state of last mark()
            EStack estk = EStack.None;
            // Pops at least once and stops after removing a Mark or when the stack is empty, so
            // with no Mark present every open format is closed.
            do
            {
                estk = Pop();
            }
            while ((estk != EStack.Mark) && (estk != EStack.None));
        }

        private EStack StackTop()
        {
            if (alStack.Count == 0)
            {
                return EStack.None;
            }
            int i = alStack.Count - 1;
            return (EStack) alStack[i];
        }

        private EStack Pop()
        {
            if (alStack.Count == 0)
            {
                return EStack.None;
            }

            int i = alStack.Count - 1;
            EStack estk = (EStack) alStack[i];
            alStack.RemoveAt(i);

            // Only Bold and Color write closing text; a popped Mark writes none.
            switch (estk)
            {
                case EStack.Bold:
                    Append(@"\b0 ");
                    break;
                case EStack.Color:
                    Append(sRtfFgClrEnd);
                    break;
            }

            return estk;
        }


        /// <summary>
        /// Text goes in unescaped, so it can carry raw control words; literal text belongs in
        /// AppendEscaped.
        /// </summary>
        public RTFBuilder Append(string s)
        {
            Init();
            sbld.Append(s);
            return this;
        }

        public RTFBuilder AppendFormat(string sFmt, params object[] args)
        {
            Init();
            sbld.AppendFormat(sFmt, args);
            return this;
        }

        /// <summary>
        /// Other characters, non-ASCII included, pass through unchanged.
        /// </summary>
        public RTFBuilder AppendEscaped( string s )
        {
            Init();
            StringBuilder sb = new StringBuilder();

            // Backslashes and braces are escaped, so braces in the text cannot unbalance groups.
            foreach ( char c in s )
            {
                switch ( c )
                {
                    case '\\':
                        sb.Append(@"\\");
                        break;
                    case '{':
                        sb.Append(@"\{");
                        break;
                    case '}':
                        sb.Append(@"\}");
                        break;
                    default:
                        sb.Append( c );
                        break;
                }
            }

            sbld.Append( sb.ToString() );
            return this;
        }

        private void Push(RTFBuilder.EStack estk)
        {
            Init();
            alStack.Add(estk);
        }

        private void Init()
        {
            if (sbld == null)
            {
                Reinit();
            }
        }

        /// <summary>
        /// Starts over with just the header and color table and an empty stack, dropping open
        /// formatting without writing its closing text.
        /// </summary>
        private void Reinit()
        {
            sbld = new StringBuilder();
            sbld.Append(@"{\rtf1\ansi ");
            sbld.Append(sColorStart);
            alStack.Clear();
        }

    }
}
