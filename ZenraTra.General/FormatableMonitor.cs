using System;

namespace ZenraTra.General
{
    /// <summary>
    /// Class to relay formattable messages and exceptions to event subscribers.
    /// </summary>
    public class FormatableMonitor
    {
        public delegate void MonitorMessage(string sMsg, FormatableException fmtex);
        public event MonitorMessage MonitorMessageEvent;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FormatableMonitor()
        {
        }

        /// <summary>
        /// Send a formattable message for logging/debug
        /// </summary>
        public void Message(string sMsg)
        {
            RaiseMonitorMessageEvent(sMsg, null);
        }

        /// <summary>
        /// Broadcast a formattable exception to the subscribers for logging.
        /// </summary>
        public void Exception(FormatableException fmtex)
        {
            RaiseMonitorMessageEvent(null, fmtex);
        }

        /// <summary>
        /// Send a formattable message for logging/debug
        /// </summary>
        /// <param name="sFmt">Format string</param>
        /// <param name="args">Parameters</param>
        public void Message(string sFmt, params object[] args)
        {
            // string.Format throws FormatException on a bad format, before any listener is called.
            string sMsg = string.Format(sFmt, args);
            RaiseMonitorMessageEvent(sMsg, null);
        }

        /// <summary>
        /// Relay the event to the subscribed listeners safely
        /// </summary>
        private void RaiseMonitorMessageEvent(string sMsg, FormatableException fmtex)
        {
            if (MonitorMessageEvent != null)
            {
                // Each listener is invoked separately, so a throwing listener is ignored and the
                // ones after it are still called.
                Delegate[] ad = MonitorMessageEvent.GetInvocationList();
                foreach (Delegate d in ad)
                {
                    MonitorMessage mm = (MonitorMessage)d;
                    try
                    {
                        mm(sMsg, fmtex);
                    }
                    catch
                    { }
                }
            }
        }
    }
}
