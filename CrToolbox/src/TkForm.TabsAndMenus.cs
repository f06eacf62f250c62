/*
 * Runs the main form's connection, tab and menu handlers. The connection radio buttons and the
 * adapter combo box pick how devices are reached. Changing to a LAN adapter disables the UI and
 * starts a new device search. Selecting a unit tab rebuilds the action tabs from the cached
 * m_tabPages through SetActionTabPages, refills the device list and loads that unit's firmware
 * pack and version combo boxes. Menu items start the server lookups, the internal-server mode,
 * registration and the self-update. The self-update cancels transfers, clears temporary downloads
 * and then holds a modal wait dialog. That dialog stays open until CloseWaitDialog is called,
 * possibly from a worker thread.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace NorteRex
{
    public partial class TkForm : Form
    {
        // Page of tabControlUnits
        public enum UnitTab : int
        {
            /// <summary>
            /// Each value equals the index of its page in tabControlUnits, so
            /// tabControlUnits.SelectedIndex is cast straight to and from this enum; reordering the
            /// pages or values breaks that mapping.
            /// </summary>
            QMOD = 0,
            ATSC_4K = 1,
            ATSC_SDI_4I = 2,
            ATSC_MINI = 3,
            TUNER = 4,
            DXL = 5,
            QIPD = 6,
            IP_SDI_4I = 7,
            ICC1TC = 8,
            DX = 9,
            SERVER = 10
        };

        /// <summary>
        /// Every action tab page, indexed by ActionTab; SetActionTabPages re-adds these same
        /// objects, so a page keeps its controls and state while it is out of tabControlActions.
        /// </summary>
        private Control[] m_tabPages;
        /// <summary>
        /// Its Enabled state decides whether tabControlActions may change its selected page (see
        /// tabControlActions_Selecting).
        /// </summary>
        private Control m_enableActions;
        /// <summary>
        /// Its Enabled state decides whether tabControlUnits may change its page; the handlers here
        /// disable it before each device search or download.
        /// </summary>
        private Control m_enableUnits;
        /// <summary>
        /// tabControlUnits_SelectedIndexChanged and tabControlActions_SelectedIndexChanged each use
        /// this to pick the page; -1 means no selection has been made yet.
        /// </summary>
        private TermThreadMgr m_termMgr;
        private SftpThreadMgr m_sftpMgr;
        private LanInfo m_lanInfo;
        /// <summary>
        /// Adapter used for the device search; stays null when no network adapter was found, and
        /// the adapter handlers check for that before they do anything.
        /// </summary>
        private AdapterInfo m_currentAdapter;
        private BaudRates m_baudRates;

        /// <summary>
        /// Set on every index change of comboBoxAdapter; -1 until the first selection.
        /// </summary>
        int m_prevAdapterIndex = -1;
        /// <summary>
        /// Set by ShowWaitDialog and cleared by CloseWaitDialog, so a null value means no wait
        /// dialog is open.
        /// </summary>
        private Form m_waitDialog;
        private VersionInfo m_verInfo;
        private InternalSettings m_internalSettings;
        private UserAddresses m_userAddresses;
        /// <summary>
        /// Static so the static GetDir can reach it; it must be assigned before GetDir or any tab
        /// handler that reads directories runs.
        /// </summary>
        private static TkDir m_directories;
        private SerialThreadMgr m_serialMgr;
        private Tftpd32Mgr m_tftpMgr;
        private System.ServiceProcess.ServiceController m_tftpdService;
        private ManualsInfo m_manualsInfo;
        private Control m_enableListViewManuals;
        /// <summary>
        /// The baud rate check boxes, one per rate, whose Text is the numeric rate parsed in
        /// checkBoxBaudRate_MouseUp.
        /// </summary>
        private System.Collections.Generic.List<CheckBox> m_baudRateCheckBoxes;
        private TermThread m_tcpUpdate;
        private AppBlSerialUpdate m_serialUpdate;
        /// <summary>
        /// Cancel flag for a running update; it is only declared here and is read and written
        /// elsewhere in TkForm.
        /// </summary>
        private bool m_updateCancel;
        private ListViewItem[] m_updateArray;
        /// <summary>
        /// Two channel maps for QIPD units, one called current and one called file; this code only
        /// declares them.
        /// </summary>
        private QipdChannelMap m_currentChMap;
        private QipdChannelMap m_qipdFileChMap;

        // Column header of the address column, labelLocalAddr without an adapter, labelWarnings.
        private const string IP_ADDR_HEADER = "IP Address";
        private const string COM_PORT_HEADER = "COM Port / Baud";
        private const string IP_NO_CONNECTION = "No connection";
        private const string SEARCH_IN_PROGRESS = "Searching for devices...";
        private const string LOOKING_UP_VERSIONS = "Looking up versions on the server...";
        private RadioButton radioBtnUsb;
        private RadioButton radioBtnEthernet;
        private Button buttonRefresh;
        private ComboBox comboBoxAdapter;
        private Label labelLocalAddr;
        private TabControl tabControlUnits;
        private ToolStripMenuItem updateToolStripMenuItem;
        private RadioButton radioBtnSerial;
        private RadioButton radioBtnInternet;
        private TextBox textBoxComPorts;
        private Panel panelIp;
        private Panel panelSerial;
        private ToolStripMenuItem internalToolStripMenuItem;
        private ComboBox comboBoxUserIps;
        private TabControl tabControlActions;
        private TextBox textBoxTftp;
        private RichTextBox richTextBoxUpdateHD;
        private Label labelQipdAdvUpdateDir;
        private Label labelQipdUpdateDir;
        private Button buttonQipdDownload;
        private Label labelQipdUpdateWarning;
        private Label labelTCUpdateDir;
        private Button buttonTCDownload;

        /// <summary>
        /// Asks the server for three lists: firmware packs, software and manuals. The request only
        /// goes out when a default network adapter exists; otherwise an information box is shown
        /// and nothing is requested.
        /// </summary>
        private void RefreshVersions()
        {
            // Check for a current Internet connection.
            if ( m_lanInfo.GetDefaultAdapter() != null )
            {
                // The manager is created lazily once, so SftpCmdFinished is attached only one
                // time; creating a new manager per call would attach extra handlers.
                if (m_sftpMgr == null)
                {
                    m_sftpMgr = new SftpThreadMgr();
                    m_sftpMgr.CmdFinished += new EventHandler(SftpCmdFinished);
                }

                // Download controls are disabled before the three requests are queued, so no
                // download can start while the lists are being fetched.
                EnableAllDownloadControls(false);
                m_sftpMgr.ExecuteDownloadFilesList(DlFilesType.FW_PACK);
                m_sftpMgr.ExecuteDownloadFilesList(DlFilesType.SOFTWARE);
                m_sftpMgr.ExecuteDownloadFilesList(DlFilesType.MANUALS);
            }
            else
            {
                MessageBox.Show("There is no Internet connection.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Runs only when the user commits a choice. It switches the device search to the chosen
        /// adapter and updates the radio buttons and local address label to match.
        /// </summary>
        private void comboBoxAdapter_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // A null current adapter means no network adapter was ever found, so the combo box has
            // nothing meaningful to act on.
            if (m_currentAdapter == null)
            {
                MessageBox.Show("No Internet network adapters are available.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The visible line text is the key that LanInfo uses to look the adapter up; an
            // unknown line yields null and the handler does nothing.
            string lineText = (string)comboBoxAdapter.Items[comboBoxAdapter.SelectedIndex];
            AdapterInfo adapterInfo = m_lanInfo.GetAdapterInfo(lineText);
            if (adapterInfo != null)
            {
                m_currentAdapter = adapterInfo;
                // A USB adapter becomes the current adapter but is never stored as the default;
                // RefreshVersions and radioBtnEthernet_MouseUp rely on the default being a LAN
                // adapter.
                if (!adapterInfo.IsUsb)
                {
                    m_lanInfo.SetDefaultAdapter(adapterInfo);
                }

                if (adapterInfo.IsUsb)
                {
                    radioBtnUsb.Checked = true;
                }
                else
                {
                    radioBtnEthernet.Checked = true;
                }

                // The label keeps its previous text when the adapter has no IP address.
                if (adapterInfo.IpAddress != null)
                {
                    labelLocalAddr.Text = adapterInfo.IpAddress.ToString();
                }

                // The tuner tab cannot stay selected over USB, so the view falls back to the QMOD
                // unit and its action pages.
                if (adapterInfo.IsUsb && tabControlUnits.SelectedIndex == (int)TkForm.UnitTab.TUNER)
                {
                    tabControlUnits.SelectedIndex = (int)TkForm.UnitTab.QMOD;
                    SetActionTabPages(UnitTab.QMOD);
                }

                // The UI is disabled before FindInternetDevices, so the user cannot act on the old
                // device list while the search runs.
                EnableControl(m_enableUnits, false);
                EnableMenuItems(false);
                EnableAllConnectControls(false);
                EnableCurrentActionTab(false);
                FindInternetDevices();
            }
        }

        /// <summary>
        /// Fires for both user and code changes of the selection, unlike SelectionChangeCommitted
        /// above.
        /// </summary>
        private void comboBoxAdapter_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_prevAdapterIndex = comboBoxAdapter.SelectedIndex;
        }

        /// <summary>
        /// Switches back to the default LAN adapter after USB was in use. Nothing happens when no
        /// adapter was ever found.
        /// </summary>
        private void radioBtnEthernet_MouseUp(object sender, MouseEventArgs e)
        {
            if (radioBtnEthernet.Checked && m_currentAdapter != null)
            {
                // Choosing Ethernet implies an IP connection, so serial mode is left first.
                if (radioBtnSerial.Checked)
                    radioBtnInternet.Checked = true;

                // Make sure the default adapter is defined.
                m_currentAdapter = m_lanInfo.GetDefaultAdapter();
                // Without a default LAN adapter there is nothing to search, so the UI is left as
                // it was.
                if (m_currentAdapter == null)
                    return;

                EnableControl(m_enableUnits, false);
                EnableMenuItems(false);
                EnableAllConnectControls(false);
                EnableCurrentActionTab(false);

                // The adapter list is refilled before the search starts, so the combo box shows
                // the current adapters.
                FillComboBoxAdapter();
                FindInternetDevices();
            }
        }

        /// <summary>
        /// Switches the device search to the USB network adapter and moves to the QMOD unit tab.
        /// </summary>
        private void radioBtnUsb_MouseUp(object sender, MouseEventArgs e)
        {
            if (radioBtnUsb.Checked)
            {
                if (radioBtnSerial.Checked)
                    radioBtnInternet.Checked = true;

                // GetUsbAdapter returning null means no USB network adapter is present.
                m_currentAdapter = m_lanInfo.GetUsbAdapter();
                if (m_currentAdapter == null)
                {
                    // radioBtnUsb is still checked at this point, so Ethernet is checked here; the
                    // radio group then unchecks USB again.
                    radioBtnEthernet.Checked = radioBtnUsb.Checked;
                    MessageBox.Show("USB connection not found.\r\nMake sure your PC is connected to the internet\r\nand allow a few minutes to install the drivers.\r\n", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The QMOD tab is forced for USB, matching the USB fallback in
                // comboBoxAdapter_SelectionChangeCommitted.
                if (tabControlUnits.SelectedIndex != (int)TkForm.UnitTab.QMOD)
                {
                    tabControlUnits.SelectedIndex = (int)TkForm.UnitTab.QMOD;
                    SetActionTabPages(UnitTab.QMOD);
                }

                EnableControl(m_enableUnits, false);
                EnableMenuItems(false);
                EnableAllConnectControls(false);
                EnableCurrentActionTab(false);
                FillComboBoxAdapter();
                FindInternetDevices();
            }
        }

        /// <summary>
        /// Serial mode leaves the QMOD tab for ATSC_4K, because the QMOD tab switches back to
        /// Internet mode when selected (see tabControlUnits_SelectedIndexChanged).
        /// </summary>
        private void radioBtnSerial_MouseUp(object sender, MouseEventArgs e)
        {
            if (tabControlUnits.SelectedIndex == (int)TkForm.UnitTab.QMOD)
            {
                tabControlUnits.SelectedIndex = (int)TkForm.UnitTab.ATSC_4K;
                SetActionTabPages(UnitTab.ATSC_4K);
            }
            // The device list is refilled for the new connection type.
            FillListView();
        }

        private void radioBtnInternet_MouseUp(object sender, MouseEventArgs e)
        {
            FillListView();
        }

        /// <summary>
        /// Highlights the IP panel while Internet is checked and hides the QIPD update warning; the
        /// serial handler below does the reverse, so the warning is visible only in serial mode.
        /// </summary>
        private void radioBtnInternet_CheckedChanged(object sender, EventArgs e)
        {
            HighlightPanel(panelIp, radioBtnInternet.Checked);
            labelQipdUpdateWarning.Visible = !radioBtnInternet.Checked;
        }

        private void radioBtnSerial_CheckedChanged(object sender, EventArgs e)
        {
            HighlightPanel(panelSerial, radioBtnSerial.Checked);
            labelQipdUpdateWarning.Visible = radioBtnSerial.Checked;
        }

        /// <summary>
        /// Prepares the newly selected unit tab. It sets its action pages, refills the device list
        /// and resets that unit's update controls. The firmware-pack units also reload their pack
        /// and version combo boxes and their directory labels.
        /// </summary>
        private void tabControlUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clear the status text for all units.
            ClearListViewStatus(DeviceType.QMOD);

            // The index maps directly onto UnitTab, as kept by the enum's values.
            int index = tabControlUnits.SelectedIndex;
            // The tuner, DXL and QMOD tabs return early; the other branches end the method anyway,
            // so the returns only mark those cases as finished.
            if (index == (int)TkForm.UnitTab.TUNER)
            {
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearTunerFwPackControls();
                return;
            }
            else if (index == (int)TkForm.UnitTab.DXL)
            {
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearDxlUpdateControls();
                return;
            }
            else if (index == (int)TkForm.UnitTab.QIPD)
            {
                // Set the action tabs
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearTbDecUpdateControls();

                // Fill the combo boxes
                FillComboBoxQipdPack(FwPack.QIPD_DEC);
                SelectComboBoxQipdPack(FwPack.QIPD_DEC);

                FillVerComboBoxes(DirType.QIPD_PACK);
                SelectComboBoxVer(DirType.QIPD_PACK);

                // The basic and advanced update pages show the same QIPD pack directory.
                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.QIPD_PACK);
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.QIPD_PACK);

                // SetTbDecDownload is called only when the download button is enabled.
                if (buttonQipdDownload.Enabled )
                {
                    SetTbDecDownload(FwPack.QIPD_DEC);
                }
            }
            else if (index == (int)TkForm.UnitTab.QMOD)
            {
                // Selecting QMOD forces Internet mode; that raises
                // radioBtnInternet_CheckedChanged, which updates the highlight and the warning
                // label.
                if ( !radioBtnInternet.Checked )
                {
                    radioBtnInternet.Checked = true;
                }
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearQmodUpdateControls();
                return;
            }
            else if (index == (int)TkForm.UnitTab.SERVER)
            {
                // The server tab only swaps in its action pages; it has no device list or update
                // controls to reset.
                SetActionTabPages((UnitTab)index);
            }
            else if (index == (int)TkForm.UnitTab.ATSC_4K)
            {
                // Set the action tabs
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearTbDecUpdateControls();

                // Fill the combo boxes
                FillComboBoxQipdPack(FwPack.ATSC_4K_DEC);
                SelectComboBoxQipdPack(FwPack.ATSC_4K_DEC);

                FillVerComboBoxes(DirType.ATSC_4K_PACK);
                SelectComboBoxVer(DirType.ATSC_4K_PACK);

                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.ATSC_4K_PACK);
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.ATSC_4K_PACK);

                if (buttonQipdDownload.Enabled)
                {
                    SetTbDecDownload(FwPack.ATSC_4K_DEC);
                }
            }
            else if (index == (int)TkForm.UnitTab.ATSC_SDI_4I)
            {
                // Set the action tabs
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearTbDecUpdateControls();

                // Fill the combo boxes
                FillComboBoxQipdPack(FwPack.ATSC_SDI_4I);
                SelectComboBoxQipdPack(FwPack.ATSC_SDI_4I);

                FillVerComboBoxes(DirType.ATSC_SDI_4I_PACK);
                SelectComboBoxVer(DirType.ATSC_SDI_4I_PACK);

                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.ATSC_SDI_4I_PACK);
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.ATSC_SDI_4I_PACK);

                if (buttonQipdDownload.Enabled)
                {
                    SetTbDecDownload(FwPack.ATSC_SDI_4I);
                }
            }
            else if (index == (int)TkForm.UnitTab.DX)
            {
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearManualsControls();
                FillListViewManuals();
            }
            else if (index == (int)TkForm.UnitTab.IP_SDI_4I)
            {
                // Set the action tabs
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearTbDecUpdateControls();

                // Fill the combo boxes
                FillComboBoxQipdPack(FwPack.IP_SDI_4I);
                SelectComboBoxQipdPack(FwPack.IP_SDI_4I);

                FillVerComboBoxes(DirType.IP_SDI_4I_PACK);
                SelectComboBoxVer(DirType.IP_SDI_4I_PACK);

                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.IP_SDI_4I_PACK);
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.IP_SDI_4I_PACK);

                if (buttonQipdDownload.Enabled)
                {
                    SetTbDecDownload(FwPack.IP_SDI_4I);
                }
            }
            else if (index == (int)TkForm.UnitTab.ICC1TC)
            {
                // Set the action tabs
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearTbTCUpdateControls();

                // Fill the combo boxes
                FillComboBoxQipdPack(FwPack.ICC1TC);

                FillVerComboBoxes(DirType.ICC1TC_PACK);
                SelectComboBoxVer(DirType.ICC1TC_PACK);

                this.labelTCUpdateDir.Text = m_directories.GetDir(DirType.ICC1TC_PACK);

                if (buttonTCDownload.Enabled)
                {
                    SetTbDecDownload(FwPack.ICC1TC);
                }
            }
            else if (index == (int)TkForm.UnitTab.ATSC_MINI)
            {
                // Set the action tabs
                SetActionTabPages((UnitTab)index);
                FillListView();
                ClearTbDecUpdateControls();

                // Fill the combo boxes
                FillComboBoxQipdPack(FwPack.ATSC_MINI);
                SelectComboBoxQipdPack(FwPack.ATSC_MINI);

                FillVerComboBoxes(DirType.ATSC_MINI_PACK);
                SelectComboBoxVer(DirType.ATSC_MINI_PACK);

                this.labelQipdUpdateDir.Text = m_directories.GetDir(DirType.ATSC_MINI_PACK);
                this.labelQipdAdvUpdateDir.Text = m_directories.GetDir(DirType.ATSC_MINI_PACK);

                if (buttonQipdDownload.Enabled)
                {
                    SetTbDecDownload(FwPack.ATSC_MINI);
                }
            }
        }

        /// <summary>
        /// Cancels any unit tab change while m_enableUnits is disabled, so the unit cannot change
        /// during a search or download.
        /// </summary>
        private void tabControlUnits_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (m_enableUnits.Enabled == false)
                e.Cancel = true;
        }

        private void tabControlActions_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Don't allow invisible tabs to be selected (used to prevent tabs from being selected when
            // a serial connection is open to a device not associated with the selected tab)
            if (m_enableActions.Enabled == false)
                e.Cancel = true;
        }


        /// <summary>
        /// Resets the controls of the page just selected. A null SelectedTab happens while
        /// SetActionTabPages sets SelectedIndex to -1.
        /// </summary>
        private void tabControlActions_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabPage currentTab = tabControlActions.SelectedTab;
            if (currentTab == null)
                return;

            // Assure any unsaved text in the command tab is lost.
            if (currentTab == m_tabPages[(int)ActionTab.COMMAND])
                SetTextBox(TkCtrlId.TB_CMD, ">");

            // Pages are matched by reference against m_tabPages. The SERVER and APP_BL_RECOMMEND
            // pages match no branch and keep their contents.
            if (currentTab == m_tabPages[(int)ActionTab.QMOD_UPDATE])
            {
                ClearQmodUpdateControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.QMOD_DEBUG])
            {
                ClearQmodDebugControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.QMOD_ADVANCED])
            {
                ClearQmodAdvancedControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.TUNER_FW_PACK])
            {
                ClearTunerFwPackControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.DXL_UPDATE])
            {
                ClearDxlUpdateControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.TB_DEC_ADV_UPDATE])
            {
                ClearAppBlUpdateControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.QIPD_CH_MAP])
            {
                // The true argument is passed through to ClearQipdChMapControls.
                ClearQipdChMapControls(true);
            }
            else if (currentTab == m_tabPages[(int)ActionTab.DRIVER])
            {
                ClearDriverControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.TB_DEC_UPDATE])
            {
                ClearTbDecUpdateControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.TC_UPDATE])
            {
                ClearTbTCUpdateControls();
            }
            else if (currentTab == m_tabPages[(int)ActionTab.MANUALS])
            {
                ClearManualsControls();
                FillListViewManuals();
            }
        }

        /// <summary>
        /// Both ATSC radio buttons show the same instruction text when clicked into the checked
        /// state.
        /// </summary>
        private void radioBtnAtscPlus_Click(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
            {
                this.richTextBoxUpdateHD.Text = "Refer to instructions in the firmware download or manuals folder.";
            }
        }

        private void radioBtnAtscFour_Click(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
            {
                this.richTextBoxUpdateHD.Text = "Refer to instructions in the firmware download or manuals folder.";
            }
        }

        /// <summary>
        /// Adds or removes a baud rate from the saved list when its check box is clicked. The
        /// change is written at once, and the last checked rate cannot be unchecked.
        /// </summary>
        private void checkBoxBaudRate_MouseUp(object sender, MouseEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            if (cb == null)
                return;

            // The check box text is the rate itself, for example "115200"; only positive rates are
            // acted on.
            int baudRate = Int32.Parse(cb.Text);
            if (baudRate > 0)
            {
                // Checked is treated as the new state here, after the click has toggled the box.
                if (cb.Checked == true)
                {
                    m_baudRates.Add(baudRate);
                    m_baudRates.Write();
                }
                else
                {
                    // When unchecking would leave fewer than one rate, the box is checked again
                    // and the saved list is left as it was.
                    if (BaudRateCheckedCt() < 1)
                    {
                        cb.Checked = true;
                        MessageBox.Show("At least one baud rate must be selected.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        m_baudRates.Remove(baudRate);
                        m_baudRates.Write();
                    }
                }
            }
        }

        /// <summary>
        /// Looks for an installed driver package by name prefix in the Windows driver store.
        /// </summary>
        private bool UsbDriverInstalled(string driverFile)
        {
            string WindowFolderName = "DriverStore\\FileRepository\\";
            // The lower-cased name plus "*" becomes the search pattern, so "Foo.inf" matches
            // "foo.inf_amd64_..." folders and files.
            driverFile = driverFile.ToLower() + "*";

            // With a system directory on C:, the search path becomes
            // C:\Windows\System32\DriverStore\FileRepository\.
            string root = Path.GetPathRoot(Environment.SystemDirectory);
            string path = Path.Combine(root, "Windows\\System32\\" + WindowFolderName);
            return (Directory.GetFileSystemEntries(path, driverFile).Length != 0);
        }

        /// <summary>
        /// Keeps TabStop false whenever it changes; a WinForms radio button turns TabStop on when
        /// it becomes checked.
        /// </summary>
        private void radioBtn_TabStopChanged(object sender, System.EventArgs e)
        {
            ((RadioButton)sender).TabStop = false;
        }

        /// <summary>
        /// Lets the user type an address, saves it to the user address list and then pings the
        /// stored addresses to refresh the device list.
        /// </summary>
        private void buttonAddIp_Click(object sender, System.EventArgs e)
        {
            UserAddrDialog userAddrDialog = new UserAddrDialog();
            string ipAddr = String.Empty;
            // The dialog is prefilled with the selected entry, or left empty when nothing is
            // selected.
            if (comboBoxUserIps.SelectedItem != null)
            {
                ipAddr = comboBoxUserIps.SelectedItem.ToString();
            }
            userAddrDialog.SetOtherLine(ipAddr);

            // The dialog is disposed on both paths. A cancelled dialog ends the handler without
            // saving or pinging.
            if (userAddrDialog.ShowDialog(this) == DialogResult.OK)
            {
                ipAddr = userAddrDialog.OtherLine;
                m_userAddresses.AddToComboBox(comboBoxUserIps, ipAddr);
                m_userAddresses.Write();
                userAddrDialog.Dispose();
            }
            else
            {
                userAddrDialog.Dispose();
                return;
            }

            // No unit ping required for USB, nor possible without an adapter.
            if (m_currentAdapter != null && !m_currentAdapter.IsUsb)
            {
                if (m_userAddresses.PingAddresses() == false)
                {
                    MessageBox.Show("Error pinging typed-in addresses", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // Waits up to 100 × 50 ms, about 5 seconds, for the pings. DoEvents keeps the form
                // painting and responding in the meantime.
                for (int i = 0; i < 100; i++)
                {
                    if (m_userAddresses.PingFinished())
                        break;
                    System.Threading.Thread.Sleep(50);
                    Application.DoEvents();
                }
                // Unit info is read after the wait even when the pings have not all finished.
                m_userAddresses.GetUnitInfo();
                FillListView();
            }
        }

        /// <summary>
        /// Removes an address through RemoveFromComboBox, saves the list and pings the remaining
        /// addresses the same way buttonAddIp_Click does.
        /// </summary>
        private void buttonRemoveIp_Click(object sender, System.EventArgs e)
        {
            m_userAddresses.RemoveFromComboBox(comboBoxUserIps);
            m_userAddresses.Write();

            // No unit ping required for USB, nor possible without an adapter.
            if (m_currentAdapter != null && !m_currentAdapter.IsUsb)
            {
                if (m_userAddresses.PingAddresses() == false)
                {
                    MessageBox.Show("Error pinging typed-in addresses", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                for (int i = 0; i < 100; i++)
                {
                    if (m_userAddresses.PingFinished())
                        break;
                    System.Threading.Thread.Sleep(50);
                    Application.DoEvents();
                }
                m_userAddresses.GetUnitInfo();
                FillListView();
            }
        }

        /// <summary>
        /// Shows the About box modally and disposes it when closed.
        /// </summary>
        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            aboutBox.ShowDialog(this);
            aboutBox.Dispose();
        }


        /// <summary>
        /// Turns internal mode on or off from the menu check state. Turning it on needs an OK from
        /// InternalDialog; cancelling unchecks the item again. The version combo boxes are refilled
        /// afterwards.
        /// </summary>
        private void internalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Stays true unless the dialog is cancelled; only then is the combo box refresh below
            // skipped.
            bool changed = true;

            // Checked is read as the state the click has just set.
            if (internalToolStripMenuItem.Checked)
            {
                InternalDialog internalDialog = new InternalDialog();

                if (internalDialog.ShowDialog(this) != DialogResult.OK)
                {
                    internalToolStripMenuItem.Checked = false;
                    internalToolStripMenuItem.CheckState = CheckState.Unchecked;
                    changed = false;
                    m_internalSettings.InternalIsOn = false;
                }
                else
                {
                    m_internalSettings.InternalIsOn = true;
                }

                internalDialog.Dispose();
                // The setting is written on both paths, so a cancelled dialog also stores internal
                // mode as off.
                m_internalSettings.Write();
            }
            else
            {
                m_internalSettings.InternalIsOn = false;
                m_internalSettings.Write();
            }

            // Refresh the server combo boxes to account for the check state.
            if ( changed )
            {
                FillComboBoxVersion();
                SelectComboBoxVersion();
                FillVerComboBoxes(DirType.DXL_PACK);
                SelectComboBoxVer(DirType.DXL_PACK);

                if (tabControlUnits.SelectedIndex == (int)TkForm.UnitTab.QIPD)
                {
                    FillVerComboBoxes(DirType.QIPD_PACK);
                    SelectComboBoxVer(DirType.QIPD_PACK);
                }
                else if (tabControlUnits.SelectedIndex == (int)TkForm.UnitTab.ATSC_4K)
                {
                    FillVerComboBoxes(DirType.ATSC_4K_PACK);
                    SelectComboBoxVer(DirType.ATSC_4K_PACK);
                }
                else if (tabControlUnits.SelectedIndex == (int)TkForm.UnitTab.ATSC_SDI_4I)
                {
                    FillVerComboBoxes(DirType.ATSC_SDI_4I_PACK);
                    SelectComboBoxVer(DirType.ATSC_SDI_4I_PACK);
                }
                else if (tabControlUnits.SelectedIndex == (int)TkForm.UnitTab.IP_SDI_4I)
                {
                    FillVerComboBoxes(DirType.IP_SDI_4I_PACK);
                    SelectComboBoxVer(DirType.IP_SDI_4I_PACK);
                }
                else if (tabControlUnits.SelectedIndex == (int)TkForm.UnitTab.ICC1TC)
                {
                    FillVerComboBoxes(DirType.ICC1TC_PACK);
                    SelectComboBoxVer(DirType.ICC1TC_PACK);
                }
                else if (tabControlUnits.SelectedIndex == (int)TkForm.UnitTab.ATSC_MINI)
                {
                    FillVerComboBoxes(DirType.ATSC_MINI_PACK);
                    SelectComboBoxVer(DirType.ATSC_MINI_PACK);
                }

                // Set the downloads.
                SetDownloads(true);
            }
        }

        /// <summary>
        /// Opens the manual PDF from the executable's directory with the program Windows has
        /// registered for it.
        /// </summary>
        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            String pdfFile = Path.Combine(TkDir.GetExecutingDirectory(), "RalsaRa_PM.pdf");

            // A missing file and a failure to start the viewer are reported in separate message
            // boxes.
            try
            {
                if (File.Exists(pdfFile))
                {
                    Process.Start(pdfFile);
                }
                else
                {
                    MessageBox.Show("Could not find RalsaRa Manual: " + pdfFile, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Could not open RalsaRa Manual: " + exc.Message, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// A red menu text is the sign that a newer version is available; any other colour means
        /// the toolbox is up to date.
        /// </summary>
        private void updateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if ( updateToolStripMenuItem.ForeColor != Color.Red )
            {
                MessageBox.Show("RalsaRa is already up-to-date.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // The update only runs while buttonRefresh is enabled; otherwise the click does
                // nothing and shows no message.
                if ( buttonRefresh.Enabled )
                {
                    DialogResult result = MessageBox.Show("The latest RalsaRa will be downloaded. The current Toolbox " +
                                           "will be closed down, and the new version will be installed. Do you want to continue?",
                                           "RalsaRa", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if ( result == DialogResult.Yes )
                    {
                        DownloadToolbox();
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the newest toolbox installer from the internal or public server and blocks in
        /// a modal wait dialog until CloseWaitDialog closes it.
        /// </summary>
        public void DownloadToolbox()
        {
            // Abort any transfer threads.
            m_termMgr.Cancel(TermSequence.ANY);

            // Delete existing downloaded versions
            // Delete any .exe in the app_data folder
            string appDataTempDir = Path.Combine(GetDir(DirType.APP_DATA), "temp");
            // Earlier installers matching RalsaRa*.exe in the temp folder under APP_DATA are
            // removed first, so only the new download is left.
            DirectoryInfo di = new DirectoryInfo(appDataTempDir);
            FileInfo[] files = di.GetFiles("RalsaRa*.exe");
            if (files.Length > 0 )
            {
                foreach (FileInfo file in files)
                {
                    File.Delete(Path.Combine(appDataTempDir, file.Name));
                }
            }

            // Since a Clear is done on the downloads lists, delete any others too.
            DeleteTempZipFiles();

            // Disable the controls while downloading.
            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableCurrentActionTab(false);

            // UseInternalServerVersion decides between the internal file name with Path(true) and
            // the public file name with Path(false).
            DownloadInfo dlInfo = m_verInfo.GetDownloadInfo(FwPack.TOOLBOX);
            if (UseInternalServerVersion(FwPack.TOOLBOX))
            {
                m_sftpMgr.ExecuteDownloadFile(FwPack.TOOLBOX, dlInfo.IntlFileName, dlInfo.Path(true));
            }
            else
            {
                m_sftpMgr.ExecuteDownloadFile(FwPack.TOOLBOX, dlInfo.FileName, dlInfo.Path(false));
            }

            // ShowDialog blocks here, so any code after this call would run only once
            // CloseWaitDialog has closed the dialog.
            ShowWaitDialog();
        }

        /// <summary>
        /// Opens the wait dialog modally. m_waitDialog is set before ShowDialog blocks, so
        /// CloseWaitDialog can find the open dialog.
        /// </summary>
        public void ShowWaitDialog()
        {
            m_waitDialog = new WaitDialog();
            m_waitDialog.ShowDialog(this);
        }

        /// <summary>
        /// Closes the wait dialog on the UI thread. A call from another thread is re-queued with
        /// BeginInvoke and returns at once; calling it with no dialog open does nothing.
        /// </summary>
        public void CloseWaitDialog()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(CloseWaitDialog));
                return;
            }

            if (m_waitDialog != null)
            {
                m_waitDialog.Close();
                m_waitDialog = null;
            }
        }

        private void registerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowRegistrationDialog(true);
        }

        /// <summary>
        /// Shows the registration dialog and saves the setting. Later prompts stop once the user
        /// asks not to see it again or clicks Register.
        /// </summary>
        public void ShowRegistrationDialog(bool disableCheckBox)
        {
            RegistrationDialog regDialog = new RegistrationDialog(disableCheckBox);
            regDialog.ShowDialog(this);

            // The flag is only ever set to true here; closing the dialog another way leaves it
            // unchanged, though the settings are written in every case.
            if (regDialog.DoNotShow || regDialog.RegisterClicked)
            {
                m_internalSettings.NoShowRegister = true;
            }

            regDialog.Dispose();
            m_internalSettings.Write();
        }

        // This event is called when a new entry has been written to an event log.
        private void eventLog1_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            // Event log notifications can arrive on another thread, so the handler re-queues
            // itself on the UI thread before touching the text box.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EntryWrittenEventHandler(eventLog1_EntryWritten), new object[] { sender, e });
                return;
            }
            
            AddEventLogEntry(e.Entry);
        }

        // This function is called to add an EventLogEntry to the TFTP text box.
        private void AddEventLogEntry(EventLogEntry entry)
        {
            // Set the type text based on the event log entry type.
            string type = String.Empty;
            // Audit entry types and any other type fall through to "INFO".
            switch (entry.EntryType){
            case EventLogEntryType.Error:
                type = "ERROR";
                break;
            case EventLogEntryType.Warning:
                type = "WARNING";
                break;
            case EventLogEntryType.Information:
            default:
                type = "INFO";
                break;
            }

            try{
                this.textBoxTftp.AppendText(entry.TimeGenerated.ToString("MM-dd-yyyy HH:mm:ss ") + type + " " + entry.Message + "\r\n");
            }catch (Exception){
                // Swallow
            }
        }

        /// <summary>
        /// Shows the COM port names one per line, with the box scrolled to the top.
        /// </summary>
        private void InitComPortNames(string[] portNames)
        {
            textBoxComPorts.Clear();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < portNames.Length; i++)
            {
                sb.Append(portNames[i]);
                sb.Append("\r\n");
            }

            // Trim removes the trailing "\r\n", so { "COM1", "COM3" } becomes "COM1\r\nCOM3"; an
            // empty array clears the box.
            string newText = sb.ToString().Trim();
            textBoxComPorts.Text = newText;
            textBoxComPorts.SelectionStart = 0;
            textBoxComPorts.ScrollToCaret();
        }

        /// <summary>
        /// When a focused control is disabled, WinForms moves focus to another control, so
        /// re-enabling the box leaves it enabled but without focus.
        /// </summary>
        private void textBoxComPorts_Enter(object sender, EventArgs e)
        {
            textBoxComPorts.Enabled = false;
            textBoxComPorts.Enabled = true;
        }

        /// <summary>
        /// Shows a vertical scroll bar only when the measured text is taller than the box's client
        /// area. A zero height from MeasureText leaves the scroll bars as they were.
        /// </summary>
        private void textBoxComPorts_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            System.Drawing.Size textSize = TextRenderer.MeasureText(tb.Text, tb.Font);
            if (textSize.Height > 0)
            {
                if (tb.ClientSize.Height < textSize.Height)
                    tb.ScrollBars = ScrollBars.Vertical;
                else
                    tb.ScrollBars = ScrollBars.None;
            }
        }

        /// <summary>
        /// Greys a panel and its radio button while its mode is active. Any panel other than
        /// "panelIp" is treated as the serial panel.
        /// </summary>
        private void HighlightPanel(Panel panel, bool setOn)
        {
            panel.BackColor = setOn ? Color.LightGray : System.Drawing.SystemColors.Control;
            if (panel.Name == "panelIp")
            {
                radioBtnInternet.BackColor = setOn ? Color.LightGray : System.Drawing.SystemColors.Control;
            }
            else
            {
                radioBtnSerial.BackColor = setOn ? Color.LightGray : System.Drawing.SystemColors.Control;
            }
        }

        /// <summary>
        /// Rebuilds tabControlActions from m_tabPages with the pages the given unit offers, in the
        /// order they are added; COMMAND and MANUALS are shared by most units. Any exception is
        /// ignored, so a failure can leave the action tabs partly filled.
        /// </summary>
        private void SetActionTabPages(TkForm.UnitTab tabId)
        {
            try
            {
                TabPage tabPage = tabControlActions.SelectedTab;
                // Nothing stays selected while the pages go, so no page's handler runs on the way;
                // Mono fails to remove a page that such a handler (COMMAND) has given the focus.
                tabControlActions.SelectedIndex = -1;
                // The pages are only removed from the control, not disposed, so the same objects
                // can be added again later.
                tabControlActions.Controls.Clear();
                // Layout is suspended only while the new pages are added; the Clear above runs
                // with layout active.
                this.SuspendLayout();
                switch (tabId) {
                    case TkForm.UnitTab.QMOD:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.QMOD_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.QMOD_DEBUG]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.QMOD_ADVANCED]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                    case TkForm.UnitTab.TUNER:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TUNER_FW_PACK]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DRIVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                    case TkForm.UnitTab.DXL:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DXL_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DRIVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_ADV_UPDATE]);
                        break;
                    case TkForm.UnitTab.SERVER:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.SERVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.APP_BL_RECOMMEND]);
                        break;
                    case TkForm.UnitTab.QIPD:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_ADV_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.QIPD_CH_MAP]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DRIVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                    case TkForm.UnitTab.ATSC_4K:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_ADV_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DRIVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                    case TkForm.UnitTab.ATSC_SDI_4I:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_ADV_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DRIVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                    case TkForm.UnitTab.DX:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                    case TkForm.UnitTab.IP_SDI_4I:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_ADV_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.QIPD_CH_MAP]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DRIVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                    case TkForm.UnitTab.ICC1TC:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TC_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DRIVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                    case TkForm.UnitTab.ATSC_MINI:
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.TB_DEC_ADV_UPDATE]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.DRIVER]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.COMMAND]);
                        tabControlActions.Controls.Add(m_tabPages[(int)ActionTab.MANUALS]);
                        break;
                }
                this.ResumeLayout();
            }
            catch (Exception)
            {
                // Swallow for now
            }
        }

        /// <summary>
        /// Static access to the shared directory table; it uses m_directories, which must already
        /// be assigned.
        /// </summary>
        public static string GetDir(DirType dirType)
        {
            return m_directories.GetDir(dirType);
        }
    }
}
