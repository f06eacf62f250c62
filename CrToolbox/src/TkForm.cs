/*
 * Runs firmware updates from the form and keeps the firmware version lists in line with the pack
 * files on disk. Controls are disabled and enabled with a per-control counter stored in Tag. Start
 * handlers check the inputs first, then disable controls, run an app and/or bootloader update over
 * TCP or a serial/USB updater, and re-enable the same controls afterwards. The selected unit tab
 * picks the list view, the versions object and the pack directory in several handlers through the
 * same if/else chain, so a new tab must be added to every copy. CreateVersionsFile and
 * FillVerComboBoxes read a pack directory to fill in the stored app and bootloader versions and
 * the version combo boxes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.IO;

namespace NorteRex
{
    public partial class TkForm : Form
    {
        /// <summary>
        /// Nests disable requests by keeping a counter in Tag. Each disable adds one, and each
        /// enable removes one. The control becomes enabled only when the counter drops to zero. For
        /// example, two disables leave Tag at 2; the first enable sets Tag to 1 and the control
        /// stays disabled; the second enable finds 2-1=0, enables it and stores 0. Every disable
        /// must be matched by one enable, or the control stays greyed out.
        /// </summary>
        private void EnableControl(Control ctrl, bool enabled)
        {
            // Tag must be null or a boxed int here. Any other Tag value makes the cast throw. A
            // null Tag counts as zero disables.
            int count = (ctrl.Tag == null) ? 0 : (int)ctrl.Tag;
            if (enabled == true)
            {
                // An enable on an unused control (count 0) also ends up here. It enables the
                // control and clamps Tag to 0 rather than letting it go negative.
                if (count - 1 <= 0)
                {
                    ctrl.Enabled = true;
                    ctrl.Tag = 0;
                }
                else
                {
                    ctrl.Tag = count - 1;
                }
                
            }
            else
            {
                // Disabling always raises the counter, even if the control is already disabled, so
                // nested disables pair up with later enables.
                ctrl.Tag = count + 1;
                ctrl.Enabled = false;
            }
        }

        /// <summary>
        /// Same counting scheme as the Control overload. ToolStripMenuItem does not derive from
        /// Control, so it needs its own overload; both overloads must keep the same rules.
        /// </summary>
        private void EnableControl(ToolStripMenuItem ctrl, bool enabled)
        {
            int count = (ctrl.Tag == null) ? 0 : (int)ctrl.Tag;
            if (enabled == true)
            {
                if (count - 1 <= 0)
                {
                    ctrl.Enabled = true;
                    ctrl.Tag = 0;
                }
                else
                {
                    ctrl.Tag = count - 1;
                }
            }
            else
            {
                ctrl.Tag = count + 1;
                ctrl.Enabled = false;
            }
        }

        /// <summary>
        /// Blanks the status column and resets the row colour for each device row. Only
        /// DeviceType.QMOD is handled; any other type returns with nothing changed.
        /// </summary>
        private void ClearListViewStatus(DeviceType deviceType)
        {
            ListView listView = null;
            int index = 0;
            
            if (deviceType == DeviceType.QMOD)
            {
                listView = listViewQmods;
                index = (int)DevStatusIndex.STATUS;
                foreach (ListViewItem item in listView.Items)
                {
                    // Every item must have a subitem at the STATUS index, or the indexer throws.
                    item.SubItems[index].Text = "";
                    item.BackColor = SystemColors.Window;
                }
            }
        }

        /// <summary>
        /// Returns the QMOD update area to its idle look: empty progress bar, blank status and
        /// download labels, and a 00:00 elapsed time.
        /// </summary>
        private void ClearQmodUpdateControls()
        {
            ClearProgressBar(TkCtrlId.PB_QMOD_UPDATE);
            labelUpdateStatus.Text = "";
            labelQmodDownload.Text = "";
            labelQmodDownload.BackColor = Color.Transparent;
            textBoxStatus.Text = "";
            labelElapsedTime.Text = "00:00";
        }

        /// <summary>
        /// Resets the tuner firmware pack status label, including its background colour, and its
        /// progress bar.
        /// </summary>
        private void ClearTunerFwPackControls()
        {
            labelFpStatus.Text = "";
            labelFpStatus.BackColor = Color.Transparent;
            ClearProgressBar(TkCtrlId.PB_TUNER_DOWNLOAD);
        }

        private void ClearQmodAdvancedControls()
        {
            labelSendClone.Text = "";
            labelSendClone.BackColor = Color.Transparent;
            labelCreateClone.Text = "";
            labelCreateClone.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Also clears m_dbgPkgId, so no debug package id from an earlier run is left behind.
        /// </summary>
        private void ClearQmodDebugControls()
        {
            labelGetDbgPkg.Text = "";
            labelGetDbgPkg.BackColor = Color.Transparent;
            labelDbgPkgPath.Text = "";
            richTextBoxDescription.Text = "";
            m_dbgPkgId = "";
        }

        /// <summary>
        /// Resets the DXL update progress, device and download labels, and sets the elapsed time
        /// back to 00:00 before a new DXL update.
        /// </summary>
        private void ClearDxlUpdateControls()
        {
            ClearProgressBar(TkCtrlId.PB_DXL_UPDATE);
            labelDxlUpdateDevice.Text = "";
            labelDxlDownload.Text = "";
            labelDxlDownload.BackColor = Color.Transparent;
            labelDxlUpdateElapsed.Text = "00:00";
        }

        /// <summary>
        /// Clears the advanced app/bootloader update progress and labels. buttonQipdStart_Click
        /// calls this before it loops over units.
        /// </summary>
        private void ClearAppBlUpdateControls()
        {
            ClearProgressBar(TkCtrlId.PB_QIPD_ADV_UPDATE);
            labelQipd.Text = "";
            labelQipdElapsed.Text = "00:00";
        }

        private void ClearTbDecUpdateControls()
        {
            ClearProgressBar(TkCtrlId.PB_QIPD_UPDATE);
            labelQipdDownload.Text = "";
            labelQipdDownload.BackColor = Color.Transparent;
            labelQipdPack.Text = "";
            labelQipdPackElapsed.Text = "00:00";
            textBoxQipdPackStatus.Text = "";
        }
        private void ClearTbTCUpdateControls()
        {
            ClearProgressBar(TkCtrlId.PB_TC_UPDATE);
            labelTCDownload.Text = "";
            labelTCDownload.BackColor = Color.Transparent;
            labelTCElapsed.Text = "00:00";
            textBoxQipdPackStatus.Text = "";
        }

        /// <summary>
        /// When clearRadioBtns is true, the source choice goes back to the device radio button
        /// rather than the file one; when it is false, the current choice is kept.
        /// </summary>
        private void ClearQipdChMapControls(bool clearRadioBtns)
        {
            ClearProgressBar(TkCtrlId.PB_QIPD_SEND_TO);
            textBoxQipdIpAddr.Text = "";
            textBoxQipdPort.Text = "";
            textBoxQipdProg.Text = "";
            textBoxQipdCh.Text = "";
            textBoxQipdChName.Text = "";
            labelQipdSendTo.Text = "";
            if (clearRadioBtns)
            {
                radioBtnQipd.Checked = true;
                radioBtnQipdFile.Checked = false;
            }
        }

        /// <summary>
        /// Resets the manuals download progress bar and status label.
        /// </summary>
        private void ClearManualsControls()
        {
            ClearProgressBar(TkCtrlId.PB_MANUALS);
            labelManuals.Text = "";
            labelManuals.BackColor = Color.Transparent;

        }

        private void ClearDriverControls()
        {
            string catalogFile = string.Empty;

            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
            }
        }



        /// <summary>
        /// Updates one DXL, chosen from the checked items of listViewDxl. Every check that can fail
        /// returns before any control is disabled, so the disable and enable calls below always
        /// pair up.
        /// </summary>
        private void buttonDxlUpdateStart_Click(object sender, EventArgs e)
        {
            ListView.CheckedListViewItemCollection chk1 = listViewDxl.CheckedItems;
             
            // With nothing checked, a list holding exactly one device checks it automatically. An
            // empty list or a list of several shows the warning instead.
            if (chk1.Count == 0)
            {
                if (listViewDxl.Items.Count == 1)
                {
                    listViewDxl.Items[0].Checked = true;
                    chk1 = listViewDxl.CheckedItems;
                }
                else
                {
                    MessageBox.Show("Please select a device to update", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            if (checkBoxUpdateApp.Checked == false && checkBoxUpdateBl.Checked == false)
            {
                MessageBox.Show("Please check Application and/or Bootloader to update", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A part that is selected must have a version recorded in m_dxlVersions; an empty
            // version means no firmware file was chosen or downloaded.
            if ((checkBoxUpdateApp.Checked == true && string.IsNullOrEmpty(m_dxlVersions.AppVersion) == true) ||
                (checkBoxUpdateBl.Checked == true && string.IsNullOrEmpty(m_dxlVersions.BlVersion) == true))
            {
                MessageBox.Show("Please download DXL firmware.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Only the first checked item is updated, even when several are checked.
            UnitInfo selectedUnit = (UnitInfo)chk1[0].Tag;


            // In serial mode the port may still be held by device lookup, so the update waits
            // until PortInUse reports it free.
            if (radioBtnSerial.Checked && m_serialMgr.PortInUse(selectedUnit.PortName))
            {
                MessageBox.Show("Please wait until device lookup has finished.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;                
            }
            // A unit in bootloader mode accepts only the application, and cannot take an Internet
            // update.
            if (selectedUnit.BootloaderMode)
            {
                if (checkBoxUpdateBl.Checked)
                {
                    MessageBox.Show("A DXL in bootloader mode can only update the DXL Application", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (radioBtnInternet.Checked)                
                {
                    MessageBox.Show("A DXL in bootloader mode can only update using serial or USB ports.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Each disable call here is matched by an enable call after the update, to keep the
            // Tag counters in EnableControl balanced.
            ClearDxlUpdateControls();
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.DXL_UPDATE, false);
            buttonCancelDxl.Enabled = true;

            string appPath = string.Empty;
            string blPath = string.Empty;

            string dir = m_directories.GetDir(DirType.DXL_PACK);
            
            // A part that is not checked keeps an empty path. The updaters get both paths either
            // way.
            if (checkBoxUpdateApp.Checked) appPath = Path.Combine(dir, m_dxlVersions.AppFilename());
            if (checkBoxUpdateBl.Checked) blPath = Path.Combine(dir, m_dxlVersions.BootloaderFilename());

            if (radioBtnInternet.Checked)
            {
                // The log file name includes the model name and the IP address, so each unit gets
                // its own TCP update log.
                TbBbUpdateLog = new GeneralLog("updatelog-" + selectedUnit.ModelName + "-" + selectedUnit.IpAddress.ToString() + ".txt");
                TbBbUpdateLog.Initialize();

                // m_tcpUpdate is set only until Start returns and is then cleared.
                // buttonCancelDxl_Click acts on it only while it is non-null.
                m_tcpUpdate = new AppBlTcpUpdate(selectedUnit, appPath, blPath, true);
                m_tcpUpdate.Start();
                m_tcpUpdate = null;                
            }
            else //serial or usb
            {
                // The serial updater takes the paths as an array, application first and bootloader
                // second, with empty strings for parts that were not chosen.
                string[] filenames = new string[] { appPath, blPath };

                m_serialUpdate = new AppBlSerialUpdate(selectedUnit, filenames);                
                m_serialUpdate.DoUpdates();
                m_serialUpdate = null;                
            }

            // Re-enables the controls in the same way they were disabled above.
            EnableControl(m_enableUnits, true);
            EnableAllConnectControls(true);
            EnableMenuItems(true);
            EnableActionTab(ActionTab.DXL_UPDATE, true);

            // The same unit can appear in more than one list entry with the same MAC. Each entry
            // found is given the versions the update left in selectedUnit.
            var al = FindUnitInfo(selectedUnit.MacString(), radioBtnSerial.Checked);
            foreach (UnitInfo u in al)
            {
                u.Version1 = selectedUnit.Version1;
                u.Version2 = selectedUnit.Version2;
            }
        }
        /// <summary>
        /// Chooses the updater from the radio button state at the moment of the click. The TCP
        /// update is cancelled through a method call, and the serial update through a flag.
        /// </summary>
        private void buttonCancelDxl_Click(object sender, EventArgs e)
        {
            if (radioBtnInternet.Checked)
            {
                if (m_tcpUpdate != null) m_tcpUpdate.Cancel();
            }
            else
            {
                if (m_serialUpdate != null) m_serialUpdate.CancelFlag = true;
            }
        }
        private void buttonDxlUpdateFolder_Click(object sender, EventArgs e)
        {
            UpdateDefaultFolder(DirType.DXL_PACK);
        }
        private void buttonDxlUpdateDownload_Click(object sender, EventArgs e)
        {
            DownloadAppBlFile(FwPack.DXL);
        }
        private void comboBoxDxlAppVer_MouseDown(object sender, MouseEventArgs e)
        {
            RefreshVersionComboBox(DirType.DXL_PACK, true);
        }
        private void comboBoxDxlBlVer_MouseDown(object sender, MouseEventArgs e)
        {
            RefreshVersionComboBox(DirType.DXL_PACK, false);
        }
        private void comboBoxDxlAppVer_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (comboBoxDxlAppVer.SelectedItem == null)
            {
                MessageBox.Show("No application version files are available.", "RalsaRa", MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
                return;
            }
            string appVer = comboBoxDxlAppVer.SelectedItem.ToString();
            m_dxlVersions.Write(appVer, m_dxlVersions.BlVersion);
        }
        private void comboBoxDxlBlVer_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (comboBoxDxlBlVer.SelectedItem == null)
            {
                MessageBox.Show("No bootloader version files are available.", "RalsaRa", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }
            string blVer = comboBoxDxlBlVer.SelectedItem.ToString();
            m_dxlVersions.Write(m_dxlVersions.AppVersion, blVer);
        }
        /// <summary>
        /// Static access to the selected DXL versions. m_dxlVersions must already exist, for
        /// example after CreateVersionsFile(DirType.DXL_PACK), or the property read throws.
        /// </summary>
        public static string GetDxlVersion(bool isApp)
        {
            if (isApp)
                return m_dxlVersions.AppVersion;
            else
                return m_dxlVersions.BlVersion;

        }



        /// <summary>
        /// Copies the state of the "all" check box to every row of listViewQipd only, whichever
        /// unit tab is selected.
        /// </summary>
        private void checkBoxAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in listViewQipd.Items)
            {
                lvi.Checked = checkBoxAll.Checked;
            }
        }

        /// <summary>
        /// Updates every checked unit in the list that belongs to the selected unit tab. Any tab
        /// not named below falls back to listViewQipd and m_qipdVersions.
        /// </summary>
        private void buttonQipdStart_Click(object sender, EventArgs e)
        {
            ListView lv = listViewQipd;

            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                lv = listViewAtsc4K;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                lv = listViewATSCSDI4I;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                lv = listViewIPSDI4i;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                lv = listViewICC1TC;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                lv = listViewATSCmini;
            }

            ListView.CheckedListViewItemCollection chk1 = lv.CheckedItems;
            // The versions object is chosen with the same tab chain as the list view above, so the
            // list and its versions come from the same family.
            BaseVersionsFile verFile = m_qipdVersions;
            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                verFile = m_atsc4KVersions;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                verFile = m_atscsdi4iVersions;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                verFile = m_ipsdi4iVersions;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                verFile = m_icc1tcVersions;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                verFile = m_atscminiVersions;
            }

            // With nothing checked, a single-item list checks its only item automatically.
            // Otherwise the user must choose a device.
            if (chk1.Count == 0)
            {
                if (lv.Items.Count == 1)
                {
                    lv.Items[0].Checked = true;
                    chk1 = lv.CheckedItems;
                }
                else
                {
                    MessageBox.Show("Please select a device to update", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            if (checkBoxQipdApp.Checked == false && checkBoxQipdBl.Checked == false)
            {
                MessageBox.Show("Please check Application and/or Bootloader to update", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if ((checkBoxQipdApp.Checked == true && string.IsNullOrEmpty(verFile.AppVersion) == true) ||
                (checkBoxQipdBl.Checked == true && string.IsNullOrEmpty(verFile.BlVersion) == true))
            {
                MessageBox.Show("Please download firmware.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }


            ClearAppBlUpdateControls();
            // The cancel flag is cleared before the loop so a cancel from an earlier run does not
            // stop this one.
            m_updateCancel = false;

            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.TB_DEC_ADV_UPDATE, false);
            buttonQipdCancel.Enabled = true;

            foreach (ListViewItem lvi in chk1)
            {
                // A cancel is only noticed between units. The unit currently updating runs to the
                // end of DoAppBlUpdate.
                if (m_updateCancel) break;

                UnitInfo item = (UnitInfo)lvi.Tag;

                // DoAppBlUpdate runs its own bootloader-mode, port and version checks for each
                // unit and skips the unit with a warning if one fails.
                DoAppBlUpdate(item);
            }

            EnableControl(m_enableUnits, true);
            EnableAllConnectControls(true);
            EnableMenuItems(true);
            EnableActionTab(ActionTab.TB_DEC_ADV_UPDATE, true);
        }
        /// <summary>
        /// Same flow as buttonQipdStart_Click, but always uses listViewICC1TC, m_icc1tcVersions and
        /// the TC check boxes, whichever tab is selected.
        /// </summary>
        private void buttonTCStart_Click(object sender, EventArgs e)
        {
            
            ListView lv = listViewICC1TC;

            
            ListView.CheckedListViewItemCollection chk1 = lv.CheckedItems;
            BaseVersionsFile verFile = m_icc1tcVersions;
            

            if (chk1.Count == 0)
            {
                if (lv.Items.Count == 1)
                {
                    lv.Items[0].Checked = true;
                    chk1 = lv.CheckedItems;
                }
                else
                {
                    MessageBox.Show("Please select a device to update", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            if (checkBoxTCApp.Checked == false && checkBoxTCBl.Checked == false)
            {
                MessageBox.Show("Please check Application and/or Bootloader to update", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if ((checkBoxTCApp.Checked == true && string.IsNullOrEmpty(verFile.AppVersion) == true) ||
                (checkBoxTCBl.Checked == true && string.IsNullOrEmpty(verFile.BlVersion) == true))
            {
                MessageBox.Show("Please download firmware.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }


            ClearTbTCUpdateControls();
            // This start button uses the same m_updateCancel flag as the QIPD start.
            m_updateCancel = false;

            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.TC_UPDATE, false);
            buttonTCCancel.Enabled = true;

            foreach (ListViewItem lvi in chk1)
            {
                if (m_updateCancel) break;

                UnitInfo item = (UnitInfo)lvi.Tag;

                DoAppBlUpdate(item);
            }

            EnableControl(m_enableUnits, true);
            EnableAllConnectControls(true);
            EnableMenuItems(true);
            EnableActionTab(ActionTab.TC_UPDATE, true);
        }

        /// <summary>
        /// Updates one unit. The firmware family comes from the selected unit tab, and the
        /// app/bootloader choice from the TC checkboxes on the TC tab, else the QIPD ones. A null
        /// unit or a failed check returns before any file path is built or any log is opened.
        /// </summary>
        private void DoAppBlUpdate(UnitInfo uInfo)
        {
            if (uInfo == null) return;

            // The pack directory follows the selected tab. Any other tab uses QIPD_PACK, which
            // also picks QIPD versions further down.
            DirType fwPackDir = DirType.QIPD_PACK;
            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                fwPackDir = DirType.ATSC_4K_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                fwPackDir = DirType.ATSC_SDI_4I_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                fwPackDir = DirType.IP_SDI_4I_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                fwPackDir = DirType.ICC1TC_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                fwPackDir = DirType.ATSC_MINI_PACK;
            }

            if (uInfo.BootloaderMode)
            {
                if((checkBoxQipdBl.Checked && fwPackDir != DirType.ICC1TC_PACK)||(checkBoxTCBl.Checked && fwPackDir == DirType.ICC1TC_PACK))
                {
                    MessageBox.Show("A device in bootloader mode can only update the Application", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (radioBtnInternet.Checked)
                {
                    MessageBox.Show("A device in bootloader mode can only update using serial port.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            if (radioBtnSerial.Checked && m_serialMgr.PortInUse(uInfo.PortName))
            {
                MessageBox.Show("Please wait until device lookup has finished.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // For the ATSC 4K pack, a bootloader update is refused when the unit's current
            // application version string is exactly "1.04".
            if ((fwPackDir == DirType.ATSC_4K_PACK) && (checkBoxQipdBl.Checked) && (uInfo.Version1.CompareTo("1.04") == 0))
            {
                MessageBox.Show("ATSC 4K Bootloader cannot be updated if Application version is 1.04. Please update Application version to something other than 1.04.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string appPath = string.Empty;
            string blPath = string.Empty;

            string dir = m_directories.GetDir(fwPackDir);
            BaseVersionsFile fwVersion = m_qipdVersions;
            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                fwVersion = m_atsc4KVersions;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                fwVersion = m_atscsdi4iVersions;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                fwVersion = m_ipsdi4iVersions;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                fwVersion = m_icc1tcVersions;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                fwVersion = m_atscminiVersions;
            }



            // The TC tab has its own checkboxes, so only the current family's turn on a part, as
            // in the bootloader-mode check above.
            bool isTc = (fwPackDir == DirType.ICC1TC_PACK);
            if (isTc ? checkBoxTCApp.Checked : checkBoxQipdApp.Checked) appPath = Path.Combine(dir, fwVersion.AppFilename());
            if (isTc ? checkBoxTCBl.Checked : checkBoxQipdBl.Checked) blPath = Path.Combine(dir, fwVersion.BootloaderFilename());

            // Serial logs are named by model only, so two serial units of the same model share one
            // log file name. TCP logs also include the IP address.
            if (radioBtnSerial.Checked)
            {
                TbBbUpdateLog = new GeneralLog("updatelog-" + uInfo.ModelName + "-Serial.txt");
            }
            else
            {
                TbBbUpdateLog = new GeneralLog("updatelog-" + uInfo.ModelName + "-" + uInfo.IpAddress.ToString() + ".txt");
            }
            TbBbUpdateLog.Initialize();

            // Any setting other than Internet, whether serial or USB, uses the serial updater.
            if (radioBtnInternet.Checked)
            {
                m_tcpUpdate = new AppBlTcpUpdate(uInfo, appPath, blPath, true);
                m_tcpUpdate.Start();
                m_tcpUpdate = null;
            }
            else //serial or USB
            {
                string[] filenames = new string[] { appPath, blPath };

                m_serialUpdate = new AppBlSerialUpdate(uInfo, filenames);                
                m_serialUpdate.DoUpdates();
                m_serialUpdate = null;                
            }

            // Copies the updated Version1, Version2 and version slot 5 to every unit entry with
            // the same MAC, so the other lists show the new versions.
            var al = FindUnitInfo(uInfo.MacString(), radioBtnSerial.Checked);
            foreach (UnitInfo u in al)
            {
                u.Version1 = uInfo.Version1;
                u.Version2 = uInfo.Version2;
                u.SetVersion(5, uInfo.GetVersion(5));
            }
        }

        /// <summary>
        /// Sets the flag that the unit loops in the start handlers check before each unit.
        /// </summary>
        private void buttonQipdCancel_Click(object sender, EventArgs e)
        {
            m_updateCancel = true;
        }
        /// <summary>
        /// Refreshes the application version list for the pack directory of the selected tab just
        /// before the dropdown opens, so new files on disk appear in the list.
        /// </summary>
        private void comboBoxQipdApp_MouseDown(object sender, MouseEventArgs e)
        {
            DirType dir = DirType.QIPD_PACK;
            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                dir = DirType.ATSC_4K_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                dir = DirType.ATSC_SDI_4I_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                dir = DirType.IP_SDI_4I_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                dir = DirType.ICC1TC_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                dir = DirType.ATSC_MINI_PACK;
            }
            RefreshVersionComboBox(dir, true);
        }

        /// <summary>
        /// The TC combo boxes always refresh from the ICC1TC pack directory; true asks for
        /// application versions and false for bootloader versions.
        /// </summary>
        private void comboBoxTCApp_MouseDown(object sender, MouseEventArgs e)
        {
            DirType dir = DirType.ICC1TC_PACK;
            
            RefreshVersionComboBox(dir, true);
        }

        private void comboBoxTCBl_MouseDown(object sender, MouseEventArgs e)
        {
            DirType dir = DirType.ICC1TC_PACK;

            RefreshVersionComboBox(dir, false);
        }

        private void comboBoxQipdBl_MouseDown(object sender, MouseEventArgs e)
        {
            DirType dir = DirType.QIPD_PACK;
            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                dir = DirType.ATSC_4K_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                dir = DirType.ATSC_SDI_4I_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                dir = DirType.IP_SDI_4I_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                dir = DirType.ICC1TC_PACK;
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                dir = DirType.ATSC_MINI_PACK;
            }
            RefreshVersionComboBox(dir, false);
        }

        /// <summary>
        /// Saves the chosen application version to the versions object of the selected tab, and
        /// writes back that object's current bootloader version unchanged.
        /// </summary>
        private void comboBoxQipdApp_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (comboBoxQipdApp.SelectedItem == null)
            {
                MessageBox.Show("No application version files are available.", "RalsaRa", MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
                return;
            }
            string appVer = comboBoxQipdApp.SelectedItem.ToString();

            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                m_atsc4KVersions.Write(appVer, m_atsc4KVersions.BlVersion);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                m_atscsdi4iVersions.Write(appVer, m_atscsdi4iVersions.BlVersion);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                m_ipsdi4iVersions.Write(appVer, m_ipsdi4iVersions.BlVersion);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                m_icc1tcVersions.Write(appVer, m_icc1tcVersions.BlVersion);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                m_atscminiVersions.Write(appVer, m_atscminiVersions.BlVersion);
            }
            else
            {
                m_qipdVersions.Write(appVer, m_qipdVersions.BlVersion);
            }
        }
        /// <summary>
        /// The bootloader counterpart: saves the chosen version and keeps the stored application
        /// version.
        /// </summary>
        private void comboBoxQipdBl_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (comboBoxQipdBl.SelectedItem == null)
            {
                MessageBox.Show("No bootloader version files are available.", "RalsaRa", MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
                return;
            }
            string blVer = comboBoxQipdBl.SelectedItem.ToString();

            if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K)
            {
                m_atsc4KVersions.Write(m_atsc4KVersions.AppVersion, blVer);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                m_atscsdi4iVersions.Write(m_atscsdi4iVersions.AppVersion, blVer);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I)
            {
                m_ipsdi4iVersions.Write(m_ipsdi4iVersions.AppVersion, blVer);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC)
            {
                m_icc1tcVersions.Write(m_icc1tcVersions.AppVersion, blVer);
            }
            else if (tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                m_atscminiVersions.Write(m_atscminiVersions.AppVersion, blVer);
            }
            else
            {
                m_qipdVersions.Write(m_qipdVersions.AppVersion, blVer);
            }
        }

        /// <summary>
        /// Saves the chosen TC application version and keeps the stored TC bootloader version.
        /// </summary>
        private void comboBoxTCApp_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (comboBoxTCApp.SelectedItem == null)
            {
                MessageBox.Show("No application version files are available.", "RalsaRa", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }
            string appVer = comboBoxTCApp.SelectedItem.ToString();

            m_icc1tcVersions.Write(appVer, m_icc1tcVersions.BlVersion);
        }

        private void comboBoxTCBl_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (comboBoxTCBl.SelectedItem == null)
            {
                MessageBox.Show("No bootloader version files are available.", "RalsaRa", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }
            string blVer = comboBoxTCBl.SelectedItem.ToString();

            m_icc1tcVersions.Write(m_icc1tcVersions.AppVersion, blVer);
        }

        /// <summary>
        /// Makes sure the versions object for a firmware pack directory exists. It loads any saved
        /// versions, then replaces a stored version with one taken from the files on disk when no
        /// file name contains it. Non-firmware directories return false at once.
        /// </summary>
        private bool CreateVersionsFile(DirType dirId, bool overwrite)
        {
            if ((dirId != DirType.DXL_PACK) && (dirId != DirType.QIPD_PACK) && (dirId != DirType.ATSC_4K_PACK) && (dirId != DirType.ATSC_SDI_4I_PACK) && (dirId != DirType.IP_SDI_4I_PACK) && (dirId != DirType.ICC1TC_PACK) && (dirId != DirType.ATSC_MINI_PACK)) return false;

            BaseVersionsFile verFile = null;

            switch (dirId)
            {
                case DirType.DXL_PACK:
                    // Each versions object is created lazily and then reused, so later calls keep
                    // the same instance and its values.
                    if (m_dxlVersions == null) m_dxlVersions = new DxlVersions();
                    verFile = m_dxlVersions;
                    break;
                case DirType.QIPD_PACK:
                    if (m_qipdVersions == null) m_qipdVersions = new QipdVersions();
                    verFile = m_qipdVersions;
                    break;
                case DirType.ATSC_4K_PACK:
                    if (m_atsc4KVersions == null) m_atsc4KVersions = new Atsc4KVersions();
                    verFile = m_atsc4KVersions;
                    break;
                case DirType.ATSC_SDI_4I_PACK:
                    if (m_atscsdi4iVersions == null) m_atscsdi4iVersions = new Atscsdi4iVersions();
                    verFile = m_atscsdi4iVersions;
                    break;
                case DirType.IP_SDI_4I_PACK:
                    if (m_ipsdi4iVersions == null) m_ipsdi4iVersions = new Ipsdi4iVersions();
                    verFile = m_ipsdi4iVersions;
                    break;
                case DirType.ICC1TC_PACK:
                    if (m_icc1tcVersions == null) m_icc1tcVersions = new Icc1tcVersions();
                    verFile = m_icc1tcVersions;
                    break;
                case DirType.ATSC_MINI_PACK:
                    if (m_atscminiVersions == null) m_atscminiVersions = new AtscMiniVersions();
                    verFile = m_atscminiVersions;
                    break;


            }
            bool result = false;
            // Saved versions are loaded only if their file exists; otherwise the object keeps
            // whatever values it was created with.
            if (File.Exists(verFile.FilePath))
            {
                verFile.Read();
            }

            bool found = false;
            string appVer = string.Empty;
            string blVer = string.Empty;
            // A stored application version counts as valid when any application file name contains
            // it. An empty stored version never matches, so a version is then always taken from
            // the files.
            FileInfo[] files = TkDir.GetFwFileInfo(dirId, true);
            foreach(FileInfo file in files)
            {
                if (string.IsNullOrEmpty(verFile.AppVersion)) continue;
                if (file.Name.Contains(verFile.AppVersion))
                {
                    found = true;
                    break;
                }
            }
                
            // Falls back to the version parsed from the last file in the array. For example, if
            // the stored version is "1.2.3" and only files for 1.2.4 and 1.2.5 exist, the version
            // parsed from the last entry is written. With no files at all, nothing is written.
            if ((found == false) && (files.Length > 0)) 
                appVer = TriPartVersion.Parse(files[files.Length - 1].Name);

            found = false;
            files = TkDir.GetFwFileInfo(dirId, false);
            foreach (FileInfo file in files)
            {
                if (string.IsNullOrEmpty(verFile.BlVersion)) continue;
                if (file.Name.Contains(verFile.BlVersion))
                {
                    found = true;
                    break;
                }
            }
             
            if ((found == false) && (files.Length > 0)) 
                blVer = TriPartVersion.Parse(files[files.Length - 1].Name);

            // Each write keeps the other stored part, so an application fix does not overwrite the
            // bootloader version, and the reverse.
            if (string.IsNullOrEmpty(appVer) == false) verFile.Write(appVer, verFile.BlVersion);
            if (string.IsNullOrEmpty(blVer) == false) verFile.Write(verFile.AppVersion, blVer);
            
            return result;
        }

        /// <summary>
        /// Fills the application and bootloader combo boxes for a pack directory with the versions
        /// parsed from its file names. Most device families share the QIPD combo boxes; DXL and TC
        /// have their own. Non-firmware directories return without changing anything.
        /// </summary>
        private void FillVerComboBoxes(DirType dirId)
        {
            ComboBox cbApp = null;
            ComboBox cbBl = null;

            switch (dirId)
            {
                default:
                    return;
                case DirType.DXL_PACK:
                    cbApp = comboBoxDxlAppVer;
                    cbBl = comboBoxDxlBlVer;
                    break;
                case DirType.QIPD_PACK:
                case DirType.ATSC_4K_PACK:
                    cbApp = comboBoxQipdApp;
                    cbBl = comboBoxQipdBl;
                    break;
                case DirType.ATSC_SDI_4I_PACK:
                    cbApp = comboBoxQipdApp;
                    cbBl = comboBoxQipdBl;
                    break;
                case DirType.IP_SDI_4I_PACK:
                    cbApp = comboBoxQipdApp;
                    cbBl = comboBoxQipdBl;
                    break;
                case DirType.ICC1TC_PACK:
                    cbApp = comboBoxTCApp;
                    cbBl = comboBoxTCBl;
                    break;
                case DirType.ATSC_MINI_PACK:
                    cbApp = comboBoxQipdApp;
                    cbBl = comboBoxQipdBl;
                    break;
                case DirType.DATA:
                case DirType.APP_DATA:
                case DirType.MANUALS:
                    return;
            }

            // Pass 0 fills the application box from application files, and pass 1 fills the
            // bootloader box from bootloader files. Each box is cleared first, so a null file list
            // leaves it empty.
            for (int i = 0; i < 2; i++)
            {
                ComboBox cb = (i == 0) ? cbApp : cbBl;
                cb.Items.Clear();
                FileInfo[] fileInfos = TkDir.GetFwFileInfo(dirId, i == 0);
                if (fileInfos != null)
                {
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        // File names from which no version can be parsed are skipped, so only
                        // parsed versions appear in the list.
                        string version = TriPartVersion.Parse(fileInfo.Name);
                        if (string.IsNullOrEmpty(version) == false) 
                            cb.Items.Add(version);
                    }
                }
            }
        }
    }
}
