/*
 * Runs the form's startup, shutdown and device search. Load waits for certain running processes,
 * caches the action tab pages, disables the UI, builds the directory, TFTP, version and settings
 * objects with their config files, and trims oversized logs; it assigns m_internalSettings last,
 * so Shown can tell whether Load finished and close the form if not. Shown starts the serial,
 * terminal, UDP and TFTP managers on the adapter SetLocalAdapters picked, then runs
 * FindInternetDevices. A search clears the list views, starts timerForm and pings; timerForm_Tick
 * re-enables the controls once the adapter ping finishes, and FillListView merges the found units
 * and hands them to StartInternetUnitInfo for a per-tab terminal lookup. DoRefresh repeats this
 * sequence, and FormClosing stops every manager that was created.
 */
namespace NorteRex
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.IO;
    using System.IO.Ports;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Management;
    using System.ServiceProcess;
    using System.Threading;
    using System.Net;

    public partial class TkForm : Form
    {
        /// <summary>
        /// Runs before TkForm_Shown. An early return leaves m_internalSettings null, and Shown
        /// reads that as a failed load.
        /// </summary>
        private void TkForm_Load(object sender, System.EventArgs e)
        {
            // For each running process whose name contains either fixed string, loading waits up
            // to 120000 ms (two minutes) for it to exit. Two matching processes can delay the form
            // by up to four minutes.
            Process[] processList = Process.GetProcesses();
            for (int myI = 0; myI < processList.Length; myI++)
            {
                Process theprocess = processList[myI];
                // ProcessName or WaitForExit can throw, for example when the process has already
                // exited or access is denied. The empty catch skips that process and the scan goes
                // on.
                try
                {
                    if (theprocess.ProcessName.Contains("CRTInstall") || theprocess.ProcessName.Contains("RalsaRa"))
                    {
                        theprocess.WaitForExit(120000);
                    }
                }
                catch { }
            }
            pictureBox1.Image = pictureBox1.InitialImage;
            InitStaticControls();
            // Shows the search label during loading. timerForm_Tick calls SetLabelWarnings with
            // the same pair of arguments swapped once the LAN search is done.
            SetLabelWarnings("", SEARCH_IN_PROGRESS);
            // These plain Control objects only hold an enabled state for EnableControl.
            // listView_ItemCheck reads m_enableUnits.Enabled to block check changes while a
            // process runs.
            m_enableActions  = new Control();
            m_enableUnits    = new Control();
            m_enableListViewManuals = new Control();
            // The fifteen assignments below copy tabControlActions pages 0 to 14 by position, so
            // ActionTab.MAX and the tab control must both allow those indexes. They are cached
            // before the SetActionTabPages calls that follow.
            m_tabPages = new Control[(int)ActionTab.MAX];
            m_tabPages[0] = tabControlActions.Controls[0];
            m_tabPages[1] = tabControlActions.Controls[1];
            m_tabPages[2] = tabControlActions.Controls[2];
            m_tabPages[3] = tabControlActions.Controls[3];
            m_tabPages[4] = tabControlActions.Controls[4];
            m_tabPages[5] = tabControlActions.Controls[5];
            m_tabPages[6] = tabControlActions.Controls[6];
            m_tabPages[7] = tabControlActions.Controls[7];
            m_tabPages[8] = tabControlActions.Controls[8];
            m_tabPages[9] = tabControlActions.Controls[9];
            m_tabPages[10] = tabControlActions.Controls[10];
            m_tabPages[11] = tabControlActions.Controls[11];
            m_tabPages[12] = tabControlActions.Controls[12];
            m_tabPages[13] = tabControlActions.Controls[13];
            m_tabPages[14] = tabControlActions.Controls[14];
            SetActionTabPages(UnitTab.SERVER);
            SetActionTabPages(UnitTab.QMOD);
            // Unit, menu, connect and action controls stay disabled until a search ends.
            // timerForm_Tick re-enables them, or SetLocalAdapters and FindInternetDevices do when
            // there is no adapter.
            EnableControl(m_enableUnits, false);
            EnableMenuItems(false);
            EnableAllConnectControls(false);
            EnableCurrentActionTab(false);
            string dataDir = TkDir.GetDataDirectory();
            // The data directory is created if missing, before TkDir.Read looks up the
            // directories.
            if( !Directory.Exists(dataDir) )
            {
                Directory.CreateDirectory(dataDir);
            }
            m_directories = new TkDir();
            // If the directories cannot be read, loading stops here, and none of the later
            // managers or settings are created; Shown then closes the form.
            if( !m_directories.Read() )
            {
                MessageBox.Show("Error finding directories.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            SetDirectoryLabels();
            // The TFTP manager is only created and initialized here. Shown and DoRefresh start it
            // with the chosen adapter's address and the DATA directory.
            m_tftpMgr = new Tftpd32Mgr(m_tftpdService);
            m_tftpMgr.Initialize();
            m_baudRates = new BaudRates();
            InitBaudRates();
            m_verInfo = new VersionInfo();
            m_verInfo.SetLocalVersions();
            m_manualsInfo = new ManualsInfo();
            m_userAddresses = new UserAddresses();
            m_userAddresses.FillComboBox(comboBoxUserIps);
            // For each config file, the Create call with false comes before its Read call, and the
            // decoder packs below repeat that order. A new pack type should follow the same pair.
            CreateQmodConfigFile(false);
            ReadQmodConfigFile();
            FillComboBoxVersion();
            SelectComboBoxVersion();
            CreateTbDecConfigFile( FwPack.QIPD_DEC, false );
            ReadTbDecConfigFile( FwPack.QIPD_DEC );
            CreateTbDecConfigFile( FwPack.ATSC_4K_DEC, false );
            ReadTbDecConfigFile( FwPack.ATSC_4K_DEC );
            CreateTbDecConfigFile( FwPack.ATSC_SDI_4I, false );
            ReadTbDecConfigFile( FwPack.ATSC_SDI_4I );
            CreateTbDecConfigFile( FwPack.IP_SDI_4I, false );
            ReadTbDecConfigFile( FwPack.IP_SDI_4I );
            CreateTbDecConfigFile( FwPack.ICC1TC, false );
            ReadTbDecConfigFile( FwPack.ICC1TC );
            CreateTbDecConfigFile( FwPack.ATSC_MINI, false );
            ReadTbDecConfigFile( FwPack.ATSC_MINI );
            // Only the DXL pack fills and selects its version combo boxes here. The other pack
            // types only get their versions files created.
            CreateVersionsFile( DirType.DXL_PACK, false );
            FillVerComboBoxes( DirType.DXL_PACK );
            SelectComboBoxVer( DirType.DXL_PACK );
            CreateVersionsFile( DirType.QIPD_PACK, false );
            CreateVersionsFile( DirType.ATSC_4K_PACK, false );
            CreateVersionsFile( DirType.ATSC_SDI_4I_PACK, false );
            CreateVersionsFile( DirType.IP_SDI_4I_PACK, false );
            CreateVersionsFile( DirType.ICC1TC_PACK, false );
            CreateVersionsFile( DirType.ATSC_MINI_PACK, false );
            // Delete a large sftp log file.
            string logFilePath;
            // A log over 1000000 bytes is deleted: a 1,200,000-byte file is removed and a
            // 900,000-byte one kept. A failed delete, such as a file still in use, is ignored.
            logFilePath = Path.Combine(GetDir(DirType.APP_DATA),  "sftplog.txt");
            if (File.Exists(logFilePath))
            {
                FileInfo fi = new FileInfo(logFilePath);
                if (fi.Length > 1000000)
                {
                    try
                    {
                        File.Delete(logFilePath);
                    }
                    catch { }
                }
            }
            // Delete a large tftpd32 log file.
            logFilePath = Path.Combine(GetDir(DirType.APP_DATA), "tftpd32log.txt");
            if (File.Exists(logFilePath))
            {
                FileInfo fi = new FileInfo(logFilePath);
                if (fi.Length > 1000000)
                {
                    try
                    {
                        File.Delete(logFilePath);
                    }
                    catch { }
                }
            }
            internalToolStripMenuItem.CheckOnClick = true;
            // Assigning m_internalSettings marks a completed load for TkForm_Shown. The menu
            // item's check state is then restored from the saved setting.
            m_internalSettings = new InternalSettings();
            m_internalSettings.Read();
            internalToolStripMenuItem.Checked = m_internalSettings.InternalIsOn;
            internalToolStripMenuItem.CheckState = (m_internalSettings.InternalIsOn) ? CheckState.Checked : CheckState.Unchecked;
            // These defaults pick Internet as the unit source. FillListView reads radioBtnInternet
            // to decide between the adapter/UDP lists and the serial list.
            radioBtnAtscP1.Checked = true;
            richTextBoxUpdateHD.Text = "Refer to instructions in the firmware download or manuals folder.";
            richTextBoxUpdateS37.Text = "Refer to instructions in the firmware download or manuals folder.";
            radioBtnEthernet.Checked = true;
            radioBtnInternet.Checked = true;
            checkBoxOmitIp.Checked = true;
            radioBtnQipd.Checked = true;
            radioBtnQipdFile.Checked = false;
            comboBoxQipdMode.SelectedIndex = 1;
            HighlightPanel(panelIp, true);
            buttonRefresh.Focus();
            // Lets the form process pending messages before the tool tips are set and Shown runs.
            System.Windows.Forms.Application.DoEvents();
            SetToolTips();
        }

        /// <summary>
        /// Starts the background work once the form is visible. A null m_internalSettings means
        /// Load returned early, so the form closes without starting anything.
        /// </summary>
        private void TkForm_Shown(object sender, System.EventArgs e)
        {
            if (m_internalSettings == null)
            {
                Close();
                return;
            }
            if( ! m_internalSettings.NoShowRegister)
            {
                ShowRegistrationDialog(false);
            }

            // The ThreadFinished handler is attached before StartUnitInfo. The serial search runs
            // only when at least one COM port name is found.
            string[] portNames = SerialPort.GetPortNames();
            InitComPortNames(portNames);
            m_serialMgr = new SerialThreadMgr();
            m_serialMgr.ThreadFinished += new EventHandler(SerialThreadFinished);
            if (portNames.Length != 0)
            {
                m_serialMgr.StartUnitInfo(portNames);      
            }
            m_termMgr = new TermThreadMgr();
            m_termMgr.ThreadFinished += new EventHandler(TermThreadFinished);
            // SetLocalAdapters must run before the UDP broadcasts and the TFTP start, since both
            // use m_currentAdapter.IpAddress and are skipped when it is null.
            SetLocalAdapters();
            // UdpThreadMgr is used through its type name, so its handler and broadcasts are
            // shared, not per form instance.
            UdpThreadMgr.ThreadFinished += new EventHandler(UdpThreadFinished);
            if (m_currentAdapter != null)
            {
                UdpThreadMgr.StartUdpBroadcasts(m_currentAdapter.IpAddress);
            }
            FillComboBoxAdapter();
            FindInternetDevices();
            string tftpDir  = m_directories.GetDir(DirType.DATA);
            if (m_currentAdapter != null)
            {
                labelTftpDir.Text = tftpDir;
                m_tftpMgr.Start( m_currentAdapter.IpAddress, tftpDir ); 
            }
            // Versions are looked up only when a default adapter exists. A setup with only the USB
            // adapter skips the lookup here, and timerSftp still calls RefreshVersions later.
            if (m_lanInfo.GetDefaultAdapter() != null)
            {
                SetLabelWarnings("", LOOKING_UP_VERSIONS);
                RefreshVersions();
            }
            // From here on, timerSftp_Tick calls RefreshVersions whenever no SFTP command is
            // running.
            timerSftp.Enabled = true;
        }

        /// <summary>
        /// Each manager is checked for null because Load or Shown may have stopped before creating
        /// it. The terminal manager is cancelled before it is stopped, and each field is nulled
        /// after stopping.
        /// </summary>
        private void TkForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_termMgr != null)
            {
                m_termMgr.Cancel(TermSequence.ANY);
                m_termMgr.Stop(TermSequence.ANY);
                m_termMgr = null;
            }
            if (m_tftpMgr != null)
            {
                m_tftpMgr.Stop();
                m_tftpMgr = null;
            }
            if (m_sftpMgr != null)
            {
                m_sftpMgr.Stop();
                m_sftpMgr = null;
            }
            if (m_serialMgr != null)
            {
                m_serialMgr.Stop();
                m_serialMgr = null;
            }
            // Called unconditionally because the UDP manager is shared static state, not a field
            // of this form.
            UdpThreadMgr.StopUdpBroadcasts();
        }

        /// <summary>
        /// Rebuilds m_lanInfo on every call and picks the default adapter first, with the USB
        /// adapter as fallback. Example: with both present, the default adapter is used, but the
        /// USB adapter still gets the gadget address. With only USB, USB is used and
        /// radioBtnEthernet is unchecked. With neither, the controls are re-enabled here because no
        /// LAN search will run to enable them.
        /// </summary>
        private void SetLocalAdapters()
        {
            m_currentAdapter = null;
            m_lanInfo = new LanInfo();
            m_lanInfo.InitializeAdapters();
            AdapterInfo adapter = m_lanInfo.GetDefaultAdapter();
            if (adapter != null)
            {
                m_currentAdapter = adapter;
                radioBtnEthernet.Checked = true;
            }
            AdapterInfo usb = m_lanInfo.GetUsbAdapter();
            if (usb != null)
            {
                if (AdapterInfo.SetUsbGadgetAddress(LanInfo.USB_GADGET_ADDR, "255.255.255.0"))
                {
                    usb.IpAddress = IPAddress.Parse(LanInfo.USB_GADGET_ADDR);
                }
            }
            if ((m_currentAdapter == null ) && (usb != null))
            {
                // When USB becomes the adapter, the TUNER unit tab is swapped for QMOD along with
                // its action pages.
                if (tabControlUnits.SelectedIndex == (int)UnitTab.TUNER)
                {
                    tabControlUnits.SelectedIndex = (int)UnitTab.QMOD;
                    SetActionTabPages(UnitTab.QMOD);
                }
                m_currentAdapter = usb;
                radioBtnEthernet.Checked = false;
            }
            if( m_currentAdapter == null)
            {
                EnableControl(m_enableUnits, true);
                EnableMenuItems(true);
                EnableAllConnectControls(true);
                EnableCurrentActionTab(true);
            }
        }
        /// <summary>
        /// Without an adapter only the label changes, and the combo box keeps its old items.
        /// Otherwise the combo is rebuilt and the entry is selected by matching Description. If two
        /// adapters share a description, the later one ends up selected.
        /// </summary>
        private void FillComboBoxAdapter()
        {
            if (m_currentAdapter == null)
            {
                labelLocalAddr.Text = IP_NO_CONNECTION;
                return;
            }
            labelLocalAddr.Text = m_currentAdapter.IpAddress.ToString();
            comboBoxAdapter.Items.Clear();
            comboBoxAdapter.Text = string.Empty;
            foreach (AdapterInfo adapter in m_lanInfo.AdapterList)
            {
                int i = comboBoxAdapter.Items.Add(adapter.Description);
                if (adapter.Description == m_currentAdapter.Description)
                {
                    comboBoxAdapter.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Clears all ten list views, then searches only when there is an adapter and timerForm is
        /// not already running, so two searches cannot overlap. When the timer is already running,
        /// the else path below is taken instead.
        /// </summary>
        private void FindInternetDevices()
        {
            listViewQmods.Items.Clear();
            listViewTuners.Items.Clear();
            listViewDxl.Items.Clear();
            listViewQipd.Items.Clear();
            listViewAtsc4K.Items.Clear();
            listViewATSCSDI4I.Items.Clear();
            listViewDx.Items.Clear();
            listViewIPSDI4i.Items.Clear();
            listViewICC1TC.Items.Clear();
            listViewATSCmini.Items.Clear();
            if (m_currentAdapter != null && !timerForm.Enabled)
            {
                timerForm.Start();
                System.Windows.Forms.Application.DoEvents();
                // Cancels any terminal lookup still running before the new ping replaces the unit
                // data it was reading.
                m_termMgr.Cancel(TermSequence.ANY);
                if( ! m_currentAdapter.PingLan() )
                {
                    MessageBox.Show("Error pinging devices on LAN", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // Typed-in user addresses are pinged only on a non-USB adapter.
                if (!m_currentAdapter.IsUsb)
                {
                    if (!m_userAddresses.PingAddresses())
                    {
                        MessageBox.Show("Error pinging typed-in addresses", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                // Waits up to 100 × 50 ms, about 5 seconds, for the user-address pings, pumping
                // messages so the form stays responsive. It moves on after the limit whether or
                // not they finished.
                for (int i = 0; i < 100; i++)
                {
                    if (m_userAddresses.PingFinished())
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(50);
                    System.Windows.Forms.Application.DoEvents();
                }
                m_userAddresses.GetUnitInfo();
                FillListView();
                UdpThreadMgr.SendBroadcasts();

                // Returns with the controls still disabled. timerForm_Tick enables them once the
                // adapter's own ping finishes.
                return;
            }
            // With no adapter, or with a search already running, the controls are enabled and the
            // list is filled from whatever data exists, such as the serial list.
            EnableControl(m_enableUnits, true);
            EnableMenuItems(true);
            EnableAllConnectControls(true);
            EnableCurrentActionTab(true);
            FillListView();
        }

        /// <summary>
        /// Polls until the adapter's LAN ping finishes. The search label is cleared only when no
        /// serial GET_UNIT_INFO sequence is still counted.
        /// </summary>
        private void timerForm_Tick(object sender, System.EventArgs e)
        {
            if (m_currentAdapter != null && m_currentAdapter.PingFinished)
            {
                if (m_serialMgr.ThreadSequenceCt(SerialSequence.GET_UNIT_INFO) == 0)
                {
                    SetLabelWarnings(SEARCH_IN_PROGRESS, "");
                }
                System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)sender;
                // Stopping the timer clears timerForm.Enabled, which lets FindInternetDevices
                // start a new search later.
                timer.Stop();
                m_currentAdapter.GetUnitInfo();
                EnableControl(m_enableUnits, true);
                EnableMenuItems(true);
                EnableAllConnectControls(true);
                EnableCurrentActionTab(true);
                // Refills the list only when the Internet source is selected.
                if (radioBtnInternet.Checked)
                {
                    FillListView();
                }
            }
        }
        /// <summary>
        /// Chooses the list view for the selected unit tab. QMOD, and any index not matched below,
        /// falls back to listViewQmods.
        /// </summary>
        private void FillListView()
        {
            int tabIndex = tabControlUnits.SelectedIndex;
            ListView listView = listViewQmods;
            if (tabIndex == (int)UnitTab.TUNER)
            {
                listView = listViewTuners;
            }
            else if (tabIndex == (int)UnitTab.DXL)
            {
                listView = listViewDxl;
            }
            else if (tabIndex == (int)UnitTab.QIPD)
            {
                listView = listViewQipd;
            }
            else if (tabIndex == (int)UnitTab.ATSC_4K)
            {
                listView = listViewAtsc4K;
            }
            else if (tabIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                listView = listViewATSCSDI4I;
            }
            else if (tabIndex == (int)UnitTab.DX)
            {
                listView = listViewDx;
            }
            else if (tabIndex == (int)UnitTab.IP_SDI_4I)
            {
                listView = listViewIPSDI4i;
            }
            else if (tabIndex == (int)UnitTab.ICC1TC)
            {
                listView = listViewICC1TC;
            }
            else if (tabIndex == (int)UnitTab.ATSC_MINI)
            {
                listView = listViewATSCmini;
            }

            listView.Items.Clear();
            FillGetFromComboBoxes(m_lanInfo.QmodUnitList());
            AdjustColumnHeaders();
            List<UnitInfo> unitList = null;
            // Internet source: adapter units, plus typed-in units not already found, plus UDP
            // units. Serial source: the serial manager's list. If neither radio button is checked,
            // or the adapter is null, unitList stays null.
            if (m_currentAdapter != null && radioBtnInternet.Checked)
            {
                // This is the adapter's own list object, so Add below puts user units into it
                // permanently. On later calls the Find check keeps them from being added twice.
                unitList = m_currentAdapter.UnitList;
                if (!m_currentAdapter.IsUsb)
                {
                    foreach(UnitInfo uInfo in m_userAddresses.UnitList())
                    {
                        if( unitList.Find( x => x.IpAddress.ToString().CompareTo(uInfo.IpAddress.ToString()) == 0) == null )
                        {
                            // Its row follows the swept units of its tab, numbered as the sweep
                            // numbers its own.
                            uInfo.Index = unitList.Count(x => PingTool.RowGroup(x) == PingTool.RowGroup(uInfo));
                            unitList.Add(uInfo);
                        }
                    }
                }
                List<UnitInfo> unitList2 = UdpThreadMgr.GetUnitList();
                // Concat builds a new list, so UDP units are shown without being added to the
                // adapter's list.
                unitList = unitList.Concat(unitList2).ToList();
            }
            else if (radioBtnSerial.Checked)
            {
                unitList = m_serialMgr.UnitList;
            }            
            // With no units the view stays cleared, and no terminal lookup is started.
            if (unitList == null || unitList.Count == 0)
            {
                return;
            }    
            // Each unit is matched against the tab and its device type, and the tuner tabs also
            // check the model. A matched unit gets one row, and continue moves to the next unit.
            // Units for other tabs are skipped.
            for( int i = 0; i < unitList.Count; i++)
            {
                UnitInfo unit = unitList[i];

                if (tabIndex == (int)UnitTab.QMOD && unit.Device == DeviceType.QMOD)
                {
                   // unit.Index is passed as the ListViewItem image index. The Tag holds the
                   // UnitInfo that the check and double-click handlers read back.
                   ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked;
                    lvItem.SubItems.Add(unit.Version1);
                    // The QMOD row keeps an empty third column and always shows the IP, whichever
                    // source is selected.
                    lvItem.SubItems.Add("");
                    lvItem.SubItems.Add(unit.IpAddress.ToString());
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }                        
                if( tabIndex == (int)UnitTab.DXL && unit.Device == DeviceType.DXL)
                {
                    var macAddr = unit.MacAddress;
                    ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked;
                    lvItem.SubItems.Add(unit.Version1);
                    lvItem.SubItems.Add(unit.Version2);
                    // Address column: the IP when Internet is selected and the IP is known, "port
                    // / baud" under Serial, and blank otherwise.
                    if( radioBtnInternet.Checked && unit.IpAddress != null )
                    {
                        lvItem.SubItems.Add(unit.IpAddress.ToString());
                    }
                    else if( radioBtnSerial.Checked )
                    {
                        lvItem.SubItems.Add(unit.PortName + " / " + unit.BaudRate.ToString());
                    }
                    else
                    {
                        lvItem.SubItems.Add("");
                    }
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }
                if (tabIndex == (int)UnitTab.QIPD && unit.Device == DeviceType.QIPD)
                {
                    var macAddr = unit.MacAddress;
                    ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    // On this tab, and on the ATSC, IP_SDI_4I and ICC1TC tabs, checkBoxAll forces
                    // every row checked. QMOD, DXL, TUNER and DX rows use unit.Checked alone.
                    lvItem.Checked = unit.Checked || checkBoxAll.Checked;
                    // The device number column is blank when the number is negative, so -1 shows
                    // as empty.
                    lvItem.SubItems.Add(unit.DeviceNumber >= 0 ? unit.DeviceNumber.ToString() : "");
                    lvItem.SubItems.Add(unit.Version1);
                    lvItem.SubItems.Add(unit.Version2);
                    // GetVersion(5) fills an extra version column on the QIPD, ATSC, IP_SDI_4I,
                    // ICC1TC and ATSC_MINI layouts.
                    lvItem.SubItems.Add(unit.GetVersion(5));
                    if (radioBtnInternet.Checked && unit.IpAddress != null)
                    {
                        lvItem.SubItems.Add(unit.IpAddress.ToString());
                    }
                    else if (radioBtnSerial.Checked)
                    {
                        lvItem.SubItems.Add(unit.PortName + " / " + unit.BaudRate.ToString());
                    }
                    else
                    {
                        lvItem.SubItems.Add("");
                    }
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }
                if (tabIndex == (int)UnitTab.ATSC_4K && unit.Device == DeviceType.TUNER && unit.Model == ModelType.ATSC_4K)
                {
                    var macAddr = unit.MacAddress;
                    ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked || checkBoxAll.Checked;
                    lvItem.SubItems.Add(unit.Version1);
                    lvItem.SubItems.Add(unit.Version2);
                    lvItem.SubItems.Add(unit.GetVersion(5));
                    if (radioBtnInternet.Checked && unit.IpAddress != null)
                    {
                        lvItem.SubItems.Add(unit.IpAddress.ToString());
                    }
                    else if (radioBtnSerial.Checked)
                    {
                        lvItem.SubItems.Add(unit.PortName + " / " + unit.BaudRate.ToString());
                    }
                    else
                    {
                        lvItem.SubItems.Add("");
                    }
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }
                if (tabIndex == (int)UnitTab.ATSC_SDI_4I 
                    && unit.Device == DeviceType.TUNER 
                    && (unit.Model == ModelType.ATSC_SDI_4I || unit.Model == ModelType.ATSC_SDI_4I_ASI) )
                {
                    var macAddr = unit.MacAddress;
                    ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked || checkBoxAll.Checked;
                    lvItem.SubItems.Add(unit.Version1);
                    lvItem.SubItems.Add(unit.Version2);
                    lvItem.SubItems.Add( unit.GetVersion(5));
                    if (radioBtnInternet.Checked && unit.IpAddress != null)
                    {
                        lvItem.SubItems.Add(unit.IpAddress.ToString());
                    }
                    else if (radioBtnSerial.Checked)
                    {
                        lvItem.SubItems.Add(unit.PortName + " / " + unit.BaudRate.ToString());
                    }
                    else
                    {
                        lvItem.SubItems.Add("");
                    }
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }
                // The general TUNER tab shows every tuner whose model has no tab of its own,
                // labelled by ModelName. A new tuner tab needs its model excluded here too, or its
                // units show on both tabs.
                if (tabIndex == (int)UnitTab.TUNER && unit.Device == DeviceType.TUNER
                    && unit.Model != ModelType.ATSC_4K
                    && unit.Model != ModelType.ATSC_SDI_4I && unit.Model != ModelType.ATSC_SDI_4I_ASI
                    && unit.Model != ModelType.ATSC_MINI )
                {
                    var macAddr = unit.MacAddress;
                    ListViewItem lvItem = new ListViewItem(unit.ModelName, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked;
                    lvItem.SubItems.Add(unit.Name);
                    lvItem.SubItems.Add(unit.Version1);
                    if (radioBtnInternet.Checked && unit.IpAddress != null)
                    {
                        lvItem.SubItems.Add(unit.IpAddress.ToString());
                    }
                    else if (radioBtnSerial.Checked)
                    {
                        lvItem.SubItems.Add(unit.PortName + " / " + unit.BaudRate.ToString());
                    }
                    else
                    {
                        lvItem.SubItems.Add("");
                    }
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }
                if (tabIndex == (int)UnitTab.IP_SDI_4I && unit.Device == DeviceType.IPSDI4I)
                {
                    var macAddr = unit.MacAddress;
                    ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked || checkBoxAll.Checked;
                    lvItem.SubItems.Add(unit.DeviceNumber >= 0 ? unit.DeviceNumber.ToString() : "");
                    lvItem.SubItems.Add(unit.Version1);
                    lvItem.SubItems.Add(unit.Version2);
                    lvItem.SubItems.Add(unit.GetVersion(5));
                    if (radioBtnInternet.Checked && unit.IpAddress != null)
                    {
                        lvItem.SubItems.Add(unit.IpAddress.ToString());
                    }
                    else if (radioBtnSerial.Checked)
                    {
                        lvItem.SubItems.Add(unit.PortName + " / " + unit.BaudRate.ToString());
                    }
                    else
                    {
                        lvItem.SubItems.Add("");
                    }
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }
                if (tabIndex == (int)UnitTab.ICC1TC && unit.Device == DeviceType.ICC1TC)
                {
                    var macAddr = unit.MacAddress;
                    ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked || checkBoxAll.Checked;
                    lvItem.SubItems.Add(unit.DeviceNumber >= 0 ? unit.DeviceNumber.ToString() : "");
                    lvItem.SubItems.Add(unit.Version1);
                    lvItem.SubItems.Add(unit.Version2);
                    lvItem.SubItems.Add(unit.GetVersion(5));
                    if (radioBtnInternet.Checked && unit.IpAddress != null)
                    {
                        lvItem.SubItems.Add(unit.IpAddress.ToString());
                    }
                    else if (radioBtnSerial.Checked)
                    {
                        lvItem.SubItems.Add(unit.PortName + " / " + unit.BaudRate.ToString());
                    }
                    else
                    {
                        lvItem.SubItems.Add("");
                    }
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }
                if (tabIndex == (int)UnitTab.ATSC_MINI && unit.Device == DeviceType.TUNER && unit.Model == ModelType.ATSC_MINI)
                {
                    var macAddr = unit.MacAddress;
                    ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked || checkBoxAll.Checked;
                    lvItem.SubItems.Add(unit.Version1);
                    lvItem.SubItems.Add(unit.Version2);
                    lvItem.SubItems.Add(unit.GetVersion(5));
                    if (radioBtnInternet.Checked && unit.IpAddress != null)
                    {
                        lvItem.SubItems.Add(unit.IpAddress.ToString());
                    }
                    else if (radioBtnSerial.Checked)
                    {
                        lvItem.SubItems.Add(unit.PortName + " / " + unit.BaudRate.ToString());
                    }
                    else
                    {
                        lvItem.SubItems.Add("");
                    }
                    lvItem.SubItems.Add(unit.MacString());
                    listView.Items.Add(lvItem);
                    continue;
                }
                // DX rows show the Id instead of a second version and have no MAC column.
                if (tabIndex == (int)UnitTab.DX && unit.Device == DeviceType.DX )
                {
                    ListViewItem lvItem = new ListViewItem(unit.Name, unit.Index);
                    lvItem.Tag = unit;
                    lvItem.Checked = unit.Checked;
                    lvItem.SubItems.Add(unit.Version1);
                    lvItem.SubItems.Add(unit.Id);
                    lvItem.SubItems.Add(unit.IpAddress.ToString());
                    listView.Items.Add(lvItem);
                    continue;
                }
            }
            // Lets the filled list paint before the channel map fill and lookup start.
            System.Windows.Forms.Application.DoEvents();
            // Only the QIPD and IP_SDI_4I tabs also rebuild the channel map controls.
            if (tabIndex == (int)UnitTab.QIPD || tabIndex == (int)UnitTab.IP_SDI_4I )
            {
                FillComboBoxQipdChMap();
                FillQipdChMap();
            }
            // Passes the whole merged list, not only the units shown on this tab.
            StartInternetUnitInfo(tabIndex, listView, unitList); 
        }
        /// <summary>
        /// Returns when every unit's lookup is done, when there is no adapter, or when the current
        /// view has no rows. Otherwise it starts the sequence for the tab with the local adapter
        /// address. Example: the QIPD tab with two QIPD rows starts GET_QIPD_INFO over the full
        /// unitList.
        /// </summary>
        private void StartInternetUnitInfo(int tabIndex, ListView listView, List<UnitInfo> unitList)
        {
            if (UnitInfo.AllLookupsDone(unitList) || m_currentAdapter == null || listView.Items.Count == 0)
            {
                return;
            }
            UnitInfo unit = (UnitInfo)listView.Items[0].Tag;
            if (tabIndex == (int)UnitTab.QMOD )
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_QMOD_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.TUNER )
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_TUNER_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.DXL )
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_DXL_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.QIPD)
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_QIPD_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.ATSC_4K)
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_ATSC4K_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.ATSC_SDI_4I)
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_ATSCSDI4I_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.DX)
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_DX_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.IP_SDI_4I)
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_IPSDI4I_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.ICC1TC)
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_ICC1TC_INFO, m_currentAdapter.IpAddress, unitList);
            }
            else if (tabIndex == (int)UnitTab.ATSC_MINI)
            {
                m_termMgr.StartUnitInfo(TermSequence.GET_ATSCMINI_INFO, m_currentAdapter.IpAddress, unitList);
            }
        }

        /// <summary>
        /// While m_enableUnits is disabled, setting NewValue back to CurrentValue leaves the
        /// checkbox as it was, and a warning is shown.
        /// </summary>
        private void listView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!m_enableUnits.Enabled)
            {
                e.NewValue = e.CurrentValue;
                MessageBox.Show("Please wait until current process has finished.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void listView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (radioBtnSerial.Checked)
            {
                MessageBox.Show("Change from Serial to Internet LAN to view web pages.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ListView listView = (ListView)sender;
            ListViewItem lvItem = listView.HitTest(e.X, e.Y).Item;
            if (lvItem != null)
            {
                UnitInfo unit = (UnitInfo)lvItem.Tag;
                lvItem.Checked = !lvItem.Checked;
                string url = "http://" + unit.IpAddress.ToString() + "/";
                if (tabControlUnits.SelectedIndex == (int)UnitTab.DX)
                {
                    url += "DX/";
                }
                // Win32Exception is caught before the general Exception so its message is reported
                // first. Either way the user sees the message and nothing is rethrown.
                try
                {
                    Process.Start(url);
                }
                catch (System.ComponentModel.Win32Exception win32Exception)
                {
                    int er = win32Exception.ErrorCode;

                    MessageBox.Show(win32Exception.Message, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else if (lvItem == null)
            {
                MessageBox.Show("Please double-click on a device", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Keeps at most one row checked. Checking row 1 while rows 0 and 2 are checked unchecks 0
        /// and 2. Each of those unchecks raises this handler again with Checked false, which only
        /// updates that row's unit.
        /// </summary>
        private void listViewSingle_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UnitInfo unit = (UnitInfo)e.Item.Tag;
            if (unit != null)
            {
                unit.Checked = e.Item.Checked;
            }
            if (e.Item.Checked)
            {
                ListView.CheckedListViewItemCollection checkedItems = ((ListView)sender).CheckedItems;
                if (checkedItems.Count > 1)
                {
                    foreach (ListViewItem lvItem in checkedItems)
                    {
                        if (lvItem.Index != e.Item.Index)
                        {
                            lvItem.Checked = false;
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Multi-select variant: copies the row's check state into its UnitInfo and nothing else. A
        /// row with no Tag is ignored.
        /// </summary>
        private void listView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UnitInfo unit = (UnitInfo)e.Item.Tag;
            if (unit != null)
            {
                unit.Checked = e.Item.Checked;
            }
        }

        private void buttonRefresh_Click(object sender, System.EventArgs e)
        {
            DoRefresh();
        }

        /// <summary>
        /// Saves the USB and Internet selection first, because SetLocalAdapters prefers the default
        /// adapter. Example: with both adapters present and USB chosen, SetLocalAdapters selects
        /// the default adapter, and the block below switches back to USB and the QMOD tab.
        /// </summary>
        private void DoRefresh()
        {
            SetLabelWarnings("", SEARCH_IN_PROGRESS);
            bool wasUsb = radioBtnUsb.Checked;
            bool wasInternet = radioBtnInternet.Checked;
            // All per-device update controls are cleared and running terminal lookups are
            // cancelled before the search. The controls stay disabled until the search ends.
            ClearListViewStatus(DeviceType.QMOD);
            ClearQmodUpdateControls();
            ClearQmodAdvancedControls();
            ClearQmodDebugControls();
            ClearTunerFwPackControls();
            ClearDxlUpdateControls();
            ClearTbDecUpdateControls();
            ClearTbTCUpdateControls();
            ClearAppBlUpdateControls();
            ClearQipdChMapControls(true);
            m_termMgr.Cancel(TermSequence.ANY);
            EnableControl(m_enableUnits, false);
            EnableMenuItems(false);
            EnableAllConnectControls(false);
            EnableCurrentActionTab(false);
            SetLocalAdapters();
            if ( wasUsb && wasInternet && m_lanInfo.GetUsbAdapter() != null )
            {
                radioBtnSerial.Checked = false;
                radioBtnInternet.Checked = true;
                radioBtnUsb.Checked = true;
                radioBtnEthernet.Checked = false;
                m_currentAdapter = m_lanInfo.GetUsbAdapter();
                if (tabControlUnits.SelectedIndex != (int)UnitTab.QMOD)
                {
                    tabControlUnits.SelectedIndex = (int)UnitTab.QMOD;
                    SetActionTabPages(UnitTab.QMOD);
                }
            }
            if (m_currentAdapter != null)
            {
                UdpThreadMgr.StartUdpBroadcasts(m_currentAdapter.IpAddress);
            }
            FillComboBoxAdapter();
            FindInternetDevices();
            // TFTP is restarted with the current adapter's address. The null check covers
            // m_tftpMgr being nulled at closing or never created.
            if (m_currentAdapter != null )
            {
                if (m_tftpMgr != null)
                {
                    string tftpDir = m_directories.GetDir(DirType.DATA);
                    labelTftpDir.Text = tftpDir; 
                    m_tftpMgr.Start( m_currentAdapter.IpAddress, tftpDir ); 
                }
            }
            // COM ports are listed again on each refresh, so newly attached ports join the serial
            // search.
            string[] portNames = SerialPort.GetPortNames();
            InitComPortNames(portNames);
            if (portNames.Length != 0)
            {
                m_serialMgr.StartUnitInfo(portNames);      
            }        
        }

        private void buttonRefreshVersions_Click(object sender, System.EventArgs e)
        {
            RefreshVersions();
        }

        /// <summary>
        /// Refreshes versions only when there is no SFTP manager or it reports SftpCmd.NONE, so no
        /// refresh starts while an SFTP command is running.
        /// </summary>
        private void timerSftp_Tick(object sender, System.EventArgs e)
        {
            if (m_sftpMgr == null || m_sftpMgr.CurrentCmd() == SftpCmd.NONE)
            {
                RefreshVersions();
            }
        }
    }
}
