using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;

namespace NorteRex
{
    /// <summary>
    /// The async completion handlers (worker threads and SFTP commands), the download labels, and
    /// the handlers of the controls that no other page file serves.
    /// </summary>
    public partial class TkForm : Form
    {
        // Folder each pack is unzipped into, indexed by FwPack.
        private static readonly DirType[] PACK_DIRS = { DirType.TUNER_PACK, DirType.TUNER_PACK, DirType.TUNER_PACK,
            DirType.TUNER_PACK, DirType.QMOD_PACK, DirType.APP_DATA, DirType.DXL_PACK, DirType.QIPD_PACK, DirType.QIPD_PACK,
            DirType.ATSC_4K_PACK, DirType.ATSC_4K_PACK, DirType.ATSC_SDI_4I_PACK, DirType.IP_SDI_4I_PACK,
            DirType.ICC1TC_PACK, DirType.ATSC_MINI_PACK };

        // Decoder pack shown on the update pages of each unit tab, indexed by UnitTab.
        private static readonly FwPack[] TAB_DEC_PACKS = { FwPack.NONE, FwPack.ATSC_4K_DEC, FwPack.ATSC_SDI_4I,
            FwPack.ATSC_MINI, FwPack.NONE, FwPack.NONE, FwPack.QIPD_DEC, FwPack.IP_SDI_4I, FwPack.ICC1TC, FwPack.NONE,
            FwPack.NONE };

        private int m_manualsCount = 0;
        private int m_manualsLeft = 0;
        private string m_manualsError = string.Empty;

        private void SerialThreadFinished(object sender, EventArgs e)
        {
            ThreadResult result = (ThreadResult)sender;
            if (result.SerialSequence == SerialSequence.GET_UNIT_INFO && radioBtnSerial.Checked)
            {
                UnitSearchFinished();
            }
            else if (result.SerialSequence == SerialSequence.SEND_CH_MAP || result.SerialSequence == SerialSequence.CHANGE_CH_MAP)
            {
                ChMapFinished(result.SerialSequence == SerialSequence.SEND_CH_MAP);
            }
        }

        private void TermThreadFinished(object sender, EventArgs e)
        {
            ThreadResult result = (ThreadResult)sender;
            string cloneFile = Path.Combine(GetDir(DirType.DATA), TkDir.CUSTOM_RESET_FILE);
            switch (result.TermSequence)
            {
                case TermSequence.DO_UPDATE:
                    // The next checked unit starts here; the controls come back after the last one.
                    if (DoUpdate())
                    {
                        EnableAfterJob(ActionTab.QMOD_UPDATE);
                    }
                    break;
                case TermSequence.SEND_CH_MAP:
                case TermSequence.CHANGE_CH_MAP:
                    ChMapFinished(result.TermSequence == TermSequence.SEND_CH_MAP);
                    break;
                case TermSequence.GET_DBG_FILE:
                case TermSequence.CREATE_DBG_CLONE_FILE:
                    if (result.TermSequence == TermSequence.CREATE_DBG_CLONE_FILE)
                    {
                        FinishDbgPkg();
                    }
                    else if (!result.ErrFlag)
                    {
                        CreateDbgCloneFile();
                    }
                    else
                    {
                        SetLabel(TkCtrlId.LBL_GET_DBG_PKG, "Failed");
                        SetLabelColor(TkCtrlId.LBL_GET_DBG_PKG, Color.Tomato);
                    }
                    // The label still reads "Working ..." only while the debug clone file is
                    // being made.
                    if (labelGetDbgPkg.Text != "Working ...")
                    {
                        EnableAfterJob(ActionTab.QMOD_DEBUG);
                    }
                    break;
                case TermSequence.CREATE_CLONE_FILE:
                case TermSequence.READ_CLONE_FILE:
                    // The unit's custom_reset.clo is kept under the name chosen at the start.
                    if (!result.ErrFlag && File.Exists(cloneFile))
                    {
                        File.Move(cloneFile, m_sendCloneFilename);
                        labelExistingData.Text = m_sendCloneFilename;
                        labelExistingData.BackColor = Color.LightBlue;
                    }
                    CloneFinished(TkCtrlId.LBL_CREATE_CLONE, File.Exists(m_sendCloneFilename));
                    break;
                case TermSequence.SEND_CLONE_FILE:
                    // The served copy goes once the unit has taken it.
                    File.Delete(cloneFile);
                    CloneFinished(TkCtrlId.LBL_SEND_CLONE, !result.ErrFlag);
                    break;
                case TermSequence.SEND_CMD:
                    break;
                default:
                    if (radioBtnInternet.Checked)
                    {
                        UnitSearchFinished();
                    }
                    break;
            }
        }

        private void UdpThreadFinished(object sender, EventArgs e)
        {
            if (radioBtnInternet.Checked)
            {
                UnitSearchFinished();
            }
        }

        /// <summary>
        /// Runs on the SFTP worker thread and is passed on to the UI thread. A list is parsed into
        /// the server versions; a downloaded file is put where its pack, manual or installer
        /// belongs.
        /// </summary>
        private void SftpCmdFinished(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(SftpCmdFinished), new object[] { sender, e });
                return;
            }
            SftpCmdInfo cmdInfo = (SftpCmdInfo)sender;
            if (cmdInfo.Cmd == SftpCmd.DOWNLOAD_FILES_LIST)
            {
                if (cmdInfo.FilesType == DlFilesType.MANUALS)
                {
                    m_manualsInfo.Read(cmdInfo.LocalPath);
                    FillListViewManuals();
                    SetLabelWarnings(LOOKING_UP_VERSIONS, "");
                }
                else
                {
                    m_verInfo.Read(cmdInfo.FilesType, cmdInfo.LocalPath);
                }
                // The manuals list is the last of the three that RefreshVersions asks for.
                SetDownloads(cmdInfo.FilesType == DlFilesType.MANUALS);
            }
            else if (cmdInfo.Cmd == SftpCmd.DOWNLOAD_FILE && cmdInfo.FilePath.StartsWith(TkDir.MANUALS_DIR))
            {
                if (cmdInfo.ErrorMsg == string.Empty)
                {
                    File.Copy(cmdInfo.LocalPath, Path.Combine(GetDir(DirType.MANUALS), cmdInfo.FileName), true);
                    File.Delete(cmdInfo.LocalPath);
                }
                else
                {
                    m_manualsError = cmdInfo.ErrorMsg;
                }
                m_manualsLeft--;
                SetProgressBar(TkCtrlId.PB_MANUALS, (m_manualsCount - m_manualsLeft) * 100 / m_manualsCount);
                if (m_manualsLeft == 0)
                {
                    // A file that failed fails the job, with its error as the other downloads
                    // show theirs.
                    bool ok = m_manualsError == string.Empty;
                    SetLabel(TkCtrlId.LBL_MANUALS, ok ? "Done" : "Failed");
                    SetLabelColor(TkCtrlId.LBL_MANUALS, ok ? Color.LightGreen : Color.Tomato);
                    EnableAfterJob(ActionTab.MANUALS);
                    if (!ok)
                    {
                        MessageBox.Show(m_manualsError, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            else if (cmdInfo.Cmd == SftpCmd.DOWNLOAD_FILE)
            {
                DownloadFinished(cmdInfo);
            }
        }

        /// <summary>
        /// A pack is unzipped into its folder, the local versions are read again, and the version
        /// lists refilled so the new version is offered; a full decoder image only goes into its
        /// folder, and its dialog shows the end. The toolbox itself is installed by running the
        /// downloaded installer, which replaces this program.
        /// </summary>
        private void DownloadFinished(SftpCmdInfo cmdInfo)
        {
            FwPack packType = cmdInfo.PackType;
            bool fullPack = (packType == FwPack.QIPD_DEC_FULL || packType == FwPack.ATSC_4K_DEC_FULL);
            if (packType == FwPack.TOOLBOX)
            {
                CloseWaitDialog();
            }
            if (cmdInfo.ErrorMsg != string.Empty)
            {
                MessageBox.Show(cmdInfo.ErrorMsg, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                SetDownloads(false);
            }
            else if (packType == FwPack.TOOLBOX)
            {
                try
                {
                    Process.Start(cmdInfo.LocalPath);
                    Close();
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                DirType dirType = PACK_DIRS[(int)packType];
                using (ZipFile zip = ZipFile.Read(cmdInfo.LocalPath))
                {
                    zip.ExtractAll(GetDir(dirType), ExtractExistingFileAction.OverwriteSilently);
                }
                m_verInfo.SetLocalVersions();
                if (packType == FwPack.QMOD_QIP)
                {
                    CreateQmodConfigFile(true);
                    ReadQmodConfigFile();
                    FillComboBoxVersion();
                    SelectComboBoxVersion();
                }
                else if (dirType != DirType.TUNER_PACK && !fullPack)
                {
                    if (packType != FwPack.DXL)
                    {
                        CreateTbDecConfigFile(packType, true);
                        ReadTbDecConfigFile(packType);
                        FillComboBoxQipdPack(packType);
                        SelectComboBoxQipdPack(packType);
                    }
                    CreateVersionsFile(dirType, true);
                    FillVerComboBoxes(dirType);
                    SelectComboBoxVer(dirType);
                }
                SetDownloads(false);
            }
            if (fullPack)
            {
                // ShowDecoderFullDlg gives the controls back when its dialog closes.
                SetProgressBarStyle(TkCtrlId.PB_QIPD_DEC_FULL, ProgressBarStyle.Blocks);
                SetProgressBar(TkCtrlId.PB_QIPD_DEC_FULL, cmdInfo.ErrorMsg == string.Empty ? 100 : 0);
                SetLabel(TkCtrlId.LBL_QIPD_DEC_FULL_DOWNLOAD, cmdInfo.ErrorMsg == string.Empty ? "Done" : "Failed");
                return;
            }
            // The action page cannot change while a download runs, so the current page is the one
            // its start disabled.
            EnableControl(m_enableUnits, true);
            EnableAllConnectControls(true);
            EnableMenuItems(true);
            EnableCurrentActionTab(true);
        }

        /// <summary>
        /// Shows the server version beside each local one. With enable set, the download controls
        /// that RefreshVersions turned off come back.
        /// </summary>
        private void SetDownloads(bool enable)
        {
            SetQmodDownload();
            SetAppBlDownloads(FwPack.DXL);
            FwPack tabPack = TAB_DEC_PACKS[tabControlUnits.SelectedIndex];
            if (tabPack != FwPack.NONE)
            {
                SetTbDecDownload(tabPack);
            }
            SetDownloadLabel(TkCtrlId.LBL_TUNER_DOWNLOAD, TunerPack(), true);
            // The update menu turns red when the server holds a newer toolbox.
            TriPartVersion toolbox = new TriPartVersion(m_verInfo.GetDownloadInfo(FwPack.TOOLBOX).LocalVersion.One);
            updateToolStripMenuItem.ForeColor = new TriPartVersion(CurrentServerVersion(FwPack.TOOLBOX).One).GreaterThan(toolbox)
                ? Color.Red : SystemColors.ControlText;
            if (enable)
            {
                EnableAllDownloadControls(true);
            }
        }

        private void SetQmodDownload()
        {
            SetDownloadLabel(TkCtrlId.LBL_QMOD_DOWNLOAD, FwPack.QMOD_QIP, false);
        }

        private void SetTbDecDownload(FwPack packType)
        {
            SetDownloadLabel(packType == FwPack.ICC1TC ? TkCtrlId.LBL_TC_DOWNLOAD : TkCtrlId.LBL_QIPD_DOWNLOAD, packType, false);
        }

        private void SetAppBlDownloads(FwPack packType)
        {
            SetDownloadLabel(packType == FwPack.DXL ? TkCtrlId.LBL_DXL_DOWNLOAD :
                packType == FwPack.ICC1TC ? TkCtrlId.LBL_TC_DOWNLOAD : TkCtrlId.LBL_QIPD_DOWNLOAD, packType, true);
        }

        /// <summary>
        /// Yellow when the server has a newer version (of either part, for two-part packs), green
        /// when the local one is current, and blank while the server version is unknown.
        /// </summary>
        private void SetDownloadLabel(TkCtrlId labelId, FwPack packType, bool twoParts)
        {
            MultiVersion server = CurrentServerVersion(packType);
            MultiVersion local = m_verInfo.GetDownloadInfo(packType).LocalVersion;
            string txt = string.Empty;
            Color color = Color.Transparent;
            if (!string.IsNullOrEmpty(server.One))
            {
                bool newer = new TriPartVersion(server.One).GreaterThan(new TriPartVersion(local.One)) ||
                    (twoParts && new TriPartVersion(server.Two).GreaterThan(new TriPartVersion(local.Two)));
                txt = string.Format("Server version {0}, local version {1}", (server.One + " " + server.Two).Trim(),
                    (local.One + " " + local.Two).Trim());
                color = newer ? Color.Yellow : Color.LightGreen;
            }
            SetLabel(labelId, txt);
            SetLabelColor(labelId, color);
        }

        private void FillListViewManuals()
        {
            listViewManuals.Items.Clear();
            foreach (DownloadInfo dlInfo in m_manualsInfo.ManualsList)
            {
                ListViewItem item = new ListViewItem(dlInfo.FileName);
                item.SubItems.Add(dlInfo.SubDir.TrimStart('/'));
                item.Tag = dlInfo;
                listViewManuals.Items.Add(item);
            }
        }

        private void buttonManualsDownload_Click(object sender, EventArgs e)
        {
            if (listViewManuals.CheckedItems.Count == 0)
            {
                MessageBox.Show("Please select one or more manuals to download", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ClearManualsControls();
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.MANUALS, false);
            SetLabel(TkCtrlId.LBL_MANUALS, "Downloading ...");
            SetLabelColor(TkCtrlId.LBL_MANUALS, Color.Yellow);
            m_manualsCount = m_manualsLeft = listViewManuals.CheckedItems.Count;
            m_manualsError = string.Empty;
            foreach (ListViewItem item in listViewManuals.CheckedItems)
            {
                DownloadInfo dlInfo = (DownloadInfo)item.Tag;
                m_sftpMgr.ExecuteDownloadFile(FwPack.NONE, dlInfo.FileName, dlInfo.Path(false));
            }
        }

        private void buttonManualsOpenFolder_Click(object sender, EventArgs e)
        {
            OpenFolder(GetDir(DirType.MANUALS));
        }

        /// <summary>
        /// The tuner pack named by the radio buttons of the tuner pack page.
        /// </summary>
        private FwPack TunerPack()
        {
            return radioBtnAtsc4.Checked ? FwPack.ATSC_4 : radioBtnAtscPSdi.Checked ? FwPack.ATSCPLUSSDI :
                radioBtnAtscSdi4.Checked ? FwPack.ATSC_SDI_4 : FwPack.ATSCPLUS1;
        }

        private void buttonDownload_Click(object sender, EventArgs e)
        {
            ClearTunerFwPackControls();
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.TUNER_FW_PACK, false);
            DeleteTempZipFiles();
            SetLabel(TkCtrlId.LBL_TUNER_DOWNLOAD, "Downloading ...");
            FwPack packType = TunerPack();
            DownloadInfo dlInfo = m_verInfo.GetDownloadInfo(packType);
            if (UseInternalServerVersion(packType))
            {
                m_sftpMgr.ExecuteDownloadFile(packType, dlInfo.IntlFileName, dlInfo.Path(true));
            }
            else
            {
                m_sftpMgr.ExecuteDownloadFile(packType, dlInfo.FileName, dlInfo.Path(false));
            }
        }

        private void buttonDownloadBrowse_Click(object sender, EventArgs e)
        {
            if (BrowseFolder(DirType.TUNER_PACK, labelFpDirectory))
            {
                m_verInfo.SetLocalTnrVersions();
                SetDownloads(false);
            }
        }

        private void buttonOpenFolder_Click(object sender, EventArgs e)
        {
            OpenFolder(GetDir(DirType.TUNER_PACK));
        }

        /// <summary>
        /// The folder that files from the units go to, which the TFTP server then serves.
        /// </summary>
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (BrowseFolder(DirType.DATA, labelTftpDir) && m_currentAdapter != null)
            {
                m_tftpMgr.Start(m_currentAdapter.IpAddress, GetDir(DirType.DATA));
            }
        }

        /// <summary>
        /// Picks, refuses and saves a folder as buttonUpdateBrowse_Click does for the QMOD folder.
        /// Returns false when nothing was changed.
        /// </summary>
        private bool BrowseFolder(DirType dirType, Label dirLabel)
        {
            folderBrowserDialog1.SelectedPath = m_directories.GetDir(dirType);
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            string path = folderBrowserDialog1.SelectedPath;
            if ((path.Contains("ProgramData") && !path.Contains(@"ProgramData\" + TkMisc.MAIN_FOLDER)) ||
                path.Contains("Program Files") || path.Contains("Windows"))
            {
                MessageBox.Show(string.Format("Please pick a directory other than {0}.", path), "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            dirLabel.Text = path;
            m_directories.SetDir(dirType, path);
            m_directories.Write();
            return true;
        }

        private void OpenFolder(string path)
        {
            try
            {
                Process.Start("explorer.exe", path);
            }
            catch (Exception)
            {
            }
        }

        private void buttonTCCancel_Click(object sender, EventArgs e)
        {
            buttonQipdCancel_Click(sender, e);
        }

        private void buttonTCUpdateFolder_Click(object sender, EventArgs e)
        {
            buttonQipdUpdateFolder_Click(sender, e);
        }

        /// <summary>
        /// Updates the checked decoders with the pack chosen in comboBoxQipdPack, one segment after
        /// another: the unit is told over Telnet to fetch each file from this PC's TFTP server,
        /// which serves the pack folder. Cancel is read between segments.
        /// </summary>
        private void buttonQipdPackStart_Click(object sender, EventArgs e)
        {
            ListView.CheckedListViewItemCollection units = CheckedUnits();
            if (units == null)
            {
                return;
            }
            if (!radioBtnInternet.Checked || m_currentAdapter == null)
            {
                MessageBox.Show("No Internet access available.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (comboBoxQipdPack.SelectedItem == null)
            {
                MessageBox.Show("Please download firmware.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ClearTbDecUpdateControls();
            m_updateCancel = false;
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.TB_DEC_UPDATE, false);
            buttonQipdPackCancel.Enabled = true;

            labelTftpDir.Text = labelQipdUpdateDir.Text;
            m_tftpMgr.Start(m_currentAdapter.IpAddress, labelQipdUpdateDir.Text);
            m_tftpMgr.WriteTftpMsg("TFTP transfer of decoder updates from PC to decoder");
            // QIP-D and ATSC 4K have a full decoder image, which a decoder below its base needs
            // first (ShowDecoderFullDlg picks the pack by tab the same way).
            string fullBase = tabControlUnits.SelectedIndex == (int)UnitTab.QIPD ? VersionInfo.QIPD_DEC_FULL_BASE :
                tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K ? VersionInfo.ATSC_4K_DEC_FULL_BASE : null;
            foreach (ListViewItem lvi in units)
            {
                UnitInfo unit = (UnitInfo)lvi.Tag;
                // Cancel in the full image dialog skips the unit.
                if (fullBase != null && new TriPartVersion(fullBase).GreaterThan(new TriPartVersion(unit.GetVersion(5))) &&
                    !ShowDecoderFullDlg(unit))
                {
                    continue;
                }
                TbBbUpdateLog = new GeneralLog("updatelog-" + unit.ModelName + "-" + unit.IpAddress.ToString() + ".txt");
                TbBbUpdateLog.Initialize();
                for (TbDecSegments seg = TbDecSegments.DEC_BL; seg <= TbDecSegments.DEC_APP && !m_updateCancel; seg++)
                {
                    TbDecUpdate update = new TbDecUpdate(m_currentAdapter.IpAddress, unit, seg);
                    m_tcpUpdate = update;
                    update.Start();
                    m_tcpUpdate = null;
                    if (update.ErrFlag)
                    {
                        break;
                    }
                }
            }
            EnableAfterJob(ActionTab.TB_DEC_UPDATE);
        }

        private void buttonClearCmd_Click(object sender, EventArgs e)
        {
            textBoxTx.Clear();
            textBoxRx.Clear();
            SetTextBox(TkCtrlId.TB_CMD, ">");
        }

        /// <summary>
        /// Enter sends the command to each checked unit; the send threads show it in TX and the
        /// replies in RX.
        /// </summary>
        private void textBoxCmd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
            {
                return;
            }
            e.SuppressKeyPress = true;
            ListView.CheckedListViewItemCollection units = CheckedUnits();
            if (units == null)
            {
                return;
            }
            string[] args = new string[] { textBoxCmd.Text };
            foreach (ListViewItem lvi in units)
            {
                UnitInfo unit = (UnitInfo)lvi.Tag;
                if (radioBtnSerial.Checked)
                {
                    m_serialMgr.Start(SerialSequence.SEND_CMD, unit, args);
                }
                else if (m_currentAdapter != null)
                {
                    m_termMgr.Start(TermSequence.SEND_CMD, m_currentAdapter.IpAddress, unit, args);
                }
            }
        }

        /// <summary>
        /// Checked rows of the current unit tab. A list holding one unit has it checked for the
        /// user, as the start buttons do; with none checked the user is told and null returned.
        /// </summary>
        private ListView.CheckedListViewItemCollection CheckedUnits()
        {
            ListView listView = tabControlUnits.SelectedTab.Controls.OfType<ListView>().First();
            if (listView.CheckedItems.Count == 0 && listView.Items.Count == 1)
            {
                listView.Items[0].Checked = true;
            }
            if (listView.CheckedItems.Count == 0)
            {
                MessageBox.Show("Please select a device", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            return listView.CheckedItems;
        }

        /// <summary>
        /// A search, lookup or UDP discovery has ended: the search text goes once neither the LAN
        /// sweep nor a serial scan still runs, and the unit lists are refilled unless a job holds
        /// the units (a refill resets the unit boxes of the QMOD pages).
        /// </summary>
        private void UnitSearchFinished()
        {
            if (!timerForm.Enabled && m_serialMgr.ThreadSequenceCt(SerialSequence.GET_UNIT_INFO) == 0)
            {
                SetLabelWarnings(SEARCH_IN_PROGRESS, "");
            }
            if (m_enableUnits.Enabled)
            {
                FillListView();
            }
        }

        /// <summary>
        /// A channel map send goes on with the next checked unit; once it, or a single channel
        /// change, is done, the controls come back and the map is shown again.
        /// </summary>
        private void ChMapFinished(bool isSend)
        {
            if (isSend && !DoQipdSend())
            {
                return;
            }
            EnableAfterJob(ActionTab.QIPD_CH_MAP);
            FillQipdChMap();
        }

        private void CloneFinished(TkCtrlId labelId, bool ok)
        {
            SetLabel(labelId, ok ? "Done" : "Failed");
            SetLabelColor(labelId, ok ? Color.LightGreen : Color.Tomato);
            EnableAfterJob(ActionTab.QMOD_ADVANCED);
        }

        private void EnableAfterJob(ActionTab tabId)
        {
            EnableControl(m_enableUnits, true);
            EnableAllConnectControls(true);
            EnableMenuItems(true);
            EnableActionTab(tabId, true);
        }
    }
}
