/*
 * Helper methods for the main form keep its controls in step with the selected device tab and
 * connection mode. They refresh directory labels and list-view column headers, fill the unit combo
 * boxes, clear temporary zip files, choose between the regular and internal server versions, set
 * up baud-rate check boxes and tooltips, and send commands to units. Several methods compare
 * tabControlUnits.SelectedIndex with UnitTab values, so the tab order and that enum must stay
 * aligned. Commands travel over the network through TermSendCmdThread or over serial through
 * SerialSendCmdThread, chosen by an isIp flag. Shared state used across calls includes
 * m_directories, m_verInfo, m_baudRateCheckBoxes and m_baudRates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;


namespace NorteRex
{
    public partial class TkForm : Form
    {
        /// <summary>
        /// Copies the configured directory for each pack type from m_directories into its label.
        /// The five labels above the tab test are set on every call. The two QIP-D update labels
        /// take the pack directory of whichever device tab is selected, so their text is only
        /// current for the tab that was selected when this ran.
        /// </summary>
        public void SetDirectoryLabels()
        {
            this.labelUpdateDir.Text = m_directories.GetDir(DirType.QMOD_PACK);
            this.labelTftpDir.Text = m_directories.GetDir(DirType.DATA);
            this.labelFpDirectory.Text = m_directories.GetDir(DirType.TUNER_PACK);
            this.labelDxlUpdateDir.Text = m_directories.GetDir(DirType.DXL_PACK);
            this.labelManualsFolder.Text = m_directories.GetDir(DirType.MANUALS);
            // Both labels always receive the same directory. If the selected tab matches none of
            // these branches (for example QMOD, TUNER or DXL), the two labels keep whatever text
            // they had before.
            if (tabControlUnits.SelectedIndex == (int)UnitTab.QIPD)
            {
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.QIPD_PACK);
                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.QIPD_PACK);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.ATSC_4K_PACK);
                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.ATSC_4K_PACK);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.ATSC_SDI_4I_PACK);
                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.ATSC_SDI_4I_PACK);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.IP_SDI_4I_PACK);
                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.IP_SDI_4I_PACK);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.ICC1TC_PACK);
                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.ICC1TC_PACK);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.ATSC_MINI_PACK);
                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.ATSC_MINI_PACK);
            }
        }       
       
        /// <summary>
        /// Retitles the address column of the selected tab's list view: IP_ADDR_HEADER when
        /// radioBtnInternet is checked, COM_PORT_HEADER otherwise. The column index depends on the
        /// device type: 3 for the QMOD, tuner and DXL lists; 4 for ATSC 4K, ATSC SDI 4I and ATSC
        /// mini; 5 for QIP-D, IP SDI 4I and ICC1TC.
        /// </summary>
        private void AdjustColumnHeaders()
        {
            // The index is read once, so the list-view choice and the header choice below both
            // test the same value.
            int index = tabControlUnits.SelectedIndex;

            // listViewQmods is the default, so the QMOD tab and any index not matched below use
            // the QMOD list.
            System.Windows.Forms.ListView listView = this.listViewQmods;
            if (index == (int)UnitTab.TUNER)
            {
                listView = this.listViewTuners;
            }
            else if (index == (int)UnitTab.DXL)
            {
                listView = this.listViewDxl;
            }
            else if (index == (int)UnitTab.QIPD)
            {
                listView = this.listViewQipd;
            }
            else if (index == (int)UnitTab.ATSC_4K)
            {
                listView = this.listViewAtsc4K;
            }
            else if (index == (int)UnitTab.ATSC_SDI_4I)
            {
                listView = this.listViewATSCSDI4I;
            }
            else if (index == (int)UnitTab.IP_SDI_4I)
            {
                listView = this.listViewIPSDI4i;
            }
            else if (index == (int)UnitTab.ICC1TC)
            {
                listView = this.listViewICC1TC;
            }
            else if (index == (int)UnitTab.ATSC_MINI)
            {
                listView = this.listViewATSCmini;
            }

            // Example: with the QIPD tab selected and Internet checked, listView is listViewQipd
            // and column 5 is renamed to IP_ADDR_HEADER.
            if (this.radioBtnInternet.Checked)
            {
                if (index == (int)UnitTab.QMOD)
                {
                    this.ChangeColumnHeader(listView, 3, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.TUNER)
                {
                    this.ChangeColumnHeader(listView, 3, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.DXL)
                {
                    this.ChangeColumnHeader(listView, 3, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.QIPD)
                {
                    this.ChangeColumnHeader(listView, 5, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.ATSC_4K)
                {
                    this.ChangeColumnHeader(listView, 4, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.ATSC_SDI_4I)
                {
                    this.ChangeColumnHeader(listView, 4, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.QMOD)
                {
                    this.ChangeColumnHeader(listView, 3, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.IP_SDI_4I)
                {
                    this.ChangeColumnHeader(listView, 5, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.ICC1TC)
                {
                    this.ChangeColumnHeader(listView, 5, IP_ADDR_HEADER);
                }
                else if (index == (int)UnitTab.ATSC_MINI)
                {
                    this.ChangeColumnHeader(listView, 4, IP_ADDR_HEADER);
                }
            }
            else
            {
                // This branch has no QMOD case, so on the QMOD tab the header is left unchanged
                // when Internet is not selected.
                if (index == (int)UnitTab.TUNER)
                {
                    this.ChangeColumnHeader(listView, 3, COM_PORT_HEADER);
                }
                else if (index == (int)UnitTab.DXL)
                {
                    this.ChangeColumnHeader(listView, 3, COM_PORT_HEADER);
                }
                else if (index == (int)UnitTab.QIPD)
                {
                    this.ChangeColumnHeader(listView, 5, COM_PORT_HEADER);
                }
                else if (index == (int)UnitTab.ATSC_4K)
                {
                    this.ChangeColumnHeader(listView, 4, COM_PORT_HEADER);
                }
                else if (index == (int)UnitTab.ATSC_SDI_4I)
                {
                    this.ChangeColumnHeader(listView, 4, COM_PORT_HEADER);
                }
                else if (index == (int)UnitTab.IP_SDI_4I)
                {
                    this.ChangeColumnHeader(listView, 5, COM_PORT_HEADER);
                }
                else if (index == (int)UnitTab.ICC1TC)
                {
                    this.ChangeColumnHeader(listView, 5, COM_PORT_HEADER);
                }
                else if (index == (int)UnitTab.ATSC_MINI)
                {
                    this.ChangeColumnHeader(listView, 4, COM_PORT_HEADER);
                }
            }
        }

        /// <summary>
        /// Sets the header text of the given zero-based column. An index at or beyond the column
        /// count is ignored rather than raising an error, so a list view with fewer columns than
        /// expected is left untouched.
        /// </summary>
        private void ChangeColumnHeader(System.Windows.Forms.ListView listView, int column, string title)
        {
            System.Windows.Forms.ListView.ColumnHeaderCollection headers = listView.Columns;
            if (column < headers.Count)
            {
                headers[column].Text = title;
            }
        }

        /// <summary>
        /// Resets the debug-package, get-clone and send-clone combo boxes and loads the same
        /// UnitInfo objects into each, in list order, showing each item's Name property. When the
        /// list is non-empty, all three boxes select the first unit. With an empty list, they stay
        /// cleared with no selection.
        /// </summary>
        private void FillGetFromComboBoxes(List<UnitInfo> unitList)
        {
            this.comboBoxDbgPkg.DisplayMember = "Name";
            this.comboBoxDbgPkg.Items.Clear();
            // Clearing Text as well as Items removes any typed or previously shown value, which
            // clearing Items alone would leave behind.
            this.comboBoxDbgPkg.Text = string.Empty;

            this.comboBoxGetClone.DisplayMember = "Name";
            this.comboBoxGetClone.Items.Clear();
            this.comboBoxGetClone.Text = string.Empty;

            this.comboBoxSendClone.DisplayMember = "Name";
            this.comboBoxSendClone.Items.Clear();
            this.comboBoxSendClone.Text = string.Empty;

            foreach (UnitInfo uInfo in unitList)
            {
                this.comboBoxDbgPkg.Items.Add(uInfo);
                this.comboBoxGetClone.Items.Add(uInfo);
                this.comboBoxSendClone.Items.Add(uInfo);
            }
            // Only comboBoxDbgPkg's count is checked. All three boxes were filled from the same
            // list in the same loop, so their counts match and index 0 is valid for each.
            if (this.comboBoxDbgPkg.Items.Count > 0)
            {
                this.comboBoxDbgPkg.SelectedIndex = 0;
                this.comboBoxGetClone.SelectedIndex = 0;
                this.comboBoxSendClone.SelectedIndex = 0;
            }
        }
      
        /// <summary>
        /// Deletes every .zip file directly inside the "temp" folder under the APP_DATA directory.
        /// GetFiles with this pattern does not search subfolders, and files with other extensions
        /// are kept.
        /// </summary>
        private void DeleteTempZipFiles()
        {
            string tempDir = Path.Combine(m_directories.GetDir(DirType.APP_DATA), "temp");
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(tempDir);
            foreach (System.IO.FileInfo fInfo in dirInfo.GetFiles("*.zip"))
            {
                // A file that cannot be deleted, for example because it is locked or read-only, is
                // skipped, so the remaining files are still tried.
                try
                {
                    System.IO.File.Delete(fInfo.FullName);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns IntlSrvVersion only when the Internal menu item is checked and that version's
        /// first part (One) is neither null nor empty; otherwise it returns ServerVersion. Example:
        /// Internal is checked but IntlSrvVersion.One is empty, so the result is ServerVersion.
        /// </summary>
        private MultiVersion CurrentServerVersion(FwPack packType)
        {
            bool isInternal = (this.internalToolStripMenuItem.CheckState == CheckState.Checked);
            DownloadInfo dInfo = m_verInfo.GetDownloadInfo(packType);
            bool hasIntlServer = !String.IsNullOrEmpty(dInfo.IntlSrvVersion.One);
            if (isInternal && hasIntlServer)
            {
                return dInfo.IntlSrvVersion;
            }
            return dInfo.ServerVersion;
        }

        /// <summary>
        /// Applies the same two tests as CurrentServerVersion. It returns true exactly when that
        /// method would return IntlSrvVersion for the same pack type and menu state.
        /// </summary>
        private bool UseInternalServerVersion(FwPack packType)
        {
            bool isInternal = (this.internalToolStripMenuItem.CheckState == CheckState.Checked);
            // When the menu item is unchecked, this returns before m_verInfo is queried at all.
            if (!isInternal)
            {
                return false;
            }
            DownloadInfo dInfo = m_verInfo.GetDownloadInfo(packType);
            bool hasIntlServer = !String.IsNullOrEmpty(dInfo.IntlSrvVersion.One);
            return (isInternal && hasIntlServer);
        }

        /// <summary>
        /// Builds m_baudRateCheckBoxes in ascending rate order, unchecks them all, then checks the
        /// box for each rate returned by m_baudRates.CurrentArray(). A rate with no matching box
        /// (for example 57600) falls through the switch unchanged. A repeated rate simply checks
        /// the same box again. BaudRateCheckedCt iterates the list built here, so this must run
        /// first.
        /// </summary>
        private void InitBaudRates()
        {
            m_baudRateCheckBoxes = new List<CheckBox>();
            m_baudRateCheckBoxes.Add(this.checkBox300);
            m_baudRateCheckBoxes.Add(this.checkBox600);
            m_baudRateCheckBoxes.Add(this.checkBox1200);
            m_baudRateCheckBoxes.Add(this.checkBox2400);
            m_baudRateCheckBoxes.Add(this.checkBox4800);
            m_baudRateCheckBoxes.Add(this.checkBox9600);
            m_baudRateCheckBoxes.Add(this.checkBox19200);
            m_baudRateCheckBoxes.Add(this.checkBox38400);
            m_baudRateCheckBoxes.Add(this.checkBox115200);
            m_baudRateCheckBoxes.Add(this.checkBox230400);
            m_baudRateCheckBoxes.Add(this.checkBox256000);
            m_baudRateCheckBoxes.Add(this.checkBox460800);
            // Unchecking everything first means a box that was checked earlier but is absent from
            // the current array ends up unchecked.
            foreach (CheckBox chk in m_baudRateCheckBoxes)
            {
                chk.Checked = false;
            }
            foreach (int rate in m_baudRates.CurrentArray())
            {
                switch (rate)
                {
                    case 300: this.checkBox300.Checked = true; break;
                    case 600: this.checkBox600.Checked = true; break;
                    case 1200: this.checkBox1200.Checked = true; break;
                    case 2400: this.checkBox2400.Checked = true; break;
                    case 4800: this.checkBox4800.Checked = true; break;
                    case 9600: this.checkBox9600.Checked = true; break;
                    case 19200: this.checkBox19200.Checked = true; break;
                    case 38400: this.checkBox38400.Checked = true; break;
                    case 115200: this.checkBox115200.Checked = true; break;
                    case 230400: this.checkBox230400.Checked = true; break;
                    case 256000: this.checkBox256000.Checked = true; break;
                    case 460800: this.checkBox460800.Checked = true; break;
                }
            }
        }

        /// <summary>
        /// Counts the checked boxes in m_baudRateCheckBoxes, giving 0 when none are checked. The
        /// list exists only after InitBaudRates has run.
        /// </summary>
        private int BaudRateCheckedCt()
        {
            int checkedCt = 0;
            foreach (CheckBox chk in m_baudRateCheckBoxes)
            {
                if (chk.Checked)
                {
                    checkedCt++;
                }
            }
            return checkedCt;
        }

        /// <summary>
        /// Over the network, m_lanInfo may return several units sharing the MAC address. Over
        /// serial, m_serialMgr supplies at most one unit, and a null result leaves the list empty.
        /// </summary>
        private List<UnitInfo> FindUnitInfo(string macAddr, bool findIpUnits)
        {
            // In the IP branch, this new list is replaced by whatever FindUnitsWithMacAddress
            // returns.
            List<UnitInfo> unitInfoList = new List<UnitInfo>();
            if (findIpUnits)
            {
                unitInfoList = m_lanInfo.FindUnitsWithMacAddress(macAddr);
            }
            else
            {
                UnitInfo uInfo = m_serialMgr.FindUnitWithMacAddress(macAddr);
                if (uInfo != null)
                {
                    unitInfoList.Add(uInfo);
                }
            }
            return unitInfoList;
        }
        // returns:
        //      string.Empty if send command times out
        public static string SendCmd(UnitInfo uInfo, string cmd, bool isIp, int waitSecs)
        {
            // A null unit returns string.Empty, the same value as a timeout, so callers cannot
            // tell the two cases apart from the result.
            if (uInfo == null)
            {
                return string.Empty;
            }
            // Exactly one of these two workers is created, depending on isIp; the other stays
            // null. Every later access picks the matching worker with the same isIp test.
            TermSendCmdThread cmdThreadInfo = null;
            SerialSendCmdThread serSendCmdThread = null;
            if (isIp)
            {
                cmdThreadInfo = new TermSendCmdThread(uInfo, cmd, false);
                // Start runs on a thread-pool thread. This method only polls Finished and reads
                // Response afterwards.
                ThreadPool.QueueUserWorkItem(new WaitCallback(cmdThreadInfo.Start));
            }
            else
            {
                serSendCmdThread = new SerialSendCmdThread(uInfo, cmd, false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(serSendCmdThread.Start));
            }
            // The wait is split into 20 ms steps. For example, waitSecs of 5 gives 5*1000/20 = 250
            // iterations, about 5 seconds plus the time DoEvents takes. A waitSecs of zero or less
            // gives no iterations, so only the check after the loop decides the result.
            int numLoops = waitSecs * 1000 / 20;
            for (int i = 0; i < numLoops; i++)
            {
                if (isIp ? cmdThreadInfo.Finished : serSendCmdThread.Finished)
                {
                    break;
                }
                Thread.Sleep(20);
                // DoEvents pumps the message queue so the form keeps repainting and responding
                // while this waits. It also lets other event handlers run during the wait.
                Application.DoEvents();
            }
            // Finished is tested once more after the loop, so a worker that completed during the
            // last sleep still has its response returned instead of string.Empty.
            if (isIp ? cmdThreadInfo.Finished : serSendCmdThread.Finished)
            {
                return isIp ? cmdThreadInfo.Response : serSendCmdThread.Response;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Calls the worker's Start on the calling thread and returns only after Start does, with
        /// no timeout. The Response is returned as the worker left it. Called from the UI thread,
        /// this holds the form for the whole exchange.
        /// </summary>
        public static string SendCmd(UnitInfo uInfo, string cmd, bool isIp)
        {
            if (uInfo == null)
            {
                return string.Empty;
            }
            TermSendCmdThread cmdThreadInfo = null;
            SerialSendCmdThread serSendCmdThread = null;
            if (isIp)
            {
                cmdThreadInfo = new TermSendCmdThread(uInfo, cmd, false);
                cmdThreadInfo.Start();
            }
            else
            {
                serSendCmdThread = new SerialSendCmdThread(uInfo, cmd, false);
                serSendCmdThread.Start();
            }
            return isIp ? cmdThreadInfo.Response : serSendCmdThread.Response;
        }

        /// <summary>
        /// Attaches hover help text to each control through toolTip1. SetToolTip replaces any
        /// earlier text for a control, so calling this again leaves the same strings in place.
        /// </summary>
        private void SetToolTips()
        {
            this.toolTip1.SetToolTip(this.buttonStartUpdate, "Start updates for all checked devices.");
            this.toolTip1.SetToolTip(this.buttonSkipUpdate, "Stop downloading, or stop update currently in progress (within 5 seconds of starting).");
            this.toolTip1.SetToolTip(this.buttonRefresh, "Search LAN for QMODs, QIPs, Tuners, DXLs and QIP-Ds; check serial COM ports for Tuners, DXLs and QIP-Ds.");
            this.toolTip1.SetToolTip(this.comboBoxQmodVer, "Select the QMOD version to update to.");
            this.toolTip1.SetToolTip(this.buttonUpdateBrowse, "Select the folder for QMOD firmware.");
            this.toolTip1.SetToolTip(this.buttonUpdateDownload, "Download latest QMOD firmware.");
            this.toolTip1.SetToolTip(this.buttonViewLogFile, "View log file of most recently updated device, or device that is being updated.");
            this.toolTip1.SetToolTip(this.buttonSaveLogFile, "Specify folder and filename for log of most recently updated device.");
            this.toolTip1.SetToolTip(this.buttonBrowse, "Set directory to which files from devices will be transfered.");
            this.toolTip1.SetToolTip(this.buttonGetDbgPkg, "Create debug package and transfer it from selected device to Local Directory.");
            this.toolTip1.SetToolTip(this.buttonViewDbgFile, "View debug file of debug package which was just created.");
            this.toolTip1.SetToolTip(this.buttonOpenDbgFolder, "Open Debug Package folder in Windows Explorer.");
            this.toolTip1.SetToolTip(this.buttonClearDbgPkg, "Clear all debug package fields.");
            this.toolTip1.SetToolTip(this.comboBoxDbgPkg, "Select the QMOD for the debug package.");
            this.toolTip1.SetToolTip(this.buttonCloneBrowse, "Browse for a .clo data file which already exists.");
            // The two literals are joined with a newline, so this tooltip shows on two lines.
            this.toolTip1.SetToolTip(this.buttonSendClone, "Write an already existing or new Custom Reset file from Local Directory to QMOD; QMOD will be \n" +
                "restarted if file is valid for that device.");
            this.toolTip1.SetToolTip(this.checkBoxOmitIp, "Do not copy IP addresses, gateways, ports when sending data file.");
            this.toolTip1.SetToolTip(this.buttonCloneCreate, "Create Custom Reset data on QMOD, read it and put it in Local Directory on PC.");
            this.toolTip1.SetToolTip(this.buttonCloneRead, "Read existing Custom Reset from QMOD and put it in Local Directory on PC.");
            this.toolTip1.SetToolTip(this.comboBoxGetClone, "Select the QMOD to read cloned data from.");
            this.toolTip1.SetToolTip(this.comboBoxSendClone, "Select the QMOD to write cloned data to.");
            this.toolTip1.SetToolTip(this.radioBtnEthernet, "Show devices for Ethernet adapter.");
            this.toolTip1.SetToolTip(this.radioBtnUsb, "Show devices for USB adapter.");
            this.toolTip1.SetToolTip(this.radioBtnInternet, "Show devices for on Internet LAN.");
            this.toolTip1.SetToolTip(this.radioBtnSerial, "Show devices on serial COM ports.");
            this.toolTip1.SetToolTip(this.buttonDownloadBrowse, "Select folder where firmware pack will be copied.");
            this.toolTip1.SetToolTip(this.buttonDownload, "Download firmware pack for selected tuner type.");
            this.toolTip1.SetToolTip(this.buttonOpenFolder, "Open selected folder in Windows Explorer.");
            this.toolTip1.SetToolTip(this.buttonDxlUpdateFolder, "Select the folder for DXL firmware.");
            this.toolTip1.SetToolTip(this.buttonDxlUpdateDownload, "Download the latest DXL firmware.");
            this.toolTip1.SetToolTip(this.checkBoxUpdateApp, "Update the Application for the selected DXL.");
            this.toolTip1.SetToolTip(this.checkBoxUpdateBl, "Update the Bootloader for the selected DXL.");
            this.toolTip1.SetToolTip(this.comboBoxDxlAppVer, "Select the Application version to update to.");
            this.toolTip1.SetToolTip(this.comboBoxDxlBlVer, "Select the Bootloader version to update to.");
            this.toolTip1.SetToolTip(this.buttonDxlUpdateStart, "Update Application and/or Bootloader of selected DXL.");
            this.toolTip1.SetToolTip(this.buttonCancelDxl, "Cancel DXL update.");            
            this.toolTip1.SetToolTip(this.buttonManualsDownload, "Download manuals which have been checked.");
            this.toolTip1.SetToolTip(this.buttonManualsOpenFolder, "Open the Manuals folder in Windows Explorer.");
            this.toolTip1.SetToolTip(this.buttonClearCmd, "Clear commands sent and responses.");
            this.toolTip1.SetToolTip(this.buttonRefreshVersions, "Refresh all version numbers using data from SFTP Server.");
            this.toolTip1.SetToolTip(this.radioBtnQipd, "Display the channel list for the QIP-D selected in the drop-down box.");
            this.toolTip1.SetToolTip(this.radioBtnQipdFile, "Display the channel list contained in the file shown below.");
            this.toolTip1.SetToolTip(this.comboBoxQipdChMap, "Select the QIP-D whose channel list is displayed.");            
            this.toolTip1.SetToolTip(this.buttonQipdCreateFile, "Select a file to create which contains the currently displayed channel list.");
            this.toolTip1.SetToolTip(this.buttonQipdGetFile, "Select a channel list file to display.");
            this.toolTip1.SetToolTip(this.buttonQipdAdd, "Add the channel to either the currently selected QIP-D or to the currently selected file.");
            this.toolTip1.SetToolTip(this.buttonQipdRemove, "Remove the channel from either the currently selected QIP-D or from the currently selected file.");            
            this.toolTip1.SetToolTip(this.textBoxQipdCh, "Channel number, maximum of 7 characters.");
            this.toolTip1.SetToolTip(this.textBoxQipdChName, "Channel name, maximum of 7 characters.");
            this.toolTip1.SetToolTip(this.textBoxQipdProg, "Program number to differentiate this channel from others in the transport stream.");
            this.toolTip1.SetToolTip(this.textBoxQipdIpAddr, "IP address of the QIP-D.");
            this.toolTip1.SetToolTip(this.textBoxQipdPort, "Port number for the IP address, to which channel is sent.");
            this.toolTip1.SetToolTip(this.comboBoxQipdMode, "Either UDP or RTP.");
            this.toolTip1.SetToolTip(this.buttonQipdSend, "Send the channel list above to the selected QIP-D.");
            this.toolTip1.SetToolTip(this.buttonQipdUpdateFolder, "Select the folder for device firmware.");
            this.toolTip1.SetToolTip(this.buttonQipdDownload, "Download the latest device firmware.");
            this.toolTip1.SetToolTip(this.checkBoxQipdApp, "Update the Application for the selected devices.");
            this.toolTip1.SetToolTip(this.checkBoxQipdBl, "Update the Bootloader for the selected device.");
            this.toolTip1.SetToolTip(this.comboBoxQipdApp, "Select the Application version to update to.");
            this.toolTip1.SetToolTip(this.comboBoxQipdBl, "Select the Bootloader version to update to.");
            this.toolTip1.SetToolTip(this.buttonQipdStart, "Update Application and/or Bootloader of selected devices.");
            this.toolTip1.SetToolTip(this.buttonQipdCancel, "Cancel update.");
            this.toolTip1.SetToolTip(this.checkBoxAll, "Check this box to check/uncheck all QIP-Ds below.");
            this.toolTip1.SetToolTip(this.comboBoxUserIps, "List of additional IP addresses which are checked for Contoso devices.");
            this.toolTip1.SetToolTip(this.buttonAddIp, "Add the IP address to the list of addresses to check.");
            this.toolTip1.SetToolTip(this.buttonRemoveIp, "Remove the IP address from the list of addresses to check.");
        }

        /// <summary>
        /// Disposes the designer's components container, when there is one, only on an explicit
        /// dispose (disposing is true). It then lets the Form base class release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
