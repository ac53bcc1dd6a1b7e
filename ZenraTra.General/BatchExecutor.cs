using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ZenraTra.General
{
    /// <summary>
    /// Static class to handle batch file execution
    /// </summary>
    public static class BatchExecutor
    {
        public static bool ExistsOnPath(string fileName)
        {
            // True when the name resolves either as an existing path or through ExecutableFinder.
            return (GetFullPath(fileName) != null);
        }

        public static string GetFullPath(string fileName)
        {
            // A file relative to the current directory takes precedence over a search.
            if (File.Exists(fileName))
                return Path.GetFullPath(fileName);

            var finder = new ExecutableFinder { UseCache = false };
            return finder.Find(fileName);
        }

        /// <summary>
        /// Launch a new thread for the batch execution, with optional callbacks for 
        /// stdout / stderr and execution complete.  Return the thread instance to the 
        /// caller for possible kill/restart.
        /// </summary>
        public static BatchRunner RunBatch(string sFileName, string sArguments, BatchRunner.OutputLine dlgOutLine, RunWorkerCompletedEventHandler dlgDone)
        {
            BatchRunner brun = new BatchRunner(sFileName, sArguments);
            // The work runs on a thread-pool thread. Outputter is set before RunWorkerAsync, so
            // the first output line already reaches it.
            brun.DoWork += new DoWorkEventHandler(brun.Run);
            if (dlgDone != null)
            {
                brun.RunWorkerCompleted += dlgDone;
            }
            brun.WorkerReportsProgress = false;
            brun.WorkerSupportsCancellation = false;
            if (dlgOutLine != null)
            {
                brun.Outputter = new BatchRunner.OutputLine(dlgOutLine);
            }
            // RunWorkerAsync throws InvalidOperationException if this worker is already running.
            brun.RunWorkerAsync();
            return brun;
        }

        /// <summary>
        /// Wrapper for execution state of running a batch external command
        /// </summary>
        public class BatchRunner : BackgroundWorker
        {
            /// <summary>
            /// All the possible internal error categories for a batch operation
            /// </summary>
            public enum EState { Initial, Running, Completed, CompletedWithError };

            public string FileName { get; private set; }
            public string Arguments { get; private set; }

            private EState _eState;
            public int ExitCode
            {
                // State, ExitCode and ErrorMessage are written by the worker thread and may be
                // read from any thread, hence the locks.
                get { lock (this) { return _iExitCode; } }
                private set { lock (this) { _iExitCode = value; } }
            }
            private int _iExitCode;
            public string ErrorMessage
            {
                get { lock (this) { return _sErrorMessage; } }
                private set { lock (this) { _sErrorMessage = value; } }
            }
            private string _sErrorMessage;

            /// <summary>
            /// Current execution state
            /// </summary>
            public EState State
            {
                get { lock (this) { return _eState; } }
                set { lock (this) { _eState = value; } }
            }

            /// <summary>
            /// Optional delegate callback for client-supplied stdout capture method.
            /// </summary>
            public delegate void OutputLine(string sLine, bool bError);
            public OutputLine Outputter { get; set; }

            /// <summary>
            /// Internal constructor
            /// </summary>
            internal BatchRunner(string sfn, string sargs)
            {
                Outputter = null;
                State = EState.Initial;
                FileName = sfn;
                Arguments = sargs;
                ExitCode = 0;
                ErrorMessage = null;
            }

            /// <summary>
            /// Wrapper for the delegate callback.
            /// </summary>
            internal void Run(object sender, DoWorkEventArgs e)
            {
                Run();
            }

            /// <summary>
            /// Internal function for running the file and capturing the exit code and 
            /// stdout/stderr content.  Optional client-supplied callback will receive
            /// all activity posted from the underlying process.
            /// </summary>
            internal bool Run()
            {
                State = EState.Running;
                string sMsg;
                int iExitCode;
                bool fRet = Execute(FileName, Arguments, out iExitCode, out sMsg);
                ErrorMessage = sMsg;
                ExitCode = iExitCode;
                // A launch failure leaves the exit code at -1, so it is reported as
                // CompletedWithError. A non-zero exit counts as an error even when fRet is true.
                State = (iExitCode == 0) ? EState.Completed : EState.CompletedWithError;
                return fRet;
            }

            public delegate void AsyncOutputCaller(Process proc);

            /// <summary>
            /// Read stdout and post to delegate
            /// </summary>
            private void ReadStdOutput(Process proc)
            {
                while (true)
                {
                    // ReadLine returns null at end of stream, after the process has closed its
                    // output.
                    string s = proc.StandardOutput.ReadLine();
                    if (s == null)
                    {
                        break;
                    }
                    if (Outputter != null)
                    {
                        // Called on a thread-pool thread, and stdout and stderr lines may arrive
                        // concurrently and interleaved.
                        Outputter(s, false);
                    }
                }
            }

            /// <summary>
            /// Read stderr and post to delegate
            /// </summary>
            private void ReadStdError(Process proc)
            {
                while (true)
                {
                    string s = proc.StandardError.ReadLine();
                    if (s == null)
                    {
                        break;
                    }
                    if (Outputter != null)
                    {
                        Outputter(s, true);
                    }
                }
            }

            /// <summary>
            /// Execute the batch command.
            /// </summary>
            private bool Execute(string sFileName, string sArguments, out int iExitCode, out string sMsg)
            {
                sMsg = null;
                iExitCode = -1;
                Process p = null;

                ProcessStartInfo psi = new ProcessStartInfo();
                try
                {
                    psi.Arguments = sArguments;
                    psi.FileName = sFileName;

                    // Ensure that the process generated does not display a window
                    // and uses a redirect for text output.
                    psi.CreateNoWindow = true;
                    // Stream redirection requires UseShellExecute to be false.
                    psi.UseShellExecute = false;
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;

                    // Start process
                    p = Process.Start(psi);

                    IAsyncResult iaOut = null;
                    IAsyncResult iaErr = null;

                    AsyncOutputCaller aocOut = new AsyncOutputCaller(ReadStdOutput);
                    AsyncOutputCaller aocErr = new AsyncOutputCaller(ReadStdError);

                    // Both streams are drained concurrently on separate threads, so the child
                    // cannot block on a full pipe while WaitForExit waits for it.
                    iaOut = aocOut.BeginInvoke(p, null, null);
                    iaErr = aocErr.BeginInvoke(p, null, null);

                    Thread.Sleep(0);

                    // Wait while process executes
                    p.WaitForExit();

                    // Note exit code
                    iExitCode = p.ExitCode;

                    Thread.Sleep(0);

                    // For async reader threads wait until reading have finished
                    if (iaErr != null)
                    {
                        // The process may exit before its remaining output has been read, so the
                        // readers are awaited before the Process is closed.
                        iaErr.AsyncWaitHandle.WaitOne();
                    }

                    // For async reader threads wait until reading have finished
                    if (iaOut != null)
                    {
                        iaOut.AsyncWaitHandle.WaitOne();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a missing file at Process.Start, becomes the returned
                    // error message instead of an exception.
                    sMsg = ex.Message;
                }

                if (p != null)
                {
                    p.Close();
                }
                return (sMsg == null);
            }
        }
    }
}
