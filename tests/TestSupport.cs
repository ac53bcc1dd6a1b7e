using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The libraries keep static state (monitors, type tables) and the windows share one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FolderResize.Tests
{
    /// <summary>
    /// Fixture paths, temp folders, private fields of the forms, and a UI thread with a watcher
    /// that answers the dialogs the program opens.
    /// </summary>
    internal static class TestSupport
    {
        public static string Fixture(string sName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", sName);
        }

        public static string NewFolder()
        {
            string sPath = Path.Combine(Path.GetTempPath(), "frt_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        public static T Field<T>(object o, string sName)
        {
            FieldInfo fi = o.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance);
            return (T)fi.GetValue(o);
        }

        public static void SetField(object o, string sName, object oValue)
        {
            o.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, oValue);
        }

        public static Control Child(Control ctl, string sName)
        {
            return ctl.Controls.Find(sName, true)[0];
        }

        /// <summary>
        /// Runs the body on its own STA thread, so that Application.Exit and the modal loops of one
        /// test leave the others alone.
        /// </summary>
        public static void RunUI(Action act)
        {
            Exception exCaught = null;
            Thread thr = new Thread(() =>
            {
                try { act(); }
                catch (Exception ex) { exCaught = ex; }
            });
            thr.SetApartmentState(ApartmentState.STA);
            thr.Start();
            Assert.True(thr.Join(TimeSpan.FromSeconds(60)), "UI thread timed out");
            if (exCaught != null)
                throw new Exception("UI thread failed: " + exCaught.Message, exCaught);
        }

        /// <summary>
        /// Hands each window that the UI thread shows (a review window, a dialog, a message box,
        /// whose caption is its Text) to handler on that thread, every 100 ms until disposed. A
        /// thread of its own polls, since Mono's form timers can stop when a dialog closes; a
        /// window still open on a later poll is handed over again.
        /// </summary>
        public static IDisposable Watch(Form frmMain, Action<Form> handler)
        {
            return new Watcher(frmMain, handler);
        }

        private class Watcher : IDisposable
        {
            private volatile bool bStop;
            private Thread thr;

            public Watcher(Form frmMain, Action<Form> handler)
            {
                thr = new Thread(() =>
                {
                    while (!bStop)
                    {
                        Thread.Sleep(100);
                        foreach (Form frm in OpenForms())
                        {
                            try
                            {
                                if (frm != frmMain && frm.Visible && frm.IsHandleCreated)
                                    frm.BeginInvoke(handler, frm);
                            }
                            catch (InvalidOperationException) { }
                        }
                    }
                });
                thr.IsBackground = true;
                thr.Start();
            }

            public void Dispose()
            {
                bStop = true;
                thr.Join();
            }
        }

        private static List<Form> OpenForms()
        {
            // read from the watching thread while the UI thread may change the collection
            List<Form> lst = new List<Form>();
            try
            {
                foreach (Form frm in Application.OpenForms)
                    lst.Add(frm);
            }
            catch (InvalidOperationException) { }
            return lst;
        }

        public static void Pump(int cMs)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(cMs);
            while (DateTime.Now < dtEnd)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
