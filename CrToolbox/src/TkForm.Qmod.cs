/*
 * Runs the QMOD/QIP tab of the toolbox form. It covers the update package (download, picking its
 * folder, choosing a per-version config), clone data (create, read or send a .clo file) and debug
 * packages. Each device action checks the selected unit, finds its network adapter, starts a TFTP
 * server on the data directory, disables the UI, and then starts a terminal sequence against that
 * adapter address. Config choice works through a pointer file, qmodconfig.txt, in the app-data
 * directory; it names a qmodconfig-<version> file that ReadQmodConfigFile loads into the static
 * m_qmodConfig. Debug packages share m_dbgPkgId across three steps: gather the description and
 * log, store the converted debug.txt and an optional clone, then zip the folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using Ionic.Zip;

namespace NorteRex
{
    public partial class TkForm : Form
    {
        private int m_currentUpdate = -1;

        /// <summary>
        /// Path of the clone file that Send copies to the device. Create and Read set it to a new
        /// timestamped name in the data directory, and Browse sets it to the chosen file. An empty
        /// value makes Send refuse to run.
        /// </summary>
        private string m_sendCloneFilename = string.Empty;

        /// <summary>
        /// InitializeComponent must run first because it builds eventLog1, which is then published
        /// through the static ToolKit.TkEventLog. The given service controller is kept in
        /// m_tftpdService.
        /// </summary>
        public TkForm(ServiceController serviceCtrl)
        {
            InitializeComponent();
            ToolKit.TkEventLog = eventLog1;
            m_tftpdService = serviceCtrl;
        }

        /// <summary>
        /// Process.Start with a document path asks the shell to open the file with the program tied
        /// to its extension. When there is no log, a warning appears instead of an error.
        /// </summary>
        private void buttonViewLogFile_Click(object sender, EventArgs e)
        {
            string logFilePath = TkDir.GetLogFilePath(LogFileType.QMOD_LOG);
            if (File.Exists(logFilePath) == true)
            {
                System.Diagnostics.Process.Start(logFilePath);
            }
            else
            {
                MessageBox.Show("No update log file found.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Copies the QMOD/QIP update log to a user-chosen .txt path. A missing log stops early
        /// with an information box, and any copy or dialog failure shows the full exception text.
        /// </summary>
        private void buttonSaveLogFile_Click(object sender, EventArgs e)
        {
            string logFilePath = TkDir.GetLogFilePath(LogFileType.QMOD_LOG);
            if (File.Exists(logFilePath) == false)
            {
                MessageBox.Show("There is no QMOD/QIP update log to save.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                // The dialog opens in the update package folder with no file name filled in, and
                // filter index 1 selects the txt entry. RestoreDirectory puts the process working
                // directory back after the dialog closes.
                string dirPath = m_directories.GetDir(DirType.QMOD_PACK);
                this.saveFileDialog1.InitialDirectory = dirPath;
                this.saveFileDialog1.FileName = string.Empty;
                this.saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                this.saveFileDialog1.FilterIndex = 1;
                this.saveFileDialog1.RestoreDirectory = true;
                this.saveFileDialog1.Title = "Save QMOD/QIP Update Log";
                if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    string saveFilePath = this.saveFileDialog1.FileName;
                    // Overwrite is true, so choosing an existing file replaces it rather than
                    // throwing.
                    File.Copy(logFilePath, saveFilePath, true);
                    MessageBox.Show("Log file saved to " + saveFilePath, TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts an SFTP download of the QMOD/QIP package. The UI is cleared and disabled first,
        /// and leftover temporary zip files are removed so they cannot mix with the new download.
        /// </summary>
        private void buttonUpdateDownload_Click(object sender, EventArgs e)
        {
            ClearQmodUpdateControls();
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.QMOD_UPDATE, false);
            DeleteTempZipFiles();

            DownloadInfo downloadInfo = m_verInfo.GetDownloadInfo(FwPack.QMOD_QIP);
            // The internal server variant uses IntlFileName and Path(true); the public one uses
            // FileName and Path(false).
            if (UseInternalServerVersion(FwPack.QMOD_QIP))
            {
                m_sftpMgr.ExecuteDownloadFile(FwPack.QMOD_QIP, downloadInfo.IntlFileName, downloadInfo.Path(true));
            }
            else
            {
                m_sftpMgr.ExecuteDownloadFile(FwPack.QMOD_QIP, downloadInfo.FileName, downloadInfo.Path(false));
            }
        }

        /// <summary>
        /// Lets the user pick the update package folder, rejects system locations, then rebuilds
        /// everything that depends on that folder.
        /// </summary>
        private void buttonUpdateBrowse_Click(object sender, EventArgs e)
        {
            string dirPath = string.Empty;
            try
            {
                this.folderBrowserDialog1.SelectedPath = m_directories.GetDir(DirType.QMOD_PACK);
                if (this.folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                {
                    dirPath = this.folderBrowserDialog1.SelectedPath;
                    // These are plain case-sensitive substring checks. C:\ProgramData\Other is
                    // rejected while ProgramData\ followed by TkMisc.MAIN_FOLDER is allowed. Any
                    // path containing Program Files or Windows, even D:\Windows Builds, is
                    // rejected.
                    if (((dirPath.Contains("ProgramData") == true) && (dirPath.Contains(@"ProgramData\" + TkMisc.MAIN_FOLDER) == false)) ||
                        (dirPath.Contains("Program Files") == true) ||
                        (dirPath.Contains("Windows") == true))
                    {
                        MessageBox.Show(string.Format("Please pick a directory other than {0}.", dirPath), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        dirPath = string.Empty;
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // An empty dirPath here covers a cancelled dialog, a rejected folder and an exception,
            // so none of them changes saved settings.
            if (dirPath != string.Empty)
            {
                // The order matters. The folder is saved, the local version is read from it, and
                // qmodconfig.txt is rewritten to that version before ReadQmodConfigFile loads it.
                // FillComboBoxVersion must fill the list before SelectComboBoxVersion looks the
                // loaded version up in it.
                this.labelUpdateDir.Text = dirPath;
                m_directories.SetDir(DirType.QMOD_PACK, dirPath);
                m_directories.Write();
                m_verInfo.SetLocalQmodVersion();
                CreateQmodConfigFile(true);
                ReadQmodConfigFile();
                FillComboBoxVersion();
                SelectComboBoxVersion();
                SetQmodDownload();
            }
        }

        /// <summary>
        /// Changing the source device clears the advanced tab's labels and state; an empty list
        /// only triggers a warning.
        /// </summary>
        private void comboBoxGetClone_SelectionChangeCommitted(object sender, EventArgs e)
        {
            ClearQmodAdvancedControls();
            if (this.comboBoxGetClone.Items.Count == 0)
            {
                MessageBox.Show("There are no devices.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }

        /// <summary>
        /// Has the selected device build a new clone file and fetch it over TFTP into the data
        /// directory. The device must pass the source version check.
        /// </summary>
        private void buttonCloneCreate_Click(object sender, EventArgs e)
        {
            if (this.comboBoxGetClone.SelectedIndex < 0)
            {
                MessageBox.Show("No device to create data for is selected.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            UnitInfo unitInfo = (UnitInfo)this.comboBoxGetClone.Items[this.comboBoxGetClone.SelectedIndex];
            if (unitInfo == null)
            {
                return;
            }
            // Only createInfo is given, so just the source device's version is checked and no
            // omit-IP prompt appears.
            if (CheckSendClone(unitInfo, null) == false)
            {
                return;
            }

            String dataPath = m_directories.GetDir(DirType.DATA);
            // The timestamp uses hyphens instead of colons, which keeps the name valid on Windows
            // and makes names sort by time.
            string filename = unitInfo.Name + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".clo";
            m_sendCloneFilename = Path.Combine(dataPath, filename);

            AdapterInfo adapterInfo = m_lanInfo.FindAdapterInfo(unitInfo);
            if (adapterInfo == null)
            {
                MessageBox.Show("Unable to create clone data file.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            this.labelTftpDir.Text = dataPath;
            // The TFTP server is started on the data directory before the terminal sequence, so it
            // is ready when the device transfers the file.
            m_tftpMgr.Start(adapterInfo.IpAddress, dataPath);
            m_tftpMgr.WriteTftpMsg("TFTP transfer of newly created Clone file from QMOD to PC");

            // Any earlier custom_reset.clo is removed before the device transfers a new one. This
            // leaves only the file from this run in the data directory.
            string sourceFilePath = Path.Combine(dataPath, "custom_reset.clo");
            if (File.Exists(sourceFilePath) == true)
                File.Delete(sourceFilePath);

            this.labelExistingData.Text = string.Empty;
            this.labelExistingData.BackColor = SystemColors.Window;
            this.labelSendClone.Text = string.Empty;
            this.labelSendClone.BackColor = Color.Transparent;
            SetLabel(TkCtrlId.LBL_CREATE_CLONE, "Working ...");
            SetLabelColor(TkCtrlId.LBL_CREATE_CLONE, Color.Yellow);

            // The controls stay disabled when this handler returns; nothing in this method turns
            // them back on.
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.QMOD_ADVANCED, false);         
            m_termMgr.Start(TermSequence.CREATE_CLONE_FILE, adapterInfo.IpAddress, unitInfo);
        }

        /// <summary>
        /// Same steps as Create, except that it starts READ_CLONE_FILE, which fetches the device's
        /// existing clone data instead of building new data.
        /// </summary>
        private void buttonCloneRead_Click(object sender, EventArgs e)
        {
            if (this.comboBoxGetClone.SelectedIndex < 0)
            {
                MessageBox.Show("No device to create data for is selected.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            UnitInfo unitInfo = (UnitInfo)this.comboBoxGetClone.Items[this.comboBoxGetClone.SelectedIndex];
            if (unitInfo == null)
            {
                return;
            }
            if (CheckSendClone(unitInfo, null) == false)
            {
                return;
            }

            String dataPath = m_directories.GetDir(DirType.DATA);
            string filename = unitInfo.Name + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".clo";
            m_sendCloneFilename = Path.Combine(dataPath, filename);

            AdapterInfo adapterInfo = m_lanInfo.FindAdapterInfo(unitInfo);
            if (adapterInfo == null)
            {
                MessageBox.Show("Unable to create clone data file.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            this.labelTftpDir.Text = dataPath;
            m_tftpMgr.Start(adapterInfo.IpAddress, dataPath);
            m_tftpMgr.WriteTftpMsg("TFTP transfer of QMOD clone file to PC");

            string sourceFilePath = Path.Combine(dataPath, "custom_reset.clo");
            if (File.Exists(sourceFilePath) == true)
                File.Delete(sourceFilePath);

            this.labelSendClone.Text = string.Empty;
            this.labelSendClone.BackColor = Color.Transparent;
            this.labelExistingData.Text = string.Empty;
            this.labelExistingData.BackColor = SystemColors.Window;
            SetLabel(TkCtrlId.LBL_CREATE_CLONE, "Working ...");
            SetLabelColor(TkCtrlId.LBL_CREATE_CLONE, Color.Yellow);

            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.QMOD_ADVANCED, false);
            m_termMgr.Start(TermSequence.READ_CLONE_FILE, adapterInfo.IpAddress, unitInfo);
        }

        /// <summary>
        /// Sends the remembered clone file to the device chosen in the send list. Its checks run in
        /// order: a file is chosen, the device list is not empty, the file still exists, and the
        /// target's version passes CheckSendClone.
        /// </summary>
        private void buttonSendClone_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_sendCloneFilename) == true)
            {
                MessageBox.Show("Please Create, Copy or Browse to an existing clone file to send.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (this.comboBoxSendClone.Items.Count == 0)
            {
                MessageBox.Show("There are no devices to send data to.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A file picked earlier may have been moved or deleted since, so existence is checked
            // again and the send label is marked Failed.
            if (File.Exists(m_sendCloneFilename) == false)
            {
                SetLabel(TkCtrlId.LBL_SEND_CLONE, "Failed");
                SetLabelColor(TkCtrlId.LBL_SEND_CLONE, Color.Tomato);
                MessageBox.Show("No clone data file found: " + m_sendCloneFilename, TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            UnitInfo unitInfo = (UnitInfo)this.comboBoxSendClone.Items[this.comboBoxSendClone.SelectedIndex];
            if (unitInfo == null)
            {
                return;
            }
            // Only sendInfo is given. This may show the omit-IP prompt and clear checkBoxOmitIp
            // before returning true.
            if (CheckSendClone(null, unitInfo) == false)
            {
                return;
            }

            SetLabel(TkCtrlId.LBL_SEND_CLONE, "Sending ...");
            SetLabelColor(TkCtrlId.LBL_SEND_CLONE, Color.Yellow);

            // The label shows Sending before the copy and adapter lookup, so a missing adapter
            // switches it straight to Failed.
            String dataPath = m_directories.GetDir(DirType.DATA);
            // The device fetches this fixed name, so the copy replaces any stale one.
            string destFilePath = Path.Combine(dataPath, "custom_reset.clo");
            File.Copy(m_sendCloneFilename, destFilePath, true);

            AdapterInfo adapterInfo = m_lanInfo.FindAdapterInfo(unitInfo);
            if (adapterInfo == null)
            {
                SetLabel(TkCtrlId.LBL_SEND_CLONE, "Failed");
                SetLabelColor(TkCtrlId.LBL_SEND_CLONE, Color.Tomato);
                MessageBox.Show("Unable to send clone data file.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            this.labelTftpDir.Text = dataPath;
            m_tftpMgr.Start(adapterInfo.IpAddress, dataPath);
            m_tftpMgr.WriteTftpMsg("TFTP transfer of clone file from PC to QMOD");

            // The T/F flag is read after CheckSendClone, so an OK to the include-IP prompt is sent
            // as F.
            string[] args = new string[1];
            args[0] = this.checkBoxOmitIp.Checked ? "T" : "F";

            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.QMOD_ADVANCED, false);
            m_termMgr.Start(TermSequence.SEND_CLONE_FILE, adapterInfo.IpAddress, unitInfo, args);
        }

        /// <summary>
        /// Checks device versions for clone work. Either argument may be null, which skips its
        /// checks. It returns false after showing a message whenever a check fails. A version of
        /// empty or ? counts as unknown and is refused with a retry hint.
        /// </summary>
        private bool CheckSendClone(UnitInfo createInfo, UnitInfo sendInfo)
        {
            TriPartVersion createVersion = null;
            TriPartVersion sendVersion = null;

            if (createInfo != null)
            {
                if (createInfo.Version1 == string.Empty || createInfo.Version1 == "?")
                {
                    MessageBox.Show(string.Format("Unknown version for device {0}. Please wait and try again.\r\n", createInfo.Name), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            if (createInfo != null)
            {
                createVersion = new TriPartVersion(createInfo.Version1);
                sendVersion = new TriPartVersion(TkMisc.VERSION_2_3_1);
                // GreaterThan is strict, so a device reporting exactly TkMisc.VERSION_2_3_1 is
                // refused, which matches the 2.3.2 floor in the message.
                if (createVersion.GreaterThan(sendVersion) == false)
                {
                    MessageBox.Show(string.Format("Cannot send Custom Reset Data to device {0} with version before 2.3.2\r\n", createInfo.Name), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            if (sendInfo != null)
            {
                if (sendInfo.Version1 == string.Empty || sendInfo.Version1 == "?")
                {
                    MessageBox.Show(string.Format("Unknown version for device {0}. Please wait and try again.\r\n", sendInfo.Name), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            if (sendInfo != null)
            {
                // In this block createVersion holds the target device's version and sendVersion
                // holds the threshold being compared against.
                createVersion = new TriPartVersion(sendInfo.Version1);
                sendVersion = new TriPartVersion(TkMisc.VERSION_2_4_0);
                // Omitting IP data needs a target newer than TkMisc.VERSION_2_4_0. OK clears the
                // checkbox and goes on; Cancel returns false. This prompt runs before the
                // minimum-version check below, so the checkbox may already be cleared when that
                // check then fails.
                if (this.checkBoxOmitIp.Checked == true && createVersion.GreaterThan(sendVersion) == false)
                {
                    if (MessageBox.Show(string.Format("Cannot send Custom Reset Data, with Leave Out IP Info, to device {0} with version before 2.4.1. Continue, but Include IP Info?\r\n", 
                        sendInfo.Name), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                    {
                        this.checkBoxOmitIp.Checked = false;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Any send target also needs a version newer than TkMisc.VERSION_2_3_1, whatever
                // the omit-IP choice.
                createVersion = new TriPartVersion(sendInfo.Version1);
                sendVersion = new TriPartVersion(TkMisc.VERSION_2_3_1);
                if (createVersion.GreaterThan(sendVersion) == false)
                {
                    MessageBox.Show(string.Format("Cannot send Custom Reset Data to device {0} with version before 2.3.2\r\n", sendInfo.Name), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lets the user pick an existing .clo file in the data directory as the file to send. A
        /// valid pick sets m_sendCloneFilename, shows its path in light blue and blanks the create
        /// and send status labels.
        /// </summary>
        private void buttonCloneBrowse_Click(object sender, EventArgs e)
        {
            string dirPath = string.Empty;
            try
            {
                dirPath = m_directories.GetDir(DirType.DATA);
                this.openFileDialog1.InitialDirectory = dirPath;
                this.openFileDialog1.FileName = string.Empty;
                this.openFileDialog1.Filter = "Clone files(*.clo) | *.clo";
                this.openFileDialog1.Title = "Find Clone File";
                if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    ClearQmodAdvancedControls();

                    string filePath = this.openFileDialog1.FileName;
                    // Only an existing file is accepted; otherwise the path label is blanked and
                    // the remembered file name stays as it was.
                    if (File.Exists(filePath) == true)
                    {
                        m_sendCloneFilename = filePath;
                        this.labelExistingData.Text = m_sendCloneFilename;
                        this.labelExistingData.BackColor = Color.LightBlue;
                        this.labelSendClone.Text = string.Empty;
                        this.labelSendClone.BackColor = Color.Transparent;
                        this.labelCreateClone.Text = string.Empty;
                        this.labelCreateClone.BackColor = Color.Transparent;
                    }
                    else
                    {
                        this.labelExistingData.Text = "";
                        MessageBox.Show("Invalid .clo file.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Static read-only access to the loaded configurations, so other code can read them
        /// without a reference to the form. Here only m_qmodConfig is assigned, in
        /// ReadQmodConfigFile.
        /// </summary>
        public static QmodConfiguration QmodConfig
        {
            get { return m_qmodConfig; }
        }
        public static TbDecConfiguration QipdConfig
        {
            get { return m_qipdConfig; }
        }
        public static TbDecConfiguration Atsc4kConfig
        {
            get { return m_atsc4kConfig; }
        }
        public static TbDecConfiguration Atscsdi4iConfig
        {
            get { return m_atscsdi4iConfig; }
        }
        public static TbDecConfiguration ipsdi4iConfig
        {
            get { return m_ipsdi4iConfig; }
        }
        public static TbDecConfiguration icc1tcConfig
        {
            get { return m_icc1tcConfig; }
        }
        public static TbDecConfiguration atscminiConfig
        {
            get { return m_atscminiConfig; }
        }

        /// <summary>
        /// The config is reloaded only when SelectQmodConfig managed to rewrite the pointer file.
        /// </summary>
        private void comboBoxQmodVer_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (SelectQmodConfig() == true)
            {
                ReadQmodConfigFile();
            }
        }
        /// <summary>
        /// The version list is rebuilt on each mouse press, so config files added to the folder
        /// appear before the list drops down.
        /// </summary>
        private void comboBoxQmodVer_MouseDown(object sender, MouseEventArgs e)
        {
            FillComboBoxVersion();
        }

        /// <summary>
        /// Points qmodconfig.txt at the config file for the chosen version. It fails with a message
        /// when nothing is selected, when that config file is missing from the update package
        /// folder, or when the write throws.
        /// </summary>
        private bool SelectQmodConfig()
        {
            if (this.comboBoxQmodVer.SelectedItem == null)
            {
                MessageBox.Show("No update configuration found.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            string version = this.comboBoxQmodVer.SelectedItem.ToString();
            // For a selected version 2.4.1 this builds qmodconfig-2.4.1 followed by TkMisc.TXT,
            // which is looked for in the update package folder.
            String configFilename = "qmodconfig-" + version + TkMisc.TXT;
            string dirPath = m_directories.GetDir(DirType.QMOD_PACK);
            string configFilePath = Path.Combine(dirPath, configFilename);
            if (File.Exists(configFilePath) == false)
            {
                MessageBox.Show("Selected update configuration not found.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            dirPath = m_directories.GetDir(DirType.APP_DATA);
            string configFilePathTarget = Path.Combine(dirPath, "qmodconfig.txt");
            try
            {
                // Only the file name is written, with no directory and no trailing newline, and it
                // replaces the file's whole contents.
                File.WriteAllText(configFilePathTarget, configFilename);
                return true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Replaces m_qmodConfig with a new QmodConfiguration and reads it. A false from Read sets
        /// the field to null. If Read throws, the field keeps the new object while the method
        /// returns false.
        /// </summary>
        private bool ReadQmodConfigFile()
        {
            bool retVal = false;
            try
            {
                m_qmodConfig = new QmodConfiguration();
                if (m_qmodConfig.Read() == false)
                {
                    m_qmodConfig = null;
                }
                else
                {
                    retVal = true;
                }
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// Writes qmodconfig.txt pointing at the local package version's config. It writes when the
        /// file is missing or overwrite is true; otherwise it returns true without change.
        /// </summary>
        private bool CreateQmodConfigFile(bool overwrite)
        {
            bool retVal = false;
            String dirPath = m_directories.GetDir(DirType.APP_DATA);
            String configFilePath = Path.Combine(dirPath, "qmodconfig.txt");
            if (File.Exists(configFilePath) == false || overwrite == true)
            {
                DownloadInfo downloadInfo = m_verInfo.GetDownloadInfo(FwPack.QMOD_QIP);
                // With no local version known, nothing is written and the method returns false.
                if (string.IsNullOrEmpty(downloadInfo.LocalVersion.One) == false)
                {
                    try
                    {
                        using (StreamWriter writer = new StreamWriter(configFilePath))
                        {
                            // Unlike SelectQmodConfig, this write ends the file name with
                            // TkMisc.NEW_LINE.
                            string configFilename = "qmodconfig-" + downloadInfo.LocalVersion.One + TkMisc.TXT + TkMisc.NEW_LINE;
                            writer.Write(configFilename);
                        }
                        retVal = true;
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show(exc.Message, TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// Rebuilds the version list from config file names in the update package folder and keeps
        /// the previous choice when it can.
        /// </summary>
        private void FillComboBoxVersion()
        {
            string currentSelection = string.Empty;
            if (this.comboBoxQmodVer.SelectedItem != null)
            {
                currentSelection = this.comboBoxQmodVer.SelectedItem.ToString();
            }
            this.comboBoxQmodVer.Items.Clear();
            FileInfo[] configFileInfos = TkDir.GetConfigFiles(DirType.QMOD_PACK);
            if (configFileInfos != null)
            {
                foreach (FileInfo fileInfo in configFileInfos)
                {
                    // Names from which no version can be parsed are skipped, so stray files in the
                    // folder do not become list entries.
                    string version = TriPartVersion.Parse(fileInfo.Name);
                    if (string.IsNullOrEmpty(version) == false)
                    {
                        this.comboBoxQmodVer.Items.Add(version);
                    }
                }
            }
            // Say the list is 2.3.2, 2.4.1 and the old choice 2.5.0 is gone. IndexOf gives -1, so
            // the last entry, index 1 (2.4.1), is selected; an empty list leaves index -1.
            int selectIndex = -1;
            if (currentSelection != string.Empty)
                selectIndex = this.comboBoxQmodVer.Items.IndexOf(currentSelection);
            if (selectIndex == -1 && this.comboBoxQmodVer.Items.Count > 0)
                selectIndex = this.comboBoxQmodVer.Items.Count - 1;
            this.comboBoxQmodVer.SelectedIndex = selectIndex;
        }

        /// <summary>
        /// Moves the list selection to the version named by the loaded config. It leaves the
        /// selection alone when no config is loaded or its version is not in the list.
        /// </summary>
        private void SelectComboBoxVersion()
        {
            if (m_qmodConfig != null && string.IsNullOrEmpty(m_qmodConfig.ConfigFilename) == false)
            {
                string version = TriPartVersion.Parse(m_qmodConfig.ConfigFilename);
                if (string.IsNullOrEmpty(version) == false)
                {
                    int selectIndex = this.comboBoxQmodVer.Items.IndexOf(version);
                    if (selectIndex > -1)
                        this.comboBoxQmodVer.SelectedIndex = selectIndex;
                }
            }
        }

        /// <summary>
        /// Static log object, readable and settable without a form reference.
        /// </summary>
        public static GeneralLog TbBbUpdateLog
        {
            get { return m_tbBbUpdateLog; }
            set { m_tbBbUpdateLog = value; }
        }
        private void comboBoxDbgPkg_SelectedIndexChanged(object sender, EventArgs e)
        {
            ClearQmodDebugControls();
        }

        /// <summary>
        /// Starts a debug package for the selected device. The package folder is
        /// data\debug_&lt;timestamp&gt;, holding the user's description and a copy of the QMOD log.
        /// The device's debug output is then fetched through GET_DBG_FILE.
        /// </summary>
        private void buttonGetDbgPkg_Click(object sender, EventArgs e)
        {
            if (comboBoxDbgPkg.Items.Count == 0)
            {
                MessageBox.Show("There are no devices.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            UnitInfo unitInfo = (UnitInfo)this.comboBoxDbgPkg.Items[comboBoxDbgPkg.SelectedIndex];
            // IsNullOrEmpty lets a description made only of spaces through; only a fully empty box
            // is refused.
            if (string.IsNullOrEmpty(this.richTextBoxDescription.Text) == true)
            {
                MessageBox.Show("Please write a brief description of the problem.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            String dataPath = m_directories.GetDir(DirType.DATA);

            AdapterInfo adapterInfo = m_lanInfo.FindAdapterInfo(unitInfo);
            if (adapterInfo == null)
            {
                MessageBox.Show("Unable to get debug package.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            m_tftpMgr.Start(adapterInfo.IpAddress, dataPath);
            m_tftpMgr.WriteTftpMsg("TFTP transfer of debug files from QMOD to PC");
            SetLabel(TkCtrlId.LBL_GET_DBG_PKG, "Working ...");
            SetLabelColor(TkCtrlId.LBL_GET_DBG_PKG, Color.Yellow);

            // m_dbgPkgId names the package folder and the zip and is shared by CreateDbgCloneFile,
            // FinishDbgPkg and the view/open buttons. It changes only when a new package starts.
            m_dbgPkgId = "debug_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

            string packagePath = Path.Combine(dataPath, m_dbgPkgId);
            this.labelDbgPkgPath.Text = packagePath;
            Directory.CreateDirectory(packagePath);

            if (string.IsNullOrEmpty(this.richTextBoxDescription.Text) == false)
            {
                // AppendText creates description.txt; it starts with the device name, then a blank
                // line, then the user's text.
                using (StreamWriter writer = File.AppendText(Path.Combine(packagePath, "description.txt")))
                {
                    writer.Write(unitInfo.Name + TkMisc.NEW_LINE + TkMisc.NEW_LINE);
                    writer.Write(this.richTextBoxDescription.Text + TkMisc.NEW_LINE);
                }
            }
            string logSourcePath = TkDir.GetLogFilePath(LogFileType.QMOD_LOG);
            if (File.Exists(logSourcePath) == true)
            {
                string logDestPath = Path.Combine(packagePath, "qmodlogfile.txt");
                // Copy without overwrite; the folder is new for this package, so the file is not
                // expected to exist yet.
                File.Copy(logSourcePath, logDestPath);
            }
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.QMOD_DEBUG, false);                      

            // debug.txt in the data directory is removed first, so the file CreateDbgCloneFile
            // later converts comes from this device run.
            string dataFilePath = Path.Combine(dataPath, "debug.txt");
            if (File.Exists(dataFilePath) == true)
            {
                File.Delete(dataFilePath);
            }
            m_termMgr.Start(TermSequence.GET_DBG_FILE, adapterInfo.IpAddress, unitInfo);
        }

        /// <summary>
        /// Second debug step. It converts data\debug.txt with DbgPkgThread.ConvertUnixFile and
        /// moves it into the package folder. It then either starts a clone fetch from the device
        /// or, when that is not possible, goes straight to FinishDbgPkg.
        /// </summary>
        private void CreateDbgCloneFile()
        {
            String dataPath = m_directories.GetDir(DirType.DATA);

            string dataFilePath = Path.Combine(dataPath, "debug.txt");
            // A failed conversion ends the package here with Failed; no zip is made.
            if (DbgPkgThread.ConvertUnixFile(dataFilePath) == false)
            {
                MessageBox.Show("Error creating debug file for: " + m_dbgPkgId, TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                SetLabel(TkCtrlId.LBL_GET_DBG_PKG, "Failed");
                SetLabelColor(TkCtrlId.LBL_GET_DBG_PKG, Color.Tomato);
                return;
            }
            if (File.Exists(dataFilePath) == true)
            {
                // The move leaves data\debug.txt absent, ready for the next package.
                string destFilePath = Path.Combine(Path.Combine(dataPath, m_dbgPkgId), "debug.txt");
                File.Move(dataFilePath, destFilePath);
            }

            //Clone file for debug
            UnitInfo unitInfo = (UnitInfo)this.comboBoxDbgPkg.Items[comboBoxDbgPkg.SelectedIndex];
            AdapterInfo adapterInfo = m_lanInfo.FindAdapterInfo(unitInfo);
            // The clone is fetched only when the device has an adapter and passes the source
            // version check, which may show a version message. Otherwise the package is zipped
            // without debug.clo.
            if (adapterInfo != null && unitInfo != null && CheckSendClone(unitInfo, null) == true)
            {
                string sourceFilePath = Path.Combine(dataPath, "custom_reset.clo");
                if (File.Exists(sourceFilePath) == true)
                    File.Delete(sourceFilePath);

                m_tftpMgr.Start(adapterInfo.IpAddress, dataPath);
                m_tftpMgr.WriteTftpMsg("TFTP transfer of newly created clone file for debug from QMOD to PC");
                m_termMgr.Start(TermSequence.CREATE_DBG_CLONE_FILE, adapterInfo.IpAddress, unitInfo);
            }
            else
            {
                // Without a clone, FinishDbgPkg runs now instead of after a terminal sequence.
                FinishDbgPkg();
            }
        }

        /// <summary>
        /// Final debug step. It moves any fetched custom_reset.clo into the package as debug.clo,
        /// then zips whichever of the four package files exist. The label shows Done or Failed.
        /// </summary>
        private void FinishDbgPkg()
        {
            UnitInfo unitInfo = (UnitInfo)this.comboBoxDbgPkg.Items[comboBoxDbgPkg.SelectedIndex];
            String dataPath = m_directories.GetDir(DirType.DATA);
            string packagePath = Path.Combine(dataPath, m_dbgPkgId);

            string sourceFilePath = Path.Combine(dataPath, "custom_reset.clo");
            if (File.Exists(sourceFilePath) == true)
            {
                string destFilePath = Path.Combine(packagePath, "debug.clo");
                File.Move(sourceFilePath, destFilePath);
            }
            try
            {
                // create zip archive
                using (ZipFile zip = new ZipFile())
                {
                    // The second AddFile argument is the directory inside the archive, so each
                    // entry is stored under a folder named m_dbgPkgId. Missing files are just left
                    // out.
                    string filePath = Path.Combine(packagePath, "description.txt");
                    if (File.Exists(filePath) == true)
                        zip.AddFile(filePath, m_dbgPkgId);
                    filePath = Path.Combine(packagePath, "qmodlogfile.txt");
                    if (File.Exists(filePath) == true)
                        zip.AddFile(filePath, m_dbgPkgId);
                    filePath = Path.Combine(packagePath, "debug.txt");
                    if (File.Exists(filePath) == true)
                        zip.AddFile(filePath, m_dbgPkgId);
                    filePath = Path.Combine(packagePath, "debug.clo");
                    if (File.Exists(filePath) == true)
                        zip.AddFile(filePath, m_dbgPkgId);

                    // The zip is saved inside the package folder itself, named m_dbgPkgId followed
                    // by TkMisc.ZIP.
                    filePath = Path.Combine(packagePath, (m_dbgPkgId + TkMisc.ZIP));
                    zip.Save(filePath);

                    SetLabel(TkCtrlId.LBL_GET_DBG_PKG, "Done");
                    SetLabelColor(TkCtrlId.LBL_GET_DBG_PKG, Color.LightGreen);
                }
            }
            catch (Exception)
            {
                // Any zip error is reported with the package name only; the files in the folder
                // stay as they are.
                MessageBox.Show("Error creating .zip file for: " + m_dbgPkgId, TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                SetLabel(TkCtrlId.LBL_GET_DBG_PKG, "Failed");
                SetLabelColor(TkCtrlId.LBL_GET_DBG_PKG, Color.Tomato);
            }
        }

        /// <summary>
        /// Opens the current package's converted debug.txt with its associated program. It warns
        /// when no package has been made yet or the file is missing.
        /// </summary>
        private void buttonViewDbgFile_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_dbgPkgId) == true)
            {
                MessageBox.Show("There is no debug package file.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            String dataPath = m_directories.GetDir(DirType.DATA);
            string packagePath = Path.Combine(dataPath, m_dbgPkgId);
            string dataFilePath = Path.Combine(packagePath, "debug.txt");
            if (File.Exists(dataFilePath) == true)
            {
                System.Diagnostics.Process.Start(dataFilePath);
            }
            else
            {
                MessageBox.Show("There is no debug package file: " + dataFilePath, TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Opens the current package folder in Explorer; failures to start Explorer are ignored
        /// without any message.
        /// </summary>
        private void buttonOpenDbgFolder_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_dbgPkgId) == true)
            {
                MessageBox.Show("There is no debug package folder.", TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            String dataPath = m_directories.GetDir(DirType.DATA);
            string packagePath = Path.Combine(dataPath, m_dbgPkgId);
            try
            {
                System.Diagnostics.Process.Start("explorer.exe", packagePath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the debug tab's controls; the package folder and m_dbgPkgId are not touched.
        /// </summary>
        private void buttonClearDbgPkg_Click(object sender, EventArgs e)
        {
            ClearQmodDebugControls();
        }
    }
}
