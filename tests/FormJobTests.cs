/*
 * Each test starts a real TkForm from files it writes into the app-data folder, then drives the
 * form through reflection on its private fields and handlers. Pump runs the message loop until a
 * condition holds or time runs out. A second timer closes every other form and records its title
 * and message text in m_dialogs, and Dispose requires that list to be empty, so a test that
 * expects dialogs must clear it. The usual order is StartForm, SelectUnits, then Page or Click,
 * then waiting until m_updateArray is null and the button is enabled again, which marks the end of
 * a job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NorteRex.Tests
{
    // Jobs that end in the form's completion handlers, driven as a user drives the form, against
    // the stand-ins of tests/env: the units found on the LAN, a second QMOD and QIP-D typed in
    // (30-formunits.sh), the SFTP server and the TFTP service.
    public class FormJobTests : IDisposable
    {
        /// <summary>
        /// The data folder beside the test binaries, which holds packs and application files.
        /// </summary>
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        private TkForm m_form;
        /// <summary>
        /// A WinForms timer ticks only while messages are pumped, either in Pump's DoEvents or in
        /// the loop of a modal dialog, so boxes shown inside a click handler are closed as well.
        /// </summary>
        private System.Windows.Forms.Timer m_guard = new System.Windows.Forms.Timer { Interval = 500 };
        private List<string> m_dialogs = new List<string>();

        private T Get<T>(string name)
        {
            // One lookup covers both instance and static fields; for a static field, GetValue
            // ignores m_form.
            return (T)typeof(TkForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(m_form);
        }

        private static bool Pump(Func<bool> done, int seconds)
        {
            // The condition is checked before each 20 ms wait, and once more on return so that a
            // condition met at the deadline still counts. For example, 120 seconds allows about
            // 6000 rounds.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end; )
            {
                Thread.Sleep(20);
                Application.DoEvents();
            }
            return done();
        }

        // Starts the toolbox with its QMOD pack folder and waits until the search has ended and
        // the server lists are read. Message boxes are closed and noted, so none blocks a test.
        private void StartForm(string qmodDir)
        {
            string appData = TkDir.GetAppDataDirectory(), data = TkDir.GetDataDirectory();
            Directory.CreateDirectory(appData);
            // Lines have the form "KEY path"; only the QMOD and TUNER folders are set.
            File.WriteAllText(Path.Combine(appData, "directories.txt"), "QMOD " + qmodDir + "\nTUNER " + Path.Combine(data, "Tuner") + "\n");
            File.WriteAllText(Path.Combine(appData, "internal.txt"), "INTERNAL off\nREGISTERNOSHOW on\n");
            File.WriteAllText(Path.Combine(appData, "useraddresses.txt"), "127.0.0.21 QMOD-HDMI2\n127.0.0.22 QIP-D\n");
            File.Delete(Path.Combine(appData, TkDir.UPDATE_CONFIG_FILE));
            // When the service program is absent, GetServices returns no entries and the form gets
            // null.
            m_form = new TkForm(ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == "Tftpd32_CR"));
            // DecFullDlg is left open so that PackUpdateOffersFullImageBelowItsBase can answer it
            // itself. A form with no msgbox_text field is recorded as its title followed by ": ".
            m_guard.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != m_form && !(f is DecFullDlg)).ToList().ForEach(f => { m_dialogs.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f)); f.Close(); });
            m_guard.Start();
            m_form.Show();
            // The form is ready once the unit controls and the Refresh Versions button are both
            // enabled; this allows up to 120 seconds.
            Assert.True(Pump(() => Get<Control>("m_enableUnits").Enabled && Get<Button>("buttonRefreshVersions").Enabled, 120));
        }

        public void Dispose()
        {
            // The guard is stopped first so that it closes nothing while the form shuts down. The
            // empty-dialogs assert comes last so the cleanup has already run even if it fails.
            m_guard.Dispose();
            m_form.Close();
            m_form.Dispose();
            // This static handler would otherwise carry over into the next test.
            UdpThreadMgr.ThreadFinished = null;
            Assert.Empty(m_dialogs);
        }

        // Selects a unit page and waits until its list holds count units whose details are read.
        private List<UnitInfo> SelectUnits(TkForm.UnitTab tab, int count)
        {
            // The page index is the UnitTab value, so the enum must match the page order.
            Get<TabControl>("tabControlUnits").SelectedIndex = (int)tab;
            ListView list = Get<TabControl>("tabControlUnits").SelectedTab.Controls.OfType<ListView>().First();
            Func<List<UnitInfo>> units = () => list.Items.Cast<ListViewItem>().Select(i => (UnitInfo)i.Tag).ToList();
            // ">=" accepts extra units, but every listed unit must have finished its lookup.
            Assert.True(Pump(() => units().Count >= count && units().All(u => u.LookupDone), 60));
            // Only the first count rows are checked and the rest are unchecked, so only those
            // units take part in the job.
            list.Items.Cast<ListViewItem>().ToList().ForEach(i => i.Checked = i.Index < count);
            return units().Take(count).ToList();
        }

        // Shows the action page that holds the control (selecting a page clears its fields).
        private void Page(string control)
        {
            // The control must sit directly on a page; otherwise the cast to TabPage fails.
            Get<TabControl>("tabControlActions").SelectedTab = (TabPage)Get<Control>(control).Parent;
        }

        private void Click(string button)
        {
            // Buttons that are not on an action page, such as buttonRefresh, are clicked where
            // they are.
            if (Get<Button>(button).Parent is TabPage)
            {
                Page(button);
            }
            // PerformClick raises no Click on a disabled button, so a disabled button must fail
            // the test here.
            Assert.True(Get<Button>(button).Enabled);
            Get<Button>(button).PerformClick();
        }

        // The second unit is typed in: its row follows the swept one's.
        [Fact]
        public void QmodUpdateOfTwoUnitsUpdatesBoth()
        {
            StartForm(Path.Combine(Data, "qmodpack"));
            SelectUnits(TkForm.UnitTab.QMOD, 2);
            Click("buttonStartUpdate");
            // An update of two units can take long, so up to 1200 seconds are allowed. Sub-item 2
            // is the status column.
            Assert.True(Pump(() => Get<ListViewItem[]>("m_updateArray") == null && Get<Button>("buttonStartUpdate").Enabled, 1200));
            Assert.All(Get<ListView>("listViewQmods").Items.Cast<ListViewItem>(), i => Assert.Equal("Success", i.SubItems[2].Text));
            Assert.DoesNotContain("Restore() not done", Get<TextBox>("textBoxStatus").Text);
            // A new search reads both units again: each now reports the pack's version.
            Click("buttonRefresh");
            // After the update, both units report 2.5.7, the pack's version.
            Assert.All(SelectUnits(TkForm.UnitTab.QMOD, 2), u => Assert.Equal("2.5.7", u.Version1));
        }

        // Skip, pressed as soon as the update has begun, stops it before anything is written.
        [Fact]
        public void QmodSkipStopsTheUpdate()
        {
            StartForm(Path.Combine(Data, "qmodpack"));
            string version = SelectUnits(TkForm.UnitTab.QMOD, 1)[0].Version1;
            Click("buttonStartUpdate");
            // Skip is pressed only after the status shows the update has begun.
            Assert.True(Pump(() => Get<TextBox>("textBoxStatus").Text.Contains("Please be patient"), 30));
            Click("buttonSkipUpdate");
            Assert.True(Pump(() => Get<ListViewItem[]>("m_updateArray") == null && Get<Button>("buttonStartUpdate").Enabled, 600));
            Assert.Equal("Stopped", Get<ListView>("listViewQmods").Items[0].SubItems[2].Text);
            Click("buttonRefresh");
            Assert.True(Pump(() => Get<Control>("m_enableUnits").Enabled, 120));
            // The version is unchanged, so nothing was written.
            Assert.Equal(version, SelectUnits(TkForm.UnitTab.QMOD, 1)[0].Version1);
        }

        [Fact]
        public void ChannelMapReachesTwoUnits()
        {
            StartForm(Path.Combine(TkDir.GetDataDirectory(), "Qmod"));
            List<UnitInfo> units = SelectUnits(TkForm.UnitTab.QIPD, 2);
            // The page is selected before the fields are filled, because selecting a page clears
            // its fields.
            Page("buttonQipdSend");
            Get<TextBox>("textBoxQipdCh").Text = "5-1";
            Get<TextBox>("textBoxQipdChName").Text = "JOBTEST";
            Get<TextBox>("textBoxQipdProg").Text = "3";
            Get<TextBox>("textBoxQipdIpAddr").Text = "239.1.1.5";
            Get<TextBox>("textBoxQipdPort").Text = "5000";
            Click("buttonQipdAdd");
            // Send becomes enabled once a channel has been added.
            Assert.True(Pump(() => Get<Button>("buttonQipdSend").Enabled, 30));
            Click("buttonQipdSend");
            Assert.True(Pump(() => Get<ListViewItem[]>("m_updateArray") == null && Get<Button>("buttonQipdSend").Enabled, 60));
            foreach (UnitInfo unit in units)
            {
                // Each unit's ">LC" reply lists the new channel name, which shows the map reached
                // both units.
                Assert.Contains("JOBTEST", TkForm.SendCmd(unit, ">LC", true, 10));
            }
        }

        [Fact]
        public void DebugPackageEndsAsZip()
        {
            StartForm(Path.Combine(TkDir.GetDataDirectory(), "Qmod"));
            SelectUnits(TkForm.UnitTab.QMOD, 1);
            // The page is shown before the description is typed, so selecting it does not clear
            // the text.
            Page("richTextBoxDescription");
            Get<RichTextBox>("richTextBoxDescription").Text = "Job test";
            Click("buttonGetDbgPkg");
            Label label = Get<Label>("labelGetDbgPkg");
            Assert.True(Pump(() => label.Text != "Working ..." && Get<Button>("buttonGetDbgPkg").Enabled, 120));
            string package = Get<Label>("labelDbgPkgPath").Text;
            Assert.Equal("Done", label.Text);
            // The label holds a folder, and the zip inside it carries the folder's name: a folder
            // ending in X holds X.zip.
            Assert.True(File.Exists(Path.Combine(package, Path.GetFileName(package) + ".zip")));
        }

        // Create, then Send on the Advanced page: a clone file that an earlier send left in the
        // data folder is replaced by the one sent.
        [Fact]
        public void CloneCreatedOnTheAdvancedPageIsSentBack()
        {
            StartForm(Path.Combine(TkDir.GetDataDirectory(), "Qmod"));
            SelectUnits(TkForm.UnitTab.QMOD, 1);
            Click("buttonCloneCreate");
            Label created = Get<Label>("labelCreateClone"), sent = Get<Label>("labelSendClone");
            Assert.True(Pump(() => created.Text == "Done" && Get<Button>("buttonSendClone").Enabled, 60));
            // The stale clone is written after Create has finished and before Send, and Send must
            // still end with "Done".
            File.WriteAllText(Path.Combine(TkForm.GetDir(DirType.DATA), "custom_reset.clo"), "stale\n");
            Click("buttonSendClone");
            Assert.True(Pump(() => sent.Text != "Sending ..." && Get<Button>("buttonSendClone").Enabled, 60));
            Assert.Equal("Done", sent.Text);
        }

        [Fact]
        public void DownloadedPackIsUnzippedAndOffered()
        {
            string qmodDir = Path.Combine(TkDir.GetDataDirectory(), "QmodDownload");
            StartForm(qmodDir);
            Click("buttonUpdateDownload");
            ComboBox versions = Get<ComboBox>("comboBoxQmodVer");
            // The combo box lists 3.2.1 only after the download has been unzipped into the pack
            // folder, which the next assert checks.
            Assert.True(Pump(() => versions.Items.Contains("3.2.1") && Get<Button>("buttonUpdateDownload").Enabled, 60));
            Assert.True(File.Exists(Path.Combine(qmodDir, "qmodconfig-3.2.1.txt")));
        }

        [Fact]
        public void CommandReachesEachCheckedUnit()
        {
            StartForm(Path.Combine(TkDir.GetDataDirectory(), "Qmod"));
            List<UnitInfo> units = SelectUnits(TkForm.UnitTab.QIPD, 2);
            TextBox cmd = Get<TextBox>("textBoxCmd");
            Page("textBoxCmd");
            cmd.Text = ">0NM";
            // The Enter key handler is invoked directly, because no real key press happens in the
            // test.
            typeof(TkForm).GetMethod("textBoxCmd_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, new object[] { cmd, new KeyEventArgs(Keys.Enter) });
            TextBox rx = Get<TextBox>("textBoxRx");
            // Each checked unit's name must appear in the received text.
            Assert.True(Pump(() => units.All(u => rx.Text.Contains(u.Name)), 20));
            Assert.Contains(">0NM", Get<TextBox>("textBoxTx").Text);
        }

        // DXL Update over the network (AppBlTcpUpdate), with the pack's application in its folder.
        [Fact]
        public void AppUpdateOverTcpShowsStatusAndNewVersion()
        {
            string dxlDir = Path.Combine(TkDir.GetDataDirectory(), "Dxl");
            Directory.CreateDirectory(dxlDir);
            // Overwriting lets the test run again on the same folder.
            File.Copy(Path.Combine(Data, "DXL_APP_V1.01.s37"), Path.Combine(dxlDir, "ICE_HE_DXL_V1.01.s37"), true);
            StartForm(Path.Combine(TkDir.GetDataDirectory(), "Qmod"));
            SelectUnits(TkForm.UnitTab.DXL, 1);
            Page("checkBoxUpdateApp");
            Get<CheckBox>("checkBoxUpdateApp").Checked = true;
            Get<CheckBox>("checkBoxUpdateBl").Checked = false;
            // The asserts follow without Pump, so this update finishes inside the click handler.
            Click("buttonDxlUpdateStart");
            Assert.Equal("1.01", Get<ListView>("listViewDxl").Items[0].SubItems[1].Text);
            Assert.Equal("Updating Head End DXL Application -- Success", Get<Label>("labelDxlUpdateDevice").Text);
        }

        // Bar QIPD's decoder (1.18) is below the QIP-D full image's base, Lobby QIPD's (1.19) is
        // not: only Bar QIPD gets the dialog, which downloads the full image, and on OK both
        // take the pack.
        [Fact]
        public void PackUpdateOffersFullImageBelowItsBase()
        {
            string pack = Path.Combine(TkDir.GetDataDirectory(), "Qipd"), pointer = Path.Combine(TkDir.GetAppDataDirectory(), TkDir.QIPD_CONFIG_FILE);
            Directory.CreateDirectory(pack);
            File.Copy(Path.Combine(Data, "packs", "qipdconfig-2.18.0.txt"), Path.Combine(pack, "qipdconfig-2.18.0.txt"), true);
            // Each package holds its own version; for example, "app-2.18" gives qipd-app-2.18.pkg
            // containing "2.18" and a newline.
            foreach (string part in new[] { "app-2.18", "bl-1.05", "kernel-1.10", "lib-1.02" })
                File.WriteAllText(Path.Combine(pack, "qipd-" + part + ".pkg"), part.Split('-')[1] + "\n");
            File.WriteAllText(pointer, "qipdconfig-2.18.0.txt\r\n");
            StartForm(Path.Combine(TkDir.GetDataDirectory(), "Qmod"));
            List<UnitInfo> units = SelectUnits(TkForm.UnitTab.QIPD, 2);
            List<string> offered = new List<string>();
            // A second timer plays the user in DecFullDlg every 200 ms; m_guard leaves that dialog
            // alone.
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
            user.Tick += (s, e) =>
            {
                foreach (DecFullDlg dlg in Application.OpenForms.OfType<DecFullDlg>().Where(d => d.Visible).ToList())
                {
                    // An empty label means nothing has been downloaded yet, so Download is
                    // pressed; "Done" leads to OK. Otherwise button is null, no button matches,
                    // and nothing is clicked while the download runs.
                    string button = DecFullDlg.LabelDecFullDownload.Text == "" ? "Download" : DecFullDlg.LabelDecFullDownload.Text == "Done" ? "OK" : null;
                    if (button == "Download")
                        offered.Add(dlg.Controls[0].Text);
                    dlg.Controls.OfType<Button>().FirstOrDefault(b => b.Text == button)?.PerformClick();
                }
            };
            // The finally block disposes the user timer even when Click's assert fails.
            try
            {
                Click("buttonQipdPackStart");
            }
            finally
            {
                user.Dispose();
            }
            // Only Bar QIPD was offered the full image.
            Assert.Equal(new[] { "Bar QIPD, 127.0.0.22 needs a full decoder update first." }, offered);
            Assert.True(File.Exists(Path.Combine(pack, "HD4IP_Full_V120.bin")));
            // After the job, the pointer still names the same descriptor.
            Assert.Equal("qipdconfig-2.18.0.txt\r\n", File.ReadAllText(pointer));
            // Both units report 2.18 in their ">DV3" reply.
            Assert.All(units, u => Assert.Contains("2.18", TkForm.SendCmd(u, ">DV3", true, 10)));
        }

        // A manual the server lists but lacks fails the job with its error; a pack the server
        // does not list fails with its error and leaves no "Downloading ...".
        [Fact]
        public void FailedDownloadsEndWithTheirError()
        {
            StartForm(Path.Combine(TkDir.GetDataDirectory(), "Qmod"));
            ListView manuals = Get<ListView>("listViewManuals");
            Page("buttonManualsDownload");
            // The server's list holds three manuals; the wait ends once all three are shown.
            Assert.True(Pump(() => manuals.Items.Count == 3, 30));
            manuals.Items.Cast<ListViewItem>().ToList().ForEach(i => i.Checked = true);
            Click("buttonManualsDownload");
            Label label = Get<Label>("labelManuals");
            Assert.True(Pump(() => label.Text != "Downloading ..." && m_dialogs.Count == 1, 60));
            Assert.Equal("Failed", label.Text);
            Assert.Contains("Could not download /manuals/TOOLBOX/RalsaRa_Guide.pdf", m_dialogs[0]);
            // The other manuals are still downloaded even though one download fails.
            Assert.True(File.Exists(Path.Combine(TkForm.GetDir(DirType.MANUALS), "QMOD_Manual.pdf")));

            SelectUnits(TkForm.UnitTab.TUNER, 1);
            Click("buttonDownload");
            // The failed tuner pack download adds a second dialog.
            Assert.True(Pump(() => m_dialogs.Count == 2 && Get<Button>("buttonDownload").Enabled, 60));
            Assert.NotEqual("Downloading ...", Get<Label>("labelFpStatus").Text);
            // Both dialogs were expected, so the list is cleared to let Dispose pass.
            m_dialogs.Clear();
        }
    }
}
