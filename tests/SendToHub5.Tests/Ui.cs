using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SendToHub5;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SendToHub5.Tests
{
    /// <summary>
    /// What the tests share: the TPC stand-in (started by test.sh, its root in TPC_ROOT), its first
    /// wells, and a message loop for the forms.
    /// </summary>
    static class Ui
    {
        public static readonly TpcServer Tpc = new TpcServer("localhost");
        public static readonly string Root = Environment.GetEnvironmentVariable("TPC_ROOT");

        public static readonly WellInfo Alpha = new WellInfo { wellID = "1", guid = "7d3c1e2a-0b4f-4c8e-9a61-2f5d8e1b3c01", wellName = "Alpha 4-12", starttime = "20261201060000" };
        public static readonly WellInfo Bravo = new WellInfo { wellID = "2", guid = "b91f6c47-5d2e-4a03-8e7c-93a0d4f2e612", wellName = "Bravo 7-30", starttime = "20261120060000" };

        /// <summary>
        /// The local time of a UTC time of the stand-in's samples.
        /// </summary>
        public static DateTime Utc(int year, int month, int day, int hour)
        {
            return new DateTime(year, month, day, hour, 0, 0, DateTimeKind.Utc).ToLocalTime();
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "s2h-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(Type type, object target, string name, params object[] args)
        {
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
        }

        /// <summary>
        /// Shows the form and pumps its messages until done holds, for 30 seconds at most. Mono's
        /// WinForms context posts to the thread of the first form, and xunit may run a later test
        /// on another thread, so the form starts with no context: its asynchronous calls complete
        /// on the thread pool, as the program's handlers allow.
        /// </summary>
        public static void Pump(Form form, Func<bool> done)
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(null);
            form.Show();
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done(), form.Name + " did not finish in time");
        }

        /// <summary>
        /// Runs a dialog until its OK button is enabled, closes it and gives its last status. With
        /// buttonsInView it first checks that OK and Cancel lie whole inside the client areas of
        /// their panel and of the shown dialog, under none of the controls drawn above them, so a
        /// dialog that has shrunk over them fails.
        /// </summary>
        public static string RunToOk(Form form, bool buttonsInView = false)
        {
            Pump(form, () => Field<Button>(form, "bOK").Enabled);
            if (buttonsInView)
            {
                foreach (string name in new[] { "bOK", "bCancel" })
                {
                    for (Control control = Field<Button>(form, name); control != form; control = control.Parent)
                    {
                        Assert.True(control.Parent.ClientRectangle.Contains(control.Bounds), form.Name + "." + name + ": " + control.Name + " at " + control.Bounds + " is outside " + control.Parent.ClientRectangle);
                        for (int i = 0; i < control.Parent.Controls.GetChildIndex(control); i++)
                        {
                            Control above = control.Parent.Controls[i];
                            Assert.False(above.Visible && above.Bounds.IntersectsWith(control.Bounds), form.Name + "." + name + ": " + control.Name + " at " + control.Bounds + " lies under " + above.Name + " at " + above.Bounds);
                        }
                    }
                }
            }
            string status = Field<Label>(form, "l_Status").Text;
            form.Close();
            return status;
        }

        /// <summary>
        /// Runs action, closing the message box it opens, and gives that box's text.
        /// </summary>
        public static string CloseMessageBox(Action action)
        {
            string text = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        text = Field<string>(form, "msgbox_text");
                        timer.Stop();
                        form.Close();
                        break;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
            return text;
        }
    }
}
