/*
 * Drives the main toolbox form end to end, reaching its private fields by reflection and using a
 * timer that closes any other open form. The first test writes directories.txt and internal.txt
 * into the app-data directory and shows the form. It pumps messages until m_enableUnits turns on,
 * then walks every unit tab and every action tab, comparing the action tab names with a fixed
 * list. The second test writes a directories.txt without QMOD and expects the form to dispose
 * itself after its error box. Both run inside WithDialogsClosed, which returns the caption and
 * text of every dialog it closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NorteRex.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Reads a private instance field of TkForm by name; for a misspelt name GetField returns
        /// null, and the call throws NullReferenceException.
        /// </summary>
        static T Field<T>(TkForm form, string name)
        {
            return (T)typeof(TkForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // Job "start the toolbox": the main form opens, searches, and shows every unit page with
        // its action pages (SetActionTabPages) without an exception.
        [Fact]
        public void FormShowsEveryUnitAndActionPage()
        {
            string appData = TkDir.GetAppDataDirectory(), data = TkDir.GetDataDirectory();
            Directory.CreateDirectory(appData);
            // Each line is a key, a space and a path below the data directory; the second test
            // writes this file without its QMOD line.
            File.WriteAllText(Path.Combine(appData, "directories.txt"),
                "QMOD " + Path.Combine(data, "Qmod") + "\nTUNER " + Path.Combine(data, "Tuner") + "\n");
            File.WriteAllText(Path.Combine(appData, "internal.txt"), "INTERNAL off\nREGISTERNOSHOW on\n");
            // One entry per unit tab, in tab order, each holding the comma-joined action tab texts
            // expected while that unit is selected; its 11 entries also fix the expected unit tab
            // count.
            string[] expected = { "QMOD Update,Debug Package,Advanced,Command,Manuals",
                "Pack Update,App/BL Update,Serial,Command,Manuals", "Pack Update,App/BL Update,Serial,Command,Manuals",
                "Pack Update,App/BL Update,Serial,Command,Manuals", "Firmware Pack,Serial,Command,Manuals",
                "DXL Update,Serial,Command,Manuals,App/BL Update", "Pack Update,App/BL Update,Channel Map,Serial,Command,Manuals",
                "Pack Update,App/BL Update,Channel Map,Serial,Command,Manuals", "TC Update,Serial,Command,Manuals", "Manuals",
                "Server,Recommended" };
            // An empty result means no dialog was open when the guard timer ticked during the run.
            Assert.Equal("", WithDialogsClosed(() =>
            {
                // FirstOrDefault passes null to the constructor when no service named Tftpd32_CR
                // is installed.
                using (TkForm form = new TkForm(ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == "Tftpd32_CR")))
                {
                    form.Show();
                    TabControl units = Field<TabControl>(form, "tabControlUnits"), actions = Field<TabControl>(form, "tabControlActions");
                    // Polls at most 600 times at 50 ms, about 30 s, pumping messages between
                    // polls; if m_enableUnits never turns on, the loop just ends and the tab count
                    // assertion reports it.
                    for (int i = 0; i < 600 && !Field<Control>(form, "m_enableUnits").Enabled; i++)
                    {
                        Thread.Sleep(50);
                        Application.DoEvents();
                    }
                    Assert.Equal(expected.Length, units.TabCount);
                    for (int u = 0; u < units.TabCount; u++)
                    {
                        units.SelectedIndex = u;
                        Assert.Equal(u, units.SelectedIndex);
                        // The action tabs are read again after every selection, because the
                        // expected set differs from unit to unit.
                        Assert.Equal(expected[u], string.Join(",", actions.TabPages.Cast<TabPage>().Select(p => p.Text)));
                        for (int a = 0; a < actions.TabCount; a++)
                        {
                            actions.SelectedIndex = a;
                            // DoEvents lets the handlers of the newly selected action tab run
                            // before the index is checked.
                            Application.DoEvents();
                            Assert.Equal(a, actions.SelectedIndex);
                        }
                    }
                    form.Close();
                    UdpThreadMgr.ThreadFinished = null;     // Shown hooked it for the process's life
                }
            }));
        }

        // Without a QMOD folder setting the directories can't be read: the toolbox says so and
        // closes, and nothing runs on the settings it never read.
        [Fact]
        public void StartWithoutItsDirectoriesShowsTheErrorAndCloses()
        {
            // Writes only the TUNER line, so the QMOD setting is missing; WriteAllText throws if
            // the app-data directory does not exist yet.
            File.WriteAllText(Path.Combine(TkDir.GetAppDataDirectory(), "directories.txt"), "TUNER " + Path.Combine(TkDir.GetDataDirectory(), "Tuner") + "\n");
            // The expected text is the dialog caption, a colon and its msgbox_text, in the form
            // WithDialogsClosed records.
            Assert.Equal("RalsaRa: Error finding directories.", WithDialogsClosed(() =>
            {
                TkForm form = new TkForm(null);
                form.Show();
                // Polls about 3 s at 50 ms for the form to dispose itself once the guard has
                // closed its error box.
                for (int i = 0; i < 60 && !form.IsDisposed; i++)
                {
                    Thread.Sleep(50);
                    Application.DoEvents();
                }
                Assert.True(form.IsDisposed);
            }));
        }

        // Runs body while message boxes, which would wait for a click, are closed and their
        // caption and text kept; an exception that reaches the message loop fails the test.
        internal static string WithDialogsClosed(Action body)
        {
            Exception error = null;
            // Keeps only the last exception that reached the message loop.
            ThreadExceptionEventHandler onError = (s, e) => error = e.Exception;
            Application.ThreadException += onError;
            string dialogs = "";
            // A Windows Forms timer ticks on the message loop, so the guard only fires while body
            // pumps messages, at most every 500 ms.
            System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer { Interval = 500, Enabled = true };
            // Closes every open form other than TkForm and appends "caption: text" for each, one
            // after another; msgbox_text is read by reflection, and a form without that field adds
            // only its caption and ": ".
            guard.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => !(f is TkForm)).ToList().ForEach(f => { dialogs += f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f); f.Close(); });
            try
            {
                body();
            }
            finally
            {
                // Unhooking and disposing in finally keeps a failed body from leaving the handler
                // and timer alive for later tests.
                Application.ThreadException -= onError;
                guard.Dispose();
            }
            // Checked after cleanup, so an exception caught by the loop fails the test even if
            // body's own assertions passed.
            Assert.Null(error);
            return dialogs;
        }
    }
}
