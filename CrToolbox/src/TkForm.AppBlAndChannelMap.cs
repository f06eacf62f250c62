/*
 * Drives the firmware, channel-list and QMOD update parts of the form. A switch maps each DirType
 * or FwPack to its own combo boxes, labels and versions object, and the ATSC and IP SDI packs
 * share the QIPD controls. Version combo boxes are rebuilt from firmware files on disk, then
 * reselect the previous or saved version, falling back to the last entry. Channel lists are edited
 * in one of two places, chosen by two radio buttons: on a device, through serial or terminal
 * sequences started with a parms array, or in a text file held in m_qipdFileChMap. Sending channel
 * maps and running QMOD updates share m_updateArray and m_currentUpdate: a button handler fills
 * the array, then each call to BeginQipdSend or DoUpdate starts one unit and post-increments the
 * index. When the array is used up, both reset the index to -1 and the array to null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Ionic.Zip;
using WinSCP;

namespace NorteRex
{
    /// <summary>
    /// Class for all of the form functions that are not related to async methods.
    /// </summary>
    public partial class TkForm : Form
    {
        /*
         * Select the Versions in a Connection ComboBox from the given
         * DirType appBlVersions.
         */
        private void SelectComboBoxVer(DirType dirId)
        {
            // The switch picks the app box, the bootloader box and the versions object for the
            // pack. DATA, APP_DATA, MANUALS and any unlisted type return early, so the loop below
            // never dereferences the null defaults.
            ComboBox app = null;
            ComboBox bl = null;
            BaseVersionsFile file = null;
            switch (dirId)
            {
                case DirType.DXL_PACK:
                    app = comboBoxDxlAppVer;
                    bl = comboBoxDxlBlVer;
                    file = m_dxlVersions;
                    break;
                case DirType.QIPD_PACK:
                    app = comboBoxQipdApp;
                    bl = comboBoxQipdBl;
                    file = m_qipdVersions;
                    break;
                // The ATSC 4K, ATSC SDI 4I, IP SDI 4I and ATSC mini packs reuse the QIPD combo
                // boxes, so these boxes show one pack at a time; each pack still keeps its own
                // versions object.
                case DirType.ATSC_4K_PACK:
                    app = comboBoxQipdApp;
                    bl = comboBoxQipdBl;
                    file = m_atsc4KVersions;
                    break;
                case DirType.ATSC_SDI_4I_PACK:
                    app = comboBoxQipdApp;
                    bl = comboBoxQipdBl;
                    file = m_atscsdi4iVersions;
                    break;
                case DirType.IP_SDI_4I_PACK:
                    app = comboBoxQipdApp;
                    bl = comboBoxQipdBl;
                    file = m_ipsdi4iVersions;
                    break;
                case DirType.ICC1TC_PACK:
                    app = comboBoxTCApp;
                    bl = comboBoxTCBl;
                    file = m_icc1tcVersions;
                    break;
                case DirType.ATSC_MINI_PACK:
                    app = comboBoxQipdApp;
                    bl = comboBoxQipdBl;
                    file = m_atscminiVersions;
                    break;
                case DirType.DATA:
                case DirType.APP_DATA:
                case DirType.MANUALS:
                default:
                    return;
            }

            // Pass 0 handles the app box with AppVersion and pass 1 the bootloader box with
            // BlVersion, so both boxes share one selection rule.
            for (int i = 0; i < 2; i++)
            {
                ComboBox cb = i == 0 ? app : bl;
                string selectVersion = i == 0 ? file.AppVersion : file.BlVersion;
                int index = -1;
                // An empty saved version skips the lookup. A version missing from the items falls
                // back to the last item: with three items and no match, index becomes 2. With no
                // items, index stays -1, which clears the selection.
                if (selectVersion != string.Empty)
                {
                    index = cb.Items.IndexOf(selectVersion);
                }
                if (index == -1 && cb.Items.Count > 0)
                {
                    index = cb.Items.Count - 1;
                }
                cb.SelectedIndex = index;
            }
        }

        /*
         * Update the local firmware directory for the given DirType.
         */
        private void UpdateDefaultFolder(DirType dirType)
        {
            // The switch sets ExportDirLabel and packId. The early return for non-firmware types
            // keeps ExportDirLabel from being null when its Text is set further down.
            Label ExportDirLabel = null;
            FwPack packId = FwPack.NONE;
            switch (dirType)
            {
                case DirType.DXL_PACK:
                    ExportDirLabel = labelDxlUpdateDir;
                    packId = FwPack.DXL;
                    break;
                case DirType.QIPD_PACK:
                    ExportDirLabel = labelQipdAdvUpdateDir;
                    packId = FwPack.QIPD_DEC;
                    break;
                case DirType.ATSC_4K_PACK:
                    ExportDirLabel = labelQipdAdvUpdateDir;
                    packId = FwPack.ATSC_4K_DEC;
                    break;
                case DirType.ATSC_SDI_4I_PACK:
                    ExportDirLabel = labelQipdAdvUpdateDir;
                    packId = FwPack.ATSC_SDI_4I;
                    break;
                case DirType.IP_SDI_4I_PACK:
                    ExportDirLabel = labelQipdAdvUpdateDir;
                    packId = FwPack.IP_SDI_4I;
                    break;
                case DirType.ICC1TC_PACK:
                    ExportDirLabel = labelTCUpdateDir;
                    packId = FwPack.ICC1TC;
                    break;
                case DirType.ATSC_MINI_PACK:
                    ExportDirLabel = labelQipdAdvUpdateDir;
                    packId = FwPack.ATSC_MINI;
                    break;
                case DirType.DATA:
                case DirType.APP_DATA:
                case DirType.MANUALS:
                default:
                    return;
            }

            string newDir = string.Empty;
            try
            {
                //set defaults for firmware directory browse dialog
                folderBrowserDialog1.SelectedPath = m_directories.GetDir(dirType);
                if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                {
                    newDir = folderBrowserDialog1.SelectedPath;

                    //watch for denied directories
                    if (newDir.Contains(@"ProgramData") && !newDir.Contains(@"ProgramData\CR\ToolKit") ||
                        newDir.Contains(@"Program Files") || newDir.Contains("Windows"))
                    {
                        // Because && binds tighter than ||, the test refuses a path containing
                        // ProgramData unless it also contains ProgramData\CR\ToolKit, and it
                        // refuses any path containing Program Files or Windows. These are
                        // case-sensitive substring matches, so a folder whose name merely contains
                        // Windows is refused too. Clearing newDir skips all the updates below.
                        MessageBox.Show($"Please pick a directory other than {newDir}.", Application.ProductName,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        newDir = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the dialog is shown with its full text instead of being
                // rethrown, and the folder update below then normally does nothing.
                MessageBox.Show(ex.ToString(), Application.ProductName, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            // An empty newDir means the dialog was cancelled, the path was refused or an error
            // occurred, so nothing is saved. On success the folder is stored and written out
            // first. Then local versions are rescanned, the versions file is recreated, and the
            // combo boxes are filled before anything is selected, because SelectComboBoxVer looks
            // up items that FillVerComboBoxes must already have added. Downloads for the pack are
            // refreshed last.
            if (newDir != string.Empty)
            {
                ExportDirLabel.Text = newDir;

                //remember this directory for the next time
                m_directories.SetDir(dirType, newDir);
                m_directories.Write();

                //update combo boxes, populate with new directory
                m_verInfo.SetLocalAppBlVersions(packId);

                CreateVersionsFile(dirType, true);
                FillVerComboBoxes(dirType);
                SelectComboBoxVer(dirType);


                SetAppBlDownloads(packId);
            }
        }

        /*
         * Start download of the firmware package.
         */
        private void DownloadAppBlFile(FwPack packId)
        {
            // tabIndex starts at MAX and each handled pack replaces it. The FULL packs and unknown
            // values return before any control is cleared or disabled.
            ActionTab tabIndex = ActionTab.MAX;
            switch (packId)
            {
                case FwPack.DXL:
                    ClearDxlUpdateControls();
                    tabIndex = ActionTab.DXL_UPDATE;
                    break;
                case FwPack.QIPD_DEC:
                    ClearAppBlUpdateControls();
                    tabIndex = ActionTab.TB_DEC_ADV_UPDATE;
                    break;
                case FwPack.ATSC_4K_DEC:
                    ClearAppBlUpdateControls();
                    tabIndex = ActionTab.TB_DEC_ADV_UPDATE;
                    break;
                case FwPack.ATSC_SDI_4I:
                    ClearAppBlUpdateControls();
                    tabIndex = ActionTab.TB_DEC_ADV_UPDATE;
                    break;
                case FwPack.IP_SDI_4I:
                    ClearAppBlUpdateControls();
                    tabIndex = ActionTab.TB_DEC_ADV_UPDATE;
                    break;
                case FwPack.ICC1TC:
                    ClearAppBlUpdateControls();
                    tabIndex = ActionTab.TB_DEC_ADV_UPDATE;
                    break;
                case FwPack.ATSC_MINI:
                    ClearAppBlUpdateControls();
                    tabIndex = ActionTab.TB_DEC_ADV_UPDATE;
                    break;
                case FwPack.QIPD_DEC_FULL:
                case FwPack.ATSC_4K_DEC_FULL:
                default:
                    return;
            }

            // Units, connection controls, menus and the pack's action tab are all disabled before
            // the transfer is requested.
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(tabIndex, false);

            // Leftover temporary zip files are removed before the new download starts.
            DeleteTempZipFiles();

            // The internal-server check picks the file name and the path flag together:
            // IntlFileName with Path(true), otherwise FileName with Path(false).
            DownloadInfo info = m_verInfo.GetDownloadInfo(packId);
            if (UseInternalServerVersion(packId))
                m_sftpMgr.ExecuteDownloadFile(packId, info.IntlFileName, info.Path(true));
            else
                m_sftpMgr.ExecuteDownloadFile(packId, info.FileName, info.Path(false));
        }

        /*
         * Refresh the application or bootlaoder comboboxes.
         */
        private void RefreshVersionComboBox(DirType dirId, bool isApp)
        {
            // Uses the same pack-to-control mapping as SelectComboBoxVer, but isApp chooses a
            // single box instead of both.
            ComboBox cb = null;
            switch (dirId)
            {
                case DirType.DXL_PACK:
                    cb = (isApp) ? comboBoxDxlAppVer : comboBoxDxlBlVer;
                    break;
                case DirType.QIPD_PACK:
                    cb = (isApp) ? comboBoxQipdApp : comboBoxQipdBl;
                    break;
                case DirType.ATSC_4K_PACK:
                    cb = (isApp) ? comboBoxQipdApp : comboBoxQipdBl;
                    break;
                case DirType.ATSC_SDI_4I_PACK:
                    cb = (isApp) ? comboBoxQipdApp : comboBoxQipdBl;
                    break;
                case DirType.IP_SDI_4I_PACK:
                    cb = (isApp) ? comboBoxQipdApp : comboBoxQipdBl;
                    break;
                case DirType.ICC1TC_PACK:
                    cb = (isApp) ? comboBoxTCApp : comboBoxTCBl;
                    break;
                case DirType.ATSC_MINI_PACK:
                    cb = (isApp) ? comboBoxQipdApp : comboBoxQipdBl;
                    break;
                case DirType.DATA:
                case DirType.APP_DATA:
                case DirType.MANUALS:
                default:
                    return;
            }

            // The text of the current selection is kept so the rebuilt list can reselect it.
            string currentVer = string.Empty;
            if (cb.SelectedItem != null)
                currentVer = cb.SelectedItem.ToString();

            cb.Items.Clear();
            // Each firmware file name is parsed into a version. Names for which
            // TriPartVersion.Parse returns null or empty are skipped, and a null file array leaves
            // the box empty.
            FileInfo[] fia = TkDir.GetFwFileInfo(dirId, isApp);
            if (fia != null)
            {
                foreach (FileInfo fi in fia)
                {
                    string v = TriPartVersion.Parse(fi.Name);
                    if (!string.IsNullOrEmpty(v))
                        cb.Items.Add(v);
                }
            }

            // The previous version is reselected if it is still present, otherwise the last item
            // is chosen; an empty box gets index -1.
            int index = -1;
            if (currentVer != string.Empty)
                index = cb.Items.IndexOf(currentVer);

            if (index == -1 && cb.Items.Count > 0)
                index = cb.Items.Count - 1;

            cb.SelectedIndex = index;
        }

        /*
         * Get the selected application or bootloader version for the given DirType.
         */
        public static string GetAppBlVersion(DirType dirId, bool isApp)
        {
            // Because this method is static, the versions objects it reads must be static too. Any
            // DirType without a case falls through and returns string.Empty.
            string version = string.Empty;
            switch (dirId)
            {
                case DirType.DXL_PACK:
                    if (isApp)
                        version = m_dxlVersions.AppVersion;
                    else
                        version = m_dxlVersions.BlVersion;
                    break;
                case DirType.QIPD_PACK:
                    if (isApp)
                        version = m_qipdVersions.AppVersion;
                    else
                        version = m_qipdVersions.BlVersion;
                    break;
                case DirType.ATSC_4K_PACK:
                    if (isApp)
                        version = m_atsc4KVersions.AppVersion;
                    else
                        version = m_atsc4KVersions.BlVersion;
                    break;
                case DirType.ATSC_SDI_4I_PACK:
                    if (isApp)
                        version = m_atscsdi4iVersions.AppVersion;
                    else
                        version = m_atscsdi4iVersions.BlVersion;
                    break;
                case DirType.IP_SDI_4I_PACK:
                    if (isApp)
                        version = m_ipsdi4iVersions.AppVersion;
                    else
                        version = m_ipsdi4iVersions.BlVersion;
                    break;
                case DirType.ICC1TC_PACK:
                    if (isApp)
                        version = m_icc1tcVersions.AppVersion;
                    else
                        version = m_icc1tcVersions.BlVersion;
                    break;
                case DirType.ATSC_MINI_PACK:
                    if (isApp)
                        version = m_atscminiVersions.AppVersion;
                    else
                        version = m_atscminiVersions.BlVersion;
                    break;
            }
            return version;
        }

        /*
         * View channel map in List 
         */
        private void FillQipdChMap()
        {
            // A checked radioBtnQipd reads the channels from the selected device; otherwise they
            // come from the file named in labelQipdFile.
            if (radioBtnQipd.Checked)
            {
                // With no units in the combo box there is nothing to show, so the list is just
                // cleared.
                if (comboBoxQipdChMap.Items.Count == 0)
                {
                    listViewChMap.Items.Clear();
                    return;
                }
                // SelectedItem is cast to UnitInfo. The unit's ChannelMap acts as a cache, so the
                // device is only queried while it is null.
                UnitInfo unit = (UnitInfo)comboBoxQipdChMap.SelectedItem;
                if (unit.ChannelMap == null)
                {
                    listViewChMap.Items.Clear();

                    unit.ChannelMap = new QipdChannelMap();
                    // The reply to >LC is parsed into the new map. An empty reply resets
                    // ChannelMap to null, so the next call asks the device again instead of
                    // showing an empty cached map.
                    string capText = SendCmd(unit, ">LC", radioBtnInternet.Checked, 10);
                    unit.ChannelMap.Read(capText);
                    if (string.IsNullOrEmpty(capText))
                        unit.ChannelMap = null;
                }
                if (unit.ChannelMap != null)
                {
                    ClearQipdChannelControls();
                    unit.ChannelMap.FillListView(listViewChMap);
                }
            }
            else
            {
                // In file mode every call builds a fresh map and rereads it from disk. If the file
                // no longer exists, the old map is still discarded but the list view keeps its
                // previous rows.
                if (string.IsNullOrEmpty(labelQipdFile.Text))
                    return;
                m_qipdFileChMap = new QipdChannelMap();
                if (!string.IsNullOrEmpty(labelQipdFile.Text) && File.Exists(labelQipdFile.Text))
                {
                    m_qipdFileChMap.FilePath = labelQipdFile.Text;
                    m_qipdFileChMap.ReadFromFile();
                    ClearQipdChannelControls();
                    m_qipdFileChMap.FillListView(listViewChMap);
                }
            }
        }

        /// <summary>
        /// Picking a unit switches to device mode. The radio buttons are set in code, which does
        /// not raise their MouseUp handlers, so the map is filled directly here.
        /// </summary>
        private void comboBoxQipdChMap_SelectionChangeCommitted(object sender, EventArgs e)
        {
            radioBtnQipd.Checked = true;
            radioBtnQipdFile.Checked = false;
            FillQipdChMap();
        }

        /*
         * Channel is selected in list from capture.
         */
        private void listViewChMap_ItemChecked(Object sender, ItemCheckedEventArgs e)
        {
            // Only check events matter here. Unchecking the other items below raises this handler
            // again with Checked false, and that call returns at this point.
            if (!e.Item.Checked)
                return;

            ListView.CheckedListViewItemCollection items = ((ListView)sender).CheckedItems;
            // Keeps the list single-select: the item just checked stays checked and every other
            // item is unchecked.
            if (items.Count > 1)
            {
                //make only selected one checked
                foreach (ListViewItem item in items)
                {
                    if (item.Index != e.Item.Index)
                        item.Checked = false;
                }
            }

            // The item's Tag holds a QipdChannel. Its fields are copied into the edit controls,
            // and the mode combo selects the item equal to TcpMode.
            QipdChannel qCh = (QipdChannel)e.Item.Tag;
            textBoxQipdCh.Text = qCh.Channel;
            textBoxQipdChName.Text = qCh.ChName;
            textBoxQipdProg.Text = qCh.Program;
            comboBoxQipdMode.SelectedItem = qCh.TcpMode;
            textBoxQipdIpAddr.Text = qCh.IpAddress;
            textBoxQipdPort.Text = qCh.Port;
        }

        private void FillComboBoxQipdChMap()
        {
            // The previous unit's name is remembered only if that unit already has a channel map;
            // otherwise the selection is not carried over.
            string currentCh = string.Empty;
            if (comboBoxQipdChMap.SelectedItem != null)
            {
                UnitInfo info = (UnitInfo)comboBoxQipdChMap.SelectedItem;
                if (info.ChannelMap != null)
                    currentCh = info.Name;
            }

            comboBoxQipdChMap.Items.Clear();
            comboBoxQipdChMap.DisplayMember = "Name";
            // Units come from the IP SDI 4I list when that tab is active, otherwise from the QIPD
            // list. Each item's Tag, a UnitInfo, is added to the combo box and shown by its Name
            // property.
            int index = tabControlUnits.SelectedIndex;
            ListView list = listViewQipd;
            if (index == (int) UnitTab.IP_SDI_4I)
                list = listViewIPSDI4i;

            if (list.Items.Count > 0)
            {
                foreach (ListViewItem item in list.Items)
                {
                    comboBoxQipdChMap.Items.Add(item.Tag);
                }
            }

            // FindStringExact matches the displayed Name. When it finds nothing, the first unit is
            // chosen rather than the last, and an empty box gets -1.
            int found = -1;
            if (currentCh != string.Empty)
                found = comboBoxQipdChMap.FindStringExact(currentCh);

            if (found == -1 && comboBoxQipdChMap.Items.Count > 0)
                found = 0;

            comboBoxQipdChMap.SelectedIndex = found;
        }

        /*
         * Add or modify a channel in the QIPD channel list.
         */
        private void buttonQipdAdd_Click(object sender, EventArgs e)
        {
            // A failed check returns with the red labels still showing; a passing check clears
            // earlier error colours before the channel is built.
            if (!CheckQipdChannel())
                return;

            ClearQipdError();

            QipdChannel qCh = new QipdChannel();
            FillQipdChannel(qCh);

            // Device mode needs a selected unit. A unit without a cached map gets an empty one, so
            // the lookup below reports add.
            if (radioBtnQipd.Checked && comboBoxQipdChMap.Items.Count > 0)
            {
                UnitInfo unit = (UnitInfo)comboBoxQipdChMap.SelectedItem;

                if (unit.ChannelMap == null)
                    unit.ChannelMap = new QipdChannelMap();

                // parms is positional for the CHANGE_CH_MAP sequence: 0 mode, 1 IP address, 2
                // port, 3 program, 4 channel, 5 name, 6 operation. The operation is modify when
                // FindQipdCh finds the channel in the cached map and add otherwise.
                string[] parms = new string[7];
                string op;
                if (unit.ChannelMap.FindQipdCh(qCh) != null)
                    op = "modify";
                else
                    op = "add";

                parms[0] = qCh.TcpMode;
                parms[1] = qCh.IpAddress;
                parms[2] = qCh.Port;
                parms[3] = qCh.Program;
                parms[4] = qCh.Channel;
                parms[5] = qCh.ChName;
                parms[6] = op;

                EnableControl(m_enableUnits, false);
                EnableAllConnectControls(false);
                EnableMenuItems(false);
                EnableActionTab(ActionTab.QIPD_CH_MAP, false);

                // Serial mode uses m_serialMgr. Otherwise the terminal manager is started with the
                // current adapter's IP address, so m_currentAdapter must be set at this point.
                if (radioBtnSerial.Checked)
                    m_serialMgr.Start(SerialSequence.CHANGE_CH_MAP, unit, parms);
                else
                    m_termMgr.Start(TermSequence.CHANGE_CH_MAP, m_currentAdapter.IpAddress, unit, parms);
            }
            else if (radioBtnQipdFile.Checked)
            {
                // File mode replaces a matching channel by deleting it and then adding the new
                // one. It then writes the file and redraws the list from the map.
                if (m_qipdFileChMap != null && !string.IsNullOrEmpty(m_qipdFileChMap.FilePath))
                {
                    if (m_qipdFileChMap.FindQipdCh(qCh) != null)
                        m_qipdFileChMap.DeleteQipdCh(qCh);

                    m_qipdFileChMap.AddQipdCh(qCh);
                    m_qipdFileChMap.WriteToFile();
                    m_qipdFileChMap.FillListView(listViewChMap);
                }
                else
                {
                    MessageBox.Show("Please select a channel list file.", Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /*
         * Remove a channel from the QIPD channel list.
         */
        private void buttonQipdRemove_Click(object sender, EventArgs e)
        {
            QipdChannel qCh = null;
            ListView.CheckedListViewItemCollection items = listViewChMap.CheckedItems;
            if (items.Count == 0)
            {
                MessageBox.Show("Please select a channel to remove.", Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Only the first checked item is removed; the single-check handler normally leaves at
            // most one checked.
            qCh = (QipdChannel)items[0].Tag;

            if (radioBtnQipd.Checked && comboBoxQipdChMap.Items.Count > 0)
            {
                UnitInfo unit = (UnitInfo)comboBoxQipdChMap.SelectedItem;

                if (unit.ChannelMap == null)
                {
                    MessageBox.Show("This QIP-D does not have a Channel List to remove.", Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                // A delete fills only parms 4 with the channel and parms 6 with the operation; the
                // other entries stay null.
                string[] parms = new string[7];
                parms[6] = "delete";
                parms[4] = qCh.Channel;

                EnableControl(m_enableUnits, false);
                EnableAllConnectControls(false);
                EnableMenuItems(false);
                EnableActionTab(ActionTab.QIPD_CH_MAP, false);

                if (radioBtnSerial.Checked)
                    m_serialMgr.Start(SerialSequence.CHANGE_CH_MAP, unit, parms);
                else
                    m_termMgr.Start(TermSequence.CHANGE_CH_MAP, m_currentAdapter.IpAddress, unit, parms);
            }
            else if (radioBtnQipdFile.Checked)
            {
                // The file must still exist. The map is rewritten, and the row is removed from the
                // list view directly instead of the list being refilled.
                if (m_qipdFileChMap != null && !string.IsNullOrEmpty(m_qipdFileChMap.FilePath) && File.Exists(m_qipdFileChMap.FilePath))
                {
                    m_qipdFileChMap.DeleteQipdCh(qCh);
                    m_qipdFileChMap.WriteToFile();
                    listViewChMap.Items.Remove(items[0]);
                }
            }
        }

        /*
         * Check Qipd channel input data for errors.
         */
        private bool CheckQipdChannel()
        {
            // Every check runs, so each bad field turns its label red, but msg is overwritten each
            // time and only the last failing check's text is shown. For example, with a bad
            // channel and a bad port, only the port message appears.
            bool valid = true;

            string msg = string.Empty;
            // The channel and the name must each be 1 to 7 characters long; the program only has
            // to be non-empty.
            if (string.IsNullOrEmpty(textBoxQipdCh.Text) || (textBoxQipdCh.Text.Length > 7))
            {
                labelQipdCh.ForeColor = Color.Red;
                msg = "Please provide channel number, maximum of 7 characters.";
                valid = false;
            }
            if (string.IsNullOrEmpty(textBoxQipdChName.Text) || (textBoxQipdChName.Text.Length > 7))
            {
                msg = "Please provide channel name, maximum of 7 characters.";
                labelQipdChName.ForeColor = Color.Red;
                valid = false;
            }
            if (string.IsNullOrEmpty(textBoxQipdProg.Text))
            {
                msg = "Please provide a program number.";
                labelQipdProg.ForeColor = Color.Red;
                valid = false;
            }
            if ((string.IsNullOrEmpty(textBoxQipdIpAddr.Text)) || !IpUtilities.IsValidAddress(textBoxQipdIpAddr.Text))
            {
                msg = "Please provide a valid IP address.";
                labelQipdIpAddr.ForeColor = Color.Red;
                valid = false;
            }
            int port;
            // The port must parse as an int from 0 to 65535: 70000 and -1 fail, while 0 passes.
            if ((string.IsNullOrEmpty(textBoxQipdPort.Text)) || !int.TryParse(textBoxQipdPort.Text, out port) || port < 0 || port > 65535)
            {
                msg = "Please provide a valid port, 0 - 65535.";
                labelQipdPort.ForeColor = Color.Red;
                valid = false;
            }
            if (!valid)
                MessageBox.Show(msg, Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

            return valid;
        }

        /*
         * Clear Error States
         */
        private void ClearQipdError()
        {
            // Resets all five labels that CheckQipdChannel can turn red.
            labelQipdCh.ForeColor = Color.Black;
            labelQipdChName.ForeColor = Color.Black;
            labelQipdProg.ForeColor = Color.Black;
            labelQipdIpAddr.ForeColor = Color.Black;
            labelQipdPort.ForeColor = Color.Black;
        }

        /*
         * Extract Qipd Channel info from controls.
         */
        private void FillQipdChannel(QipdChannel qCh)
        {
            //replace dots in channel form
            textBoxQipdCh.Text = textBoxQipdCh.Text.Replace('.', '-');

            // The dot-to-dash replacement is written back into the text box, so the user sees the
            // stored form. comboBoxQipdMode must have a selection, or the ToString call below
            // throws.
            qCh.Channel = textBoxQipdCh.Text;
            qCh.ChName = textBoxQipdChName.Text;
            qCh.Program = textBoxQipdProg.Text;
            qCh.TcpMode = comboBoxQipdMode.SelectedItem.ToString();
            qCh.IpAddress = textBoxQipdIpAddr.Text;
            qCh.Port = textBoxQipdPort.Text;
        }

        /*
         * Clear Qipd Channel info from controls.
         */
        private void ClearQipdChannelControls()
        {
            //clear data
            textBoxQipdCh.Text = "";
            textBoxQipdChName.Text = "";
            textBoxQipdProg.Text = "";
            textBoxQipdIpAddr.Text = "";
            textBoxQipdPort.Text = "";
        }

        /// <summary>
        /// MouseUp fires only on user clicks, so changing the radio buttons in code does not refill
        /// the list. Each handler refills only when its own button ends up checked.
        /// </summary>
        private void radioBtnQipd_MouseUp(object sender, MouseEventArgs e)
        {
            if (radioBtnQipd.Checked)
            {
                FillQipdChMap();
            }
        }

        private void radioBtnQipdFile_MouseUp(object sender, MouseEventArgs e)
        {
            if (radioBtnQipdFile.Checked)
            {
                FillQipdChMap();
            }
        }

        /*
         * Select existing file to hold channels, or create a new file.
         */
        private void buttonQipdCreateFile_Click(object sender, EventArgs e)
        {
            // Confirmation is asked only when the list view holds channels. An empty list writes
            // an empty file without asking.
            if (listViewChMap.Items.Count > 0)
            {
                if (MessageBox.Show("The Channels listed in the Channel List will be written to the file you select. Continue?", Application.ProductName,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;
            }

            try
            {
                // The dialog starts in the IP SDI 4I pack folder when that unit tab is active,
                // otherwise in the QIPD pack folder.
                int tabIndex = tabControlUnits.SelectedIndex;
                string folder = m_directories.GetDir(DirType.QIPD_PACK);
                if (tabIndex == (int)UnitTab.IP_SDI_4I)
                    folder = m_directories.GetDir(DirType.IP_SDI_4I_PACK);
                saveFileDialog1.InitialDirectory = folder;
                saveFileDialog1.FileName = string.Empty;
                saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                saveFileDialog1.FilterIndex = 1;
                saveFileDialog1.RestoreDirectory = true;
                saveFileDialog1.Title = "Create Channel List File";
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // The chosen file becomes the new file map and file mode is selected. The
                    // current list view contents are copied into the map and written, overwriting
                    // the file.
                    m_qipdFileChMap = new QipdChannelMap();
                    m_qipdFileChMap.FilePath = saveFileDialog1.FileName;
                    labelQipdFile.Text = saveFileDialog1.FileName;
                    radioBtnQipdFile.Checked = true;
                    radioBtnQipd.Checked = false;
                    m_qipdFileChMap.ExtractListView(listViewChMap);
                    m_qipdFileChMap.WriteToFile();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Application.ProductName, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /*
         * Select existing file to get channels.
         */
        private void buttonQipdGetFile_Click(object sender, EventArgs e)
        {
            try
            {
                int tabIndex = tabControlUnits.SelectedIndex;
                string folder = m_directories.GetDir(DirType.QIPD_PACK);
                if (tabIndex == (int)UnitTab.IP_SDI_4I)
                    folder = m_directories.GetDir(DirType.IP_SDI_4I_PACK);
                openFileDialog1.InitialDirectory = folder;
                openFileDialog1.FileName = string.Empty;
                openFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.RestoreDirectory = true;
                openFileDialog1.Title = "Get Channel List File";
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // A new map reads the chosen file and replaces the list view contents; errors
                    // go to the catch below.
                    m_qipdFileChMap = new QipdChannelMap();
                    m_qipdFileChMap.FilePath = openFileDialog1.FileName;
                    labelQipdFile.Text = openFileDialog1.FileName;
                    radioBtnQipdFile.Checked = true;
                    radioBtnQipd.Checked = false;
                    m_qipdFileChMap.ReadFromFile();
                    m_qipdFileChMap.FillListView(listViewChMap);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), Application.ProductName, MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /*
         * Send the channel map data to the QIP-Ds that are checked.
         */
        private void buttonQipdSend_Click(object sender, EventArgs e)
        {
            // As with the channel map combo box, the unit list follows the active tab.
            int tabIndex = tabControlUnits.SelectedIndex;
            ListView list = listViewQipd;
            if (tabIndex == (int)UnitTab.IP_SDI_4I)
                list = listViewIPSDI4i;
            var items = list.CheckedItems;

            if (items.Count == 0)
            {  // there is only 1 item, select it
                if (list.Items.Count == 1)
                {
                    list.Items[0].Checked = true;
                    items = list.CheckedItems;
                }
                else
                {
                    MessageBox.Show("Please select one or more devices to update", Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
               
            }

            // Internet mode needs an adapter because BeginQipdSend passes its IP address to the
            // terminal manager.
            if (radioBtnInternet.Checked && m_currentAdapter == null)
            {
                MessageBox.Show("No Internet access available.", Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // The checked items are copied into the shared array, so later changes to the checks
            // do not alter the run. m_currentUpdate indexes the next unit to start.
            m_updateArray = new ListViewItem[items.Count];
            items.CopyTo(m_updateArray, 0);
            m_currentUpdate = 0;

            //store channel map for simple reference when going through array
            m_currentChMap = new QipdChannelMap();
            m_currentChMap.ExtractListView(listViewChMap);

            ClearQipdChMapControls(false);

            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.QIPD_CH_MAP, false);

            // This call starts only the first unit; DoQipdSend resets that unit's cache and then
            // starts the next one.
            BeginQipdSend();
        }

        /*
         * Begin put of channel map to next QIP-D.
         */
        private bool BeginQipdSend()
        {
            // The run ends when the array is null or the index has passed its end: the index is
            // reset to -1, the array and shared map are cleared, and true is returned. Otherwise
            // one unit is started and false is returned.
            bool done = false;
            if ((m_updateArray == null) || ((m_updateArray != null) && (m_currentUpdate >= m_updateArray.Length)))
            {
                m_currentUpdate = -1;
                m_updateArray = null;
                m_currentChMap = null;
                done = true;
            }
            else if (m_updateArray != null)
            {
                // The post-increment leaves m_currentUpdate pointing past the started unit. After
                // item 0 starts it is 1, which DoQipdSend uses to find that unit again.
                ListViewItem item = m_updateArray[m_currentUpdate++];
                if (item != null)
                {
                    UnitInfo unit = (UnitInfo)item.Tag;
                    // Every unit in the run is given the same map object, so all of them receive
                    // identical channels.
                    unit.ChannelMap = m_currentChMap;

                    //connection is terminated after use
                    if (radioBtnInternet.Checked)
                        m_termMgr.Start(TermSequence.SEND_CH_MAP, m_currentAdapter.IpAddress, unit);
                    else
                        m_serialMgr.Start(SerialSequence.SEND_CH_MAP, unit, null);
                }
                else
                {
                    // A null entry ends the run the same way as reaching the end of the array.
                    m_currentUpdate = -1;
                    m_updateArray = null;
                    m_currentChMap = null;
                    done = true;
                }
            }
            return done;
        }

        /*
         * Reset cached channel map for the QIP-D that was just updated, then start the next one.
         */
        private bool DoQipdSend()
        {
            // m_currentUpdate was already advanced, so index is the unit just sent: a value of 2
            // gives index 1. The bounds check skips the reset when no run is active, because the
            // index is then -1 and index becomes -2.
            int index = m_currentUpdate - 1;
            if (m_updateArray != null && (index > -1) && index < m_updateArray.Length)
            {
                ListViewItem item = m_updateArray[index];
                UnitInfo unit = (item != null) ? (UnitInfo)item.Tag : null;
                if (unit != null)
                {
                    // Every UnitInfo found for the unit's MAC drops its cached map, so the next
                    // FillQipdChMap queries the device for its new channels. The second argument
                    // makes the search use serial units when Internet mode is off.
                    List<UnitInfo> units = FindUnitInfo(unit.MacString(), !radioBtnInternet.Checked);
                    foreach (UnitInfo info in units)
                        info.ChannelMap = null;
                }

            }

            return BeginQipdSend();
        }

        /*
         * Start Qmod update.
         */
        private void buttonStartUpdate_Click(object sender, EventArgs e)
        {
            // This path always starts the terminal and TFTP managers, so an adapter is required
            // regardless of the connection radio buttons.
            if (m_currentAdapter == null)
            {
                MessageBox.Show("No Internet access available.", Application.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // An empty version box means no firmware versions are listed for the chosen folder.
            if (comboBoxQmodVer.Items.Count == 0)
            {
                            MessageBox.Show("Please select a directory with QMOD/QIP firmware.", Application.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            var items = listViewQmods.CheckedItems;

            if (items.Count == 0)
            {  // there is only 1 item, select it
                if (listViewQmods.Items.Count == 1)
                {
                    listViewQmods.Items[0].Checked = true;
                    items = listViewQmods.CheckedItems;
                }
                else
                {
                    MessageBox.Show("Please select one or more devices to update", Application.ProductName,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

            }
            // Status columns and the progress bar are cleared before the run.
            ClearListViewStatus(DeviceType.QMOD);
            ClearProgressBar(TkCtrlId.PB_QMOD_UPDATE);

            m_updateArray = new ListViewItem[items.Count];
            items.CopyTo(m_updateArray, 0);

            // A refused backward update, or a config that was not read, drops the array and
            // returns before m_currentUpdate is set or any control is disabled.
            if (!CheckUpdateArrayVersions())
            {
                m_updateArray = null;
                return;
            }

            m_currentUpdate = 0;

            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.QMOD_UPDATE, false);
            // The Skip button is enabled while the other controls are disabled, so the run can
            // still be cancelled.
            buttonSkipUpdate.Enabled = true;

            labelTftpDir.Text = m_directories.GetDir(DirType.QMOD_PACK);
            // The TFTP server is started on the adapter's address, serving the QMOD pack folder
            // also shown in labelTftpDir, before the first unit is told to update.
            m_tftpMgr.Start(m_currentAdapter.IpAddress, m_directories.GetDir(DirType.QMOD_PACK));
            m_tftpMgr.WriteTftpMsg("TFTP transfer of QMOD updates from PC to QMOD");

            DoUpdate();
        }

        /*
         * Confirm that any back version updates are allowed
         */
        private bool CheckUpdateArrayVersions()
        {
            // Without a read config there is no target version, so the check fails without showing
            // a message.
            if (m_qmodConfig == null || !m_qmodConfig.IsRead)
                return false;

            bool ok = true;
            // Each unit's Version1 is compared with the config's image version to detect an update
            // to an older image.
            TriPartVersion qmodVersion = new TriPartVersion(m_qmodConfig.ImageVersion());

            // check for backwards update
            foreach (ListViewItem item in m_updateArray)
            {
                UnitInfo unit = (UnitInfo)item.Tag;
                // The flag is reset first so it reflects only this run, and it becomes true only
                // when the user accepts the older target. Cancel stops at that unit, leaving the
                // flags of later units unchanged.
                unit.QmodBackwardUpdate = false;
                TriPartVersion unitVersion = new TriPartVersion(unit.Version1);
                if (unitVersion.GreaterThan(qmodVersion))
                {
                    string msg = $"Version of {unit.Version1} for {unit.Name} is greater than Update Version of {m_qmodConfig.ImageVersion()}. WATCH UPDATE CLOSELY.";
                    if (MessageBox.Show(msg, Application.ProductName,
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    {
                        ok = false;
                        break;
                    }    
                    else
                        unit.QmodBackwardUpdate = true;
                }    
            }
            return ok;
        }

        /*
         * Begin next Qmod update.
         */
        private bool DoUpdate()
        {
            bool done = false;
            // Uses the same end test as BeginQipdSend, but there is no channel map to clear.
            if ((m_updateArray == null) || ((m_updateArray != null) && (m_currentUpdate >= m_updateArray.Length)))
            {
                m_currentUpdate = -1;
                m_updateArray = null;
                done = true;
            }
            else if (m_updateArray != null)
            {
                string[] parms = new string[1];
                parms[0] = (m_currentUpdate == 0) ? "T" : "F";  //do flash reset on first unit

                // The flash-reset flag was chosen before this post-increment, so only the unit at
                // index 0 gets T and every later unit gets F.
                ListViewItem item = m_updateArray[m_currentUpdate++];
                if (item != null)
                {
                    UnitInfo unit = (UnitInfo)item.Tag;

                    //connection is terminated after use
                    m_termMgr.Start(TermSequence.DO_UPDATE, m_currentAdapter.IpAddress, unit, parms);

                    // The row is marked Running in yellow once its sequence has been started.
                    item.SubItems[(int)DevStatusIndex.STATUS].Text = "Running";
                    item.SubItems[(int)DevStatusIndex.STATUS].BackColor = Color.Yellow;
                }
                else
                {
                    m_currentUpdate = -1;
                    m_updateArray = null;
                    done = true;
                }
            }
            return done;
        }

        /*
         * Skip the update.
         */
        private void buttonSkipUpdate_Click(object sender, EventArgs e)
        {
            // The status text only announces the stop; the terminal manager is asked to cancel the
            // DO_UPDATE sequence.
            AppendTextBox(TkCtrlId.TB_STATUS, "Update stopping. Please wait...\r\n");
            m_termMgr.Cancel(TermSequence.DO_UPDATE);
        }
    }
}
