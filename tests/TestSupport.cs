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
        /// whose caption is its Text) to handler, until the timer is disposed. The handler runs
        /// after the tick, so a window it opens does not stop the watch, and a window still open
        /// on a later tick is handed over again.
        /// </summary>
        public static System.Windows.Forms.Timer Watch(Form frmMain, Action<Form> handler)
        {
            System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();
            tmr.Interval = 100;
            tmr.Tick += (s, e) =>
            {
                foreach (Form frm in OpenForms())
                {
                    if (frm != frmMain && frm.Visible)
                        frm.BeginInvoke(handler, frm);
                }
            };
            tmr.Start();
            return tmr;
        }

        private static List<Form> OpenForms()
        {
            List<Form> lst = new List<Form>();
            foreach (Form frm in Application.OpenForms)
                lst.Add(frm);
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
