using System;

namespace ZenraTra.General
{
    /// <summary>
    /// Exception with formatted messages that broadcasts the exceptions to 
    /// the class-level instantiable event subscriber.  
    /// </summary>
    public class FormatableException : Exception
    {
        /// <summary>
        /// Class-level FormatltableMonitor instance for broadcasting events to any
        /// subscribers.
        /// </summary>
        private static FormatableMonitor fmtmnt = null;
        /// <summary>
        /// A process-wide monitor. When it is set, every FormatableException constructed is
        /// broadcast, even if it is never thrown.
        /// </summary>
        public static FormatableMonitor Monitor
        {
            get { return fmtmnt; }
            set { fmtmnt = value; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="sMsg">Message</param>
        public FormatableException(string sMsg) : base(sMsg) 
        {
            // Raised from the constructor, so subscribers see the exception before any catch
            // handler and before a stack trace exists.
            RaiseExceptionEvent();
        }

        /// <summary>
        /// Exception constructor.
        /// </summary>
        /// <param name="sMsg">Message</param>
        /// <param name="exInner">Inner exception</param>
        public FormatableException(string sMsg, Exception exInner) : base(sMsg, exInner)
        {
            RaiseExceptionEvent();
        }

        /// <summary>
        /// Alternative constructor with format message and args support.
        /// </summary>
        public FormatableException(string sMsg, params object[] args)
            : this(string.Format(sMsg, args))
        {
        }

        /// <summary>
        /// Alternative constructor with inner exception and format message and args support.
        /// </summary>
        public FormatableException(Exception exInner, string sMsg, params object[] args)
            : this(string.Format(sMsg, args), exInner)
        {
        }

        /// <summary>
        /// Expand nested exception messages.
        /// </summary>
        public string ExtractMessages()
        {
            return ExtractMessages(this);
        }

        /// <summary>
        /// Expand nested exception messages.
        /// </summary>
        public static string ExtractMessages(Exception ex)
        {
            string sInner = "";
            if (ex.InnerException != null)
            {
                // Recurses through the chain, nesting each inner message in parentheses. For
                // example "A (B (C))".
                sInner = string.Format(" ({0})", ExtractMessages(ex.InnerException));
            }
            return string.Format("{0}{1}", ex.Message, sInner);
        }

        /// <summary>
        /// Safely raise the event subscribed toi for Monitor broadcast
        /// </summary>
        private void RaiseExceptionEvent()
        {
            if (Monitor != null)
            {
                try
                {
                    // Errors from the monitor are swallowed so that building the exception never
                    // fails because of logging.
                    Monitor.Exception(this);
                }
                catch
                { }
            }
        }
    }
}
