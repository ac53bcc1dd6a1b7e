/*
 * Sends trace text through two swappable delegates, LineWrite and StringWrite, which Target points
 * at System.Diagnostics.Trace, at Debug, or at nothing. Until the static constructor runs, both
 * delegates discard their input; the constructor then sets Target to Trace. Each Target change
 * rebuilds the delegates and logs the switch, and the TraceOut methods format their text and
 * forward it through whichever delegate is current.
 */
using System.Linq;

namespace ZenraTra.General
{
  /// <summary>
  /// Summary of TraceHelper.
  /// </summary>
  public static class TraceHelper
  {
    public enum ETarget { None, Trace, Debug };
    public delegate void OutputStringLine(string sline);

    /// <summary>
    /// These are public fields, so callers can replace them directly, but the next change of Target
    /// overwrites them.
    /// </summary>
    public static OutputStringLine LineWrite = (s) => {};
    public static OutputStringLine StringWrite = (s) => {};

    private static ETarget eTarget = ETarget.None;
    public static ETarget Target {
      get {
        return eTarget;
      }
      set {
        if (value != eTarget)
        {
          // Logged before the switch so this line goes out through the old target, while the
          // closing line goes through the new one.
          TraceOutLine("TraceHelper: Tracing changing from {0} to {1}", Target, value);
          eTarget = value;
          SetDelegates();
          TraceOutLine("TraceHelper: Tracing set to {0}", Target);
        }
      }
    }

    /// <summary>
    /// TraceHelper constructor
    /// </summary>
    static TraceHelper()
    {
      // At this point eTarget is still None, so the "changing" line is discarded and only the "set
      // to Trace" line reaches Trace output.
      Target = ETarget.Trace;
    }

    private static void SetDelegates()
    {
      switch (Target)
      {
        case ETarget.Trace:
          LineWrite = (s) => System.Diagnostics.Trace.WriteLine(s);
          StringWrite = (s) => System.Diagnostics.Trace.Write(s);
          break;

        case ETarget.Debug:
          LineWrite = (s) => System.Diagnostics.Debug.WriteLine(s);
          StringWrite = (s) => System.Diagnostics.Debug.Write(s);
          break;

        case ETarget.None:
        default:
          LineWrite = (s) => { };
          StringWrite = (s) => { };
          break;
      }
    }

    public static void TraceOutLine(string format, params object[] args)
    {
      LineWrite(string.Format(format, args));
    }

    public static void TraceOutLine(string sline)
    {
      LineWrite(sline);
    }

    public static void TraceOutString(string format, params object[] args)
    {
      StringWrite(string.Format(format, args));
    }

    public static void TraceOutString(string sline)
    {
      StringWrite(sline);
    }
  }
}
