using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorteRex
{
    partial class TkForm
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the form: the connection area, the unit pages in UnitTab order and the action
        /// pages in ActionTab order. Events are wired last, once every control exists.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new ToolTip(this.components);
            this.timerForm = new System.Windows.Forms.Timer(this.components) { Interval = 500 };
            this.timerSftp = new System.Windows.Forms.Timer(this.components) { Interval = 3600000 };
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.openFileDialog1 = new OpenFileDialog();
            this.saveFileDialog1 = new SaveFileDialog();
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            this.eventLog1.Log = "CR Toolbox";
            this.eventLog1.Source = "CrToolbox";
            this.eventLog1.EnableRaisingEvents = true;
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
            this.components.Add(this.eventLog1);
            this.SuspendLayout();

            // Menu
            this.helpToolStripMenuItem1 = new ToolStripMenuItem("Help");
            this.aboutToolStripMenuItem1 = new ToolStripMenuItem("About");
            this.registerToolStripMenuItem = new ToolStripMenuItem("Register");
            this.updateToolStripMenuItem = new ToolStripMenuItem("Update");
            this.internalToolStripMenuItem = new ToolStripMenuItem("Internal");
            ToolStripMenuItem helpToolStripMenuItem = new ToolStripMenuItem("Help", null, this.helpToolStripMenuItem1,
                this.aboutToolStripMenuItem1, this.registerToolStripMenuItem, this.updateToolStripMenuItem, this.internalToolStripMenuItem);
            MenuStrip menuStrip1 = new MenuStrip();
            menuStrip1.Items.Add(helpToolStripMenuItem);

            // Connection area: Internet (panelIp) or serial (panelSerial)
            this.radioBtnInternet = new RadioButton { Location = new Point(12, 30), Size = new Size(90, 20), Text = "Internet" };
            this.radioBtnSerial = new RadioButton { Location = new Point(545, 30), Size = new Size(90, 20), Text = "Serial" };
            this.radioBtnEthernet = new RadioButton { Location = new Point(8, 8), Size = new Size(85, 20), Text = "Ethernet" };
            this.radioBtnUsb = new RadioButton { Location = new Point(8, 32), Size = new Size(85, 20), Text = "USB" };
            this.comboBoxAdapter = new ComboBox { Location = new Point(100, 8), Size = new Size(300, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.labelLocalAddr = new Label { Location = new Point(410, 11), Size = new Size(100, 20) };
            this.comboBoxUserIps = new ComboBox { Location = new Point(100, 58), Size = new Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonAddIp = new Button { Location = new Point(310, 57), Text = "Add..." };
            this.buttonRemoveIp = new Button { Location = new Point(390, 57), Text = "Remove" };
            this.panelIp = new Panel { Name = "panelIp", Location = new Point(12, 52), Size = new Size(520, 90) };
            this.panelIp.Controls.AddRange(new Control[] { this.radioBtnEthernet, this.radioBtnUsb, this.comboBoxAdapter,
                this.labelLocalAddr, this.comboBoxUserIps, this.buttonAddIp, this.buttonRemoveIp });
            this.textBoxComPorts = new TextBox { Location = new Point(8, 8), Size = new Size(134, 74), Multiline = true };
            this.panelSerial = new Panel { Name = "panelSerial", Location = new Point(545, 52), Size = new Size(150, 90) };
            this.panelSerial.Controls.Add(this.textBoxComPorts);
            this.buttonRefresh = new Button { Location = new Point(710, 52), Size = new Size(110, 23), Text = "Refresh" };
            this.buttonRefreshVersions = new Button { Location = new Point(710, 82), Size = new Size(110, 23), Text = "Refresh Versions" };
            this.labelWarnings = new Label { Location = new Point(710, 115), Size = new Size(180, 20) };
            this.pictureBox1 = new PictureBox { Location = new Point(830, 30), Size = new Size(58, 45) };

            // Unit pages, in UnitTab order
            string[] unitTitles = { "QMOD", "ATSC 4K", "ATSC-SDI 4i", "ATSC-mini", "Tuners", "DXL", "QIP-D", "IP-SDI 4i", "ICC1-TC", "DX", "Server" };
            TabPage[] unitPages = new TabPage[unitTitles.Length];
            this.tabControlUnits = new TabControl { Location = new Point(12, 148), Size = new Size(876, 210) };
            for (int i = 0; i < unitTitles.Length; i++)
            {
                unitPages[i] = new TabPage(unitTitles[i]);
                this.tabControlUnits.Controls.Add(unitPages[i]);
            }
            this.listViewQmods = UnitListView("Name", "Version", "Status", IP_ADDR_HEADER, "MAC Address");
            this.listViewAtsc4K = UnitListView("Name", "Application", "Bootloader", "Decoder", IP_ADDR_HEADER, "MAC Address");
            this.listViewATSCSDI4I = UnitListView("Name", "Application", "Bootloader", "Decoder", IP_ADDR_HEADER, "MAC Address");
            this.listViewATSCmini = UnitListView("Name", "Application", "Bootloader", "Decoder", IP_ADDR_HEADER, "MAC Address");
            this.listViewTuners = UnitListView("Model", "Name", "Version", IP_ADDR_HEADER, "MAC Address");
            this.listViewDxl = UnitListView("Name", "Application", "Bootloader", IP_ADDR_HEADER, "MAC Address");
            this.listViewQipd = UnitListView("Name", "Device", "Application", "Bootloader", "Decoder", IP_ADDR_HEADER, "MAC Address");
            this.listViewIPSDI4i = UnitListView("Name", "Device", "Application", "Bootloader", "Decoder", IP_ADDR_HEADER, "MAC Address");
            this.listViewICC1TC = UnitListView("Name", "Device", "Application", "Bootloader", "Decoder", IP_ADDR_HEADER, "MAC Address");
            this.listViewDx = UnitListView("Name", "Version", "ID", IP_ADDR_HEADER);
            this.checkBoxAll = new CheckBox { Dock = DockStyle.Top, Text = "All" };
            unitPages[(int)UnitTab.QMOD].Controls.Add(this.listViewQmods);
            unitPages[(int)UnitTab.ATSC_4K].Controls.Add(this.listViewAtsc4K);
            unitPages[(int)UnitTab.ATSC_SDI_4I].Controls.Add(this.listViewATSCSDI4I);
            unitPages[(int)UnitTab.ATSC_MINI].Controls.Add(this.listViewATSCmini);
            unitPages[(int)UnitTab.TUNER].Controls.Add(this.listViewTuners);
            unitPages[(int)UnitTab.DXL].Controls.Add(this.listViewDxl);
            unitPages[(int)UnitTab.QIPD].Controls.AddRange(new Control[] { this.listViewQipd, this.checkBoxAll });
            unitPages[(int)UnitTab.IP_SDI_4I].Controls.Add(this.listViewIPSDI4i);
            unitPages[(int)UnitTab.ICC1TC].Controls.Add(this.listViewICC1TC);
            unitPages[(int)UnitTab.DX].Controls.Add(this.listViewDx);

            // Action pages, in ActionTab order; SetActionTabPages shows the set of each unit page
            string[] actionTitles = { "QMOD Update", "Command", "Debug Package", "Advanced", "Firmware Pack", "DXL Update", "Serial",
                "Manuals", "Server", "Recommended", "App/BL Update", "Channel Map", "Pack Update", "TC Update", "TFTP" };
            TabPage[] actionPages = new TabPage[actionTitles.Length];
            this.tabControlActions = new TabControl { Location = new Point(12, 364), Size = new Size(876, 304) };
            for (int i = 0; i < actionTitles.Length; i++)
            {
                actionPages[i] = new TabPage(actionTitles[i]);
                this.tabControlActions.Controls.Add(actionPages[i]);
            }

            // QMOD_UPDATE
            this.buttonUpdateBrowse = new Button { Location = new Point(10, 10), Text = "Folder..." };
            this.labelUpdateDir = new Label { Location = new Point(95, 14), Size = new Size(410, 20) };
            this.buttonUpdateDownload = new Button { Location = new Point(10, 40), Text = "Download" };
            this.labelQmodDownload = new Label { Location = new Point(95, 44), Size = new Size(410, 20) };
            this.comboBoxQmodVer = new ComboBox { Location = new Point(10, 72), Size = new Size(160, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonStartUpdate = new Button { Location = new Point(180, 71), Text = "Start" };
            this.buttonSkipUpdate = new Button { Location = new Point(260, 71), Text = "Skip" };
            this.progressBarUpdate = new ProgressBar { Location = new Point(10, 104), Size = new Size(495, 20) };
            this.labelUpdateStatus = new Label { Location = new Point(10, 130), Size = new Size(400, 20) };
            this.labelElapsedTime = new Label { Location = new Point(420, 130), Size = new Size(85, 20) };
            this.buttonViewLogFile = new Button { Location = new Point(10, 160), Text = "View Log" };
            this.buttonSaveLogFile = new Button { Location = new Point(90, 160), Text = "Save Log" };
            this.textBoxStatus = new TextBox { Location = new Point(515, 10), Size = new Size(345, 250), Multiline = true, ScrollBars = ScrollBars.Vertical };
            actionPages[(int)ActionTab.QMOD_UPDATE].Controls.AddRange(new Control[] { this.buttonUpdateBrowse, this.labelUpdateDir,
                this.buttonUpdateDownload, this.labelQmodDownload, this.comboBoxQmodVer, this.buttonStartUpdate, this.buttonSkipUpdate,
                this.progressBarUpdate, this.labelUpdateStatus, this.labelElapsedTime, this.buttonViewLogFile, this.buttonSaveLogFile,
                this.textBoxStatus });

            // COMMAND
            this.textBoxCmd = new TextBox { Location = new Point(10, 10), Size = new Size(420, 20) };
            this.buttonClearCmd = new Button { Location = new Point(440, 9), Text = "Clear" };
            this.textBoxTx = new TextBox { Location = new Point(10, 40), Size = new Size(420, 220), Multiline = true, ScrollBars = ScrollBars.Vertical };
            this.textBoxRx = new TextBox { Location = new Point(440, 40), Size = new Size(420, 220), Multiline = true, ScrollBars = ScrollBars.Vertical };
            actionPages[(int)ActionTab.COMMAND].Controls.AddRange(new Control[] { this.textBoxCmd, this.buttonClearCmd, this.textBoxTx, this.textBoxRx });

            // QMOD_DEBUG
            this.comboBoxDbgPkg = new ComboBox { Location = new Point(10, 10), Size = new Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonGetDbgPkg = new Button { Location = new Point(220, 9), Size = new Size(130, 23), Text = "Get Debug Package" };
            this.labelGetDbgPkg = new Label { Location = new Point(360, 13), Size = new Size(400, 20) };
            this.labelDbgPkgPath = new Label { Location = new Point(10, 40), Size = new Size(750, 20) };
            this.richTextBoxDescription = new RichTextBox { Location = new Point(10, 65), Size = new Size(500, 190) };
            this.buttonViewDbgFile = new Button { Location = new Point(520, 65), Size = new Size(90, 23), Text = "View File" };
            this.buttonOpenDbgFolder = new Button { Location = new Point(520, 95), Size = new Size(90, 23), Text = "Open Folder" };
            this.buttonClearDbgPkg = new Button { Location = new Point(520, 125), Size = new Size(90, 23), Text = "Clear" };
            actionPages[(int)ActionTab.QMOD_DEBUG].Controls.AddRange(new Control[] { this.comboBoxDbgPkg, this.buttonGetDbgPkg,
                this.labelGetDbgPkg, this.labelDbgPkgPath, this.richTextBoxDescription, this.buttonViewDbgFile, this.buttonOpenDbgFolder,
                this.buttonClearDbgPkg });

            // QMOD_ADVANCED
            this.comboBoxGetClone = new ComboBox { Location = new Point(10, 10), Size = new Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonCloneCreate = new Button { Location = new Point(220, 9), Text = "Create" };
            this.buttonCloneRead = new Button { Location = new Point(300, 9), Text = "Read" };
            this.buttonCloneBrowse = new Button { Location = new Point(380, 9), Text = "Browse..." };
            this.labelCreateClone = new Label { Location = new Point(10, 40), Size = new Size(750, 20) };
            this.labelExistingData = new Label { Location = new Point(10, 65), Size = new Size(750, 20) };
            this.comboBoxSendClone = new ComboBox { Location = new Point(10, 100), Size = new Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonSendClone = new Button { Location = new Point(220, 99), Text = "Send" };
            this.checkBoxOmitIp = new CheckBox { Location = new Point(305, 100), Size = new Size(200, 20), Text = "Omit IP settings" };
            this.labelSendClone = new Label { Location = new Point(10, 130), Size = new Size(750, 20) };
            actionPages[(int)ActionTab.QMOD_ADVANCED].Controls.AddRange(new Control[] { this.comboBoxGetClone, this.buttonCloneCreate,
                this.buttonCloneRead, this.buttonCloneBrowse, this.labelCreateClone, this.labelExistingData, this.comboBoxSendClone,
                this.buttonSendClone, this.checkBoxOmitIp, this.labelSendClone });

            // TUNER_FWPACK
            this.radioBtnAtscP1 = new RadioButton { Location = new Point(10, 10), Size = new Size(90, 20), Text = "ATSC+1" };
            this.radioBtnAtsc4 = new RadioButton { Location = new Point(100, 10), Size = new Size(90, 20), Text = "ATSC 4" };
            this.radioBtnAtscPSdi = new RadioButton { Location = new Point(190, 10), Size = new Size(90, 20), Text = "ATSC+SDI" };
            this.radioBtnAtscSdi4 = new RadioButton { Location = new Point(280, 10), Size = new Size(100, 20), Text = "ATSC-SDI 4" };
            this.buttonDownloadBrowse = new Button { Location = new Point(10, 40), Text = "Folder..." };
            this.labelFpDirectory = new Label { Location = new Point(95, 44), Size = new Size(600, 20) };
            this.buttonDownload = new Button { Location = new Point(10, 70), Text = "Download" };
            this.buttonOpenFolder = new Button { Location = new Point(90, 70), Size = new Size(90, 23), Text = "Open Folder" };
            this.labelFpStatus = new Label { Location = new Point(190, 74), Size = new Size(500, 20) };
            this.progressBarDownload = new ProgressBar { Location = new Point(10, 102), Size = new Size(500, 20) };
            this.richTextBoxUpdateHD = new RichTextBox { Location = new Point(10, 132), Size = new Size(420, 125) };
            this.richTextBoxUpdateS37 = new RichTextBox { Location = new Point(440, 132), Size = new Size(420, 125) };
            actionPages[(int)ActionTab.TUNER_FW_PACK].Controls.AddRange(new Control[] { this.radioBtnAtscP1, this.radioBtnAtsc4,
                this.radioBtnAtscPSdi, this.radioBtnAtscSdi4, this.buttonDownloadBrowse, this.labelFpDirectory, this.buttonDownload,
                this.buttonOpenFolder, this.labelFpStatus, this.progressBarDownload, this.richTextBoxUpdateHD, this.richTextBoxUpdateS37 });

            // DXL_FW_UPDATE
            this.buttonDxlUpdateFolder = new Button { Location = new Point(10, 10), Text = "Folder..." };
            this.labelDxlUpdateDir = new Label { Location = new Point(95, 14), Size = new Size(600, 20) };
            this.buttonDxlUpdateDownload = new Button { Location = new Point(10, 40), Text = "Download" };
            this.labelDxlDownload = new Label { Location = new Point(95, 44), Size = new Size(600, 20) };
            this.checkBoxUpdateApp = new CheckBox { Location = new Point(10, 75), Size = new Size(110, 20), Text = "Application" };
            this.comboBoxDxlAppVer = new ComboBox { Location = new Point(130, 73), Size = new Size(150, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.checkBoxUpdateBl = new CheckBox { Location = new Point(10, 105), Size = new Size(110, 20), Text = "Bootloader" };
            this.comboBoxDxlBlVer = new ComboBox { Location = new Point(130, 103), Size = new Size(150, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonDxlUpdateStart = new Button { Location = new Point(300, 72), Text = "Start" };
            this.buttonCancelDxl = new Button { Location = new Point(300, 102), Text = "Cancel" };
            this.progressBarDxlUpdate = new ProgressBar { Location = new Point(10, 140), Size = new Size(500, 20), Maximum = 150 };
            this.labelDxlUpdateDevice = new Label { Location = new Point(10, 166), Size = new Size(400, 20) };
            this.labelDxlUpdateElapsed = new Label { Location = new Point(420, 166), Size = new Size(90, 20) };
            actionPages[(int)ActionTab.DXL_UPDATE].Controls.AddRange(new Control[] { this.buttonDxlUpdateFolder, this.labelDxlUpdateDir,
                this.buttonDxlUpdateDownload, this.labelDxlDownload, this.checkBoxUpdateApp, this.comboBoxDxlAppVer, this.checkBoxUpdateBl,
                this.comboBoxDxlBlVer, this.buttonDxlUpdateStart, this.buttonCancelDxl, this.progressBarDxlUpdate, this.labelDxlUpdateDevice,
                this.labelDxlUpdateElapsed });

            // DRIVER: the baud rates the serial search tries; each box's text is its rate
            this.checkBox300 = new CheckBox { Text = "300" };
            this.checkBox600 = new CheckBox { Text = "600" };
            this.checkBox1200 = new CheckBox { Text = "1200" };
            this.checkBox2400 = new CheckBox { Text = "2400" };
            this.checkBox4800 = new CheckBox { Text = "4800" };
            this.checkBox9600 = new CheckBox { Text = "9600" };
            this.checkBox19200 = new CheckBox { Text = "19200" };
            this.checkBox38400 = new CheckBox { Text = "38400" };
            this.checkBox115200 = new CheckBox { Text = "115200" };
            this.checkBox230400 = new CheckBox { Text = "230400" };
            this.checkBox256000 = new CheckBox { Text = "256000" };
            this.checkBox460800 = new CheckBox { Text = "460800" };
            CheckBox[] baudRateBoxes = { this.checkBox300, this.checkBox600, this.checkBox1200, this.checkBox2400, this.checkBox4800,
                this.checkBox9600, this.checkBox19200, this.checkBox38400, this.checkBox115200, this.checkBox230400, this.checkBox256000,
                this.checkBox460800 };
            for (int i = 0; i < baudRateBoxes.Length; i++)
            {
                baudRateBoxes[i].Location = new Point(10 + (i % 4) * 110, 10 + (i / 4) * 28);
                baudRateBoxes[i].MouseUp += this.checkBoxBaudRate_MouseUp;
            }
            actionPages[(int)ActionTab.DRIVER].Controls.AddRange(baudRateBoxes);

            // MANUALS
            this.labelManualsFolder = new Label { Location = new Point(10, 14), Size = new Size(500, 20) };
            this.buttonManualsDownload = new Button { Location = new Point(10, 40), Text = "Download" };
            this.buttonManualsOpenFolder = new Button { Location = new Point(90, 40), Size = new Size(90, 23), Text = "Open Folder" };
            this.progressBarManuals = new ProgressBar { Location = new Point(10, 75), Size = new Size(500, 20) };
            this.labelManuals = new Label { Location = new Point(10, 101), Size = new Size(500, 20) };
            this.listViewManuals = new ListView { Location = new Point(520, 10), Size = new Size(340, 250), View = View.Details, CheckBoxes = true };
            this.listViewManuals.Columns.Add("Manual", 220);
            this.listViewManuals.Columns.Add("Folder", 100);
            actionPages[(int)ActionTab.MANUALS].Controls.AddRange(new Control[] { this.labelManualsFolder, this.buttonManualsDownload,
                this.buttonManualsOpenFolder, this.progressBarManuals, this.labelManuals, this.listViewManuals });

            // SERVER (SFTP), with the TFTP server that the units reach
            this.labelSftpSrvStatus = new Label { Location = new Point(10, 10), Size = new Size(420, 20) };
            this.textBoxSftpStatus = new TextBox { Location = new Point(10, 35), Size = new Size(420, 225), Multiline = true, ScrollBars = ScrollBars.Vertical };
            this.labelTftpSrvStatus = new Label { Location = new Point(440, 10), Size = new Size(420, 20) };
            this.textBoxTftp = new TextBox { Location = new Point(440, 35), Size = new Size(420, 190), Multiline = true, ScrollBars = ScrollBars.Vertical };
            this.buttonBrowse = new Button { Location = new Point(440, 235), Text = "Folder..." };
            this.labelTftpDir = new Label { Location = new Point(525, 239), Size = new Size(335, 20) };
            actionPages[(int)ActionTab.SERVER].Controls.AddRange(new Control[] { this.labelSftpSrvStatus, this.textBoxSftpStatus,
                this.labelTftpSrvStatus, this.textBoxTftp, this.buttonBrowse, this.labelTftpDir });

            // APP_BL_UPDATE (TB_DEC_ADV_UPDATE)
            this.labelQipdAdvUpdateDir = new Label { Location = new Point(10, 14), Size = new Size(600, 20) };
            this.checkBoxQipdApp = new CheckBox { Location = new Point(10, 45), Size = new Size(110, 20), Text = "Application" };
            this.comboBoxQipdApp = new ComboBox { Location = new Point(130, 43), Size = new Size(150, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.checkBoxQipdBl = new CheckBox { Location = new Point(10, 75), Size = new Size(110, 20), Text = "Bootloader" };
            this.comboBoxQipdBl = new ComboBox { Location = new Point(130, 73), Size = new Size(150, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonQipdStart = new Button { Location = new Point(300, 42), Text = "Start" };
            this.buttonQipdCancel = new Button { Location = new Point(300, 72), Text = "Cancel" };
            this.progressBarQipdUpdate = new ProgressBar { Location = new Point(10, 110), Size = new Size(500, 20), Maximum = 150 };
            this.labelQipd = new Label { Location = new Point(10, 136), Size = new Size(400, 20) };
            this.labelQipdElapsed = new Label { Location = new Point(420, 136), Size = new Size(90, 20) };
            actionPages[(int)ActionTab.TB_DEC_ADV_UPDATE].Controls.AddRange(new Control[] { this.labelQipdAdvUpdateDir, this.checkBoxQipdApp,
                this.comboBoxQipdApp, this.checkBoxQipdBl, this.comboBoxQipdBl, this.buttonQipdStart, this.buttonQipdCancel,
                this.progressBarQipdUpdate, this.labelQipd, this.labelQipdElapsed });

            // QIPD_CH_MAP
            this.radioBtnQipd = new RadioButton { Location = new Point(10, 10), Size = new Size(80, 20), Text = "QIP-D" };
            this.comboBoxQipdChMap = new ComboBox { Location = new Point(95, 9), Size = new Size(200, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.radioBtnQipdFile = new RadioButton { Location = new Point(10, 38), Size = new Size(80, 20), Text = "File" };
            this.labelQipdFile = new Label { Location = new Point(95, 41), Size = new Size(300, 20) };
            this.buttonQipdCreateFile = new Button { Location = new Point(410, 8), Size = new Size(90, 23), Text = "Create File..." };
            this.buttonQipdGetFile = new Button { Location = new Point(410, 37), Size = new Size(90, 23), Text = "Open File..." };
            this.listViewChMap = new ListView { Location = new Point(10, 68), Size = new Size(560, 140), View = View.Details, CheckBoxes = true };
            foreach (string column in new string[] { "Channel", "Name", "Program", "Mode", "IP Address", "Port" })
            {
                this.listViewChMap.Columns.Add(column, 90);
            }
            this.labelQipdCh = new Label { Location = new Point(585, 71), Size = new Size(80, 20), Text = "Channel" };
            this.textBoxQipdCh = new TextBox { Location = new Point(670, 68), Size = new Size(120, 20) };
            this.labelQipdChName = new Label { Location = new Point(585, 97), Size = new Size(80, 20), Text = "Name" };
            this.textBoxQipdChName = new TextBox { Location = new Point(670, 94), Size = new Size(120, 20) };
            this.labelQipdProg = new Label { Location = new Point(585, 123), Size = new Size(80, 20), Text = "Program" };
            this.textBoxQipdProg = new TextBox { Location = new Point(670, 120), Size = new Size(120, 20) };
            this.comboBoxQipdMode = new ComboBox { Location = new Point(670, 146), Size = new Size(120, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.comboBoxQipdMode.Items.AddRange(new object[] { "UDP", "RTP" });
            this.labelQipdIpAddr = new Label { Location = new Point(585, 175), Size = new Size(80, 20), Text = "IP Address" };
            this.textBoxQipdIpAddr = new TextBox { Location = new Point(670, 172), Size = new Size(120, 20) };
            this.labelQipdPort = new Label { Location = new Point(585, 201), Size = new Size(80, 20), Text = "Port" };
            this.textBoxQipdPort = new TextBox { Location = new Point(670, 198), Size = new Size(120, 20) };
            this.buttonQipdAdd = new Button { Location = new Point(10, 216), Text = "Add" };
            this.buttonQipdRemove = new Button { Location = new Point(90, 216), Text = "Remove" };
            this.buttonQipdSend = new Button { Location = new Point(170, 216), Text = "Send" };
            this.progressBarQipdSendTo = new ProgressBar { Location = new Point(255, 218), Size = new Size(200, 20) };
            this.labelQipdSendTo = new Label { Location = new Point(465, 221), Size = new Size(300, 20) };
            actionPages[(int)ActionTab.QIPD_CH_MAP].Controls.AddRange(new Control[] { this.radioBtnQipd, this.comboBoxQipdChMap,
                this.radioBtnQipdFile, this.labelQipdFile, this.buttonQipdCreateFile, this.buttonQipdGetFile, this.listViewChMap,
                this.labelQipdCh, this.textBoxQipdCh, this.labelQipdChName, this.textBoxQipdChName, this.labelQipdProg, this.textBoxQipdProg,
                this.comboBoxQipdMode, this.labelQipdIpAddr, this.textBoxQipdIpAddr, this.labelQipdPort, this.textBoxQipdPort,
                this.buttonQipdAdd, this.buttonQipdRemove, this.buttonQipdSend, this.progressBarQipdSendTo, this.labelQipdSendTo });

            // QIPD_UPDATE (TB_DEC_UPDATE)
            this.buttonQipdUpdateFolder = new Button { Location = new Point(10, 10), Text = "Folder..." };
            this.labelQipdUpdateDir = new Label { Location = new Point(95, 14), Size = new Size(410, 20) };
            this.buttonQipdDownload = new Button { Location = new Point(10, 40), Text = "Download" };
            this.labelQipdDownload = new Label { Location = new Point(95, 44), Size = new Size(410, 20) };
            this.comboBoxQipdPack = new ComboBox { Location = new Point(10, 72), Size = new Size(160, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonQipdPackStart = new Button { Location = new Point(180, 71), Text = "Start" };
            this.buttonQipdPackCancel = new Button { Location = new Point(260, 71), Text = "Cancel" };
            this.progressBarQipdPack = new ProgressBar { Location = new Point(10, 104), Size = new Size(495, 20), Maximum = 150 };
            this.labelQipdPack = new Label { Location = new Point(10, 130), Size = new Size(400, 20) };
            this.labelQipdPackElapsed = new Label { Location = new Point(420, 130), Size = new Size(85, 20) };
            this.labelQipdUpdateWarning = new Label { Location = new Point(10, 160), Size = new Size(495, 20), Text = "Pack updates reach the units over the LAN only." };
            this.textBoxQipdPackStatus = new TextBox { Location = new Point(515, 10), Size = new Size(345, 250), Multiline = true, ScrollBars = ScrollBars.Vertical };
            actionPages[(int)ActionTab.TB_DEC_UPDATE].Controls.AddRange(new Control[] { this.buttonQipdUpdateFolder, this.labelQipdUpdateDir,
                this.buttonQipdDownload, this.labelQipdDownload, this.comboBoxQipdPack, this.buttonQipdPackStart, this.buttonQipdPackCancel,
                this.progressBarQipdPack, this.labelQipdPack, this.labelQipdPackElapsed, this.labelQipdUpdateWarning, this.textBoxQipdPackStatus });

            // TC_UPDATE
            this.buttonTCUpdateFolder = new Button { Location = new Point(10, 10), Text = "Folder..." };
            this.labelTCUpdateDir = new Label { Location = new Point(95, 14), Size = new Size(600, 20) };
            this.buttonTCDownload = new Button { Location = new Point(10, 40), Text = "Download" };
            this.labelTCDownload = new Label { Location = new Point(95, 44), Size = new Size(600, 20) };
            this.checkBoxTCApp = new CheckBox { Location = new Point(10, 75), Size = new Size(110, 20), Text = "Application" };
            this.comboBoxTCApp = new ComboBox { Location = new Point(130, 73), Size = new Size(150, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.checkBoxTCBl = new CheckBox { Location = new Point(10, 105), Size = new Size(110, 20), Text = "Bootloader" };
            this.comboBoxTCBl = new ComboBox { Location = new Point(130, 103), Size = new Size(150, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.buttonTCStart = new Button { Location = new Point(300, 72), Text = "Start" };
            this.buttonTCCancel = new Button { Location = new Point(300, 102), Text = "Cancel" };
            this.progressBarTCUpdate = new ProgressBar { Location = new Point(10, 140), Size = new Size(500, 20), Maximum = 150 };
            this.labelTC = new Label { Location = new Point(10, 166), Size = new Size(400, 20) };
            this.labelTCElapsed = new Label { Location = new Point(420, 166), Size = new Size(90, 20) };
            actionPages[(int)ActionTab.TC_UPDATE].Controls.AddRange(new Control[] { this.buttonTCUpdateFolder, this.labelTCUpdateDir,
                this.buttonTCDownload, this.labelTCDownload, this.checkBoxTCApp, this.comboBoxTCApp, this.checkBoxTCBl, this.comboBoxTCBl,
                this.buttonTCStart, this.buttonTCCancel, this.progressBarTCUpdate, this.labelTC, this.labelTCElapsed });

            // TkForm
            this.ClientSize = new Size(900, 680);
            this.Controls.AddRange(new Control[] { this.tabControlActions, this.tabControlUnits, this.pictureBox1, this.labelWarnings,
                this.buttonRefreshVersions, this.buttonRefresh, this.panelSerial, this.radioBtnSerial, this.panelIp, this.radioBtnInternet,
                menuStrip1 });
            this.MainMenuStrip = menuStrip1;
            this.Text = TkMisc.TOOLBOX_CAPTION;

            // Events
            this.Load += this.TkForm_Load;
            this.Shown += this.TkForm_Shown;
            this.FormClosing += this.TkForm_FormClosing;
            this.timerForm.Tick += this.timerForm_Tick;
            this.timerSftp.Tick += this.timerSftp_Tick;
            this.eventLog1.EntryWritten += this.eventLog1_EntryWritten;
            this.helpToolStripMenuItem1.Click += this.helpToolStripMenuItem1_Click;
            this.aboutToolStripMenuItem1.Click += this.aboutToolStripMenuItem1_Click;
            this.registerToolStripMenuItem.Click += this.registerToolStripMenuItem_Click;
            this.updateToolStripMenuItem.Click += this.updateToolStripMenuItem_Click;
            this.internalToolStripMenuItem.Click += this.internalToolStripMenuItem_Click;
            this.radioBtnInternet.MouseUp += this.radioBtnInternet_MouseUp;
            this.radioBtnInternet.CheckedChanged += this.radioBtnInternet_CheckedChanged;
            this.radioBtnSerial.MouseUp += this.radioBtnSerial_MouseUp;
            this.radioBtnSerial.CheckedChanged += this.radioBtnSerial_CheckedChanged;
            this.radioBtnEthernet.MouseUp += this.radioBtnEthernet_MouseUp;
            this.radioBtnUsb.MouseUp += this.radioBtnUsb_MouseUp;
            this.radioBtnInternet.TabStopChanged += this.radioBtn_TabStopChanged;
            this.radioBtnSerial.TabStopChanged += this.radioBtn_TabStopChanged;
            this.radioBtnEthernet.TabStopChanged += this.radioBtn_TabStopChanged;
            this.radioBtnUsb.TabStopChanged += this.radioBtn_TabStopChanged;
            this.comboBoxAdapter.SelectionChangeCommitted += this.comboBoxAdapter_SelectionChangeCommitted;
            this.comboBoxAdapter.SelectedIndexChanged += this.comboBoxAdapter_SelectedIndexChanged;
            this.buttonAddIp.Click += this.buttonAddIp_Click;
            this.buttonRemoveIp.Click += this.buttonRemoveIp_Click;
            this.textBoxComPorts.Enter += this.textBoxComPorts_Enter;
            this.textBoxComPorts.TextChanged += this.textBoxComPorts_TextChanged;
            this.buttonRefresh.Click += this.buttonRefresh_Click;
            this.buttonRefreshVersions.Click += this.buttonRefreshVersions_Click;
            this.tabControlUnits.Selecting += this.tabControlUnits_Selecting;
            this.tabControlUnits.SelectedIndexChanged += this.tabControlUnits_SelectedIndexChanged;
            this.tabControlActions.Selecting += this.tabControlActions_Selecting;
            this.tabControlActions.SelectedIndexChanged += this.tabControlActions_SelectedIndexChanged;
            this.listViewQmods.ItemChecked += this.listView_ItemChecked;
            this.listViewAtsc4K.ItemChecked += this.listView_ItemChecked;
            this.listViewATSCSDI4I.ItemChecked += this.listView_ItemChecked;
            this.listViewATSCmini.ItemChecked += this.listView_ItemChecked;
            this.listViewTuners.ItemChecked += this.listViewSingle_ItemChecked;
            this.listViewDxl.ItemChecked += this.listViewSingle_ItemChecked;
            this.listViewQipd.ItemChecked += this.listView_ItemChecked;
            this.listViewIPSDI4i.ItemChecked += this.listView_ItemChecked;
            this.listViewICC1TC.ItemChecked += this.listView_ItemChecked;
            this.listViewDx.ItemChecked += this.listView_ItemChecked;
            this.checkBoxAll.Click += this.checkBoxAll_Click;
            this.buttonUpdateBrowse.Click += this.buttonUpdateBrowse_Click;
            this.buttonUpdateDownload.Click += this.buttonUpdateDownload_Click;
            this.comboBoxQmodVer.SelectionChangeCommitted += this.comboBoxQmodVer_SelectionChangeCommitted;
            this.comboBoxQmodVer.MouseDown += this.comboBoxQmodVer_MouseDown;
            this.buttonStartUpdate.Click += this.buttonStartUpdate_Click;
            this.buttonSkipUpdate.Click += this.buttonSkipUpdate_Click;
            this.buttonViewLogFile.Click += this.buttonViewLogFile_Click;
            this.buttonSaveLogFile.Click += this.buttonSaveLogFile_Click;
            this.textBoxCmd.KeyDown += this.textBoxCmd_KeyDown;
            this.buttonClearCmd.Click += this.buttonClearCmd_Click;
            this.comboBoxDbgPkg.SelectedIndexChanged += this.comboBoxDbgPkg_SelectedIndexChanged;
            this.buttonGetDbgPkg.Click += this.buttonGetDbgPkg_Click;
            this.buttonViewDbgFile.Click += this.buttonViewDbgFile_Click;
            this.buttonOpenDbgFolder.Click += this.buttonOpenDbgFolder_Click;
            this.buttonClearDbgPkg.Click += this.buttonClearDbgPkg_Click;
            this.comboBoxGetClone.SelectionChangeCommitted += this.comboBoxGetClone_SelectionChangeCommitted;
            this.buttonCloneCreate.Click += this.buttonCloneCreate_Click;
            this.buttonCloneRead.Click += this.buttonCloneRead_Click;
            this.buttonCloneBrowse.Click += this.buttonCloneBrowse_Click;
            this.buttonSendClone.Click += this.buttonSendClone_Click;
            this.radioBtnAtscP1.Click += this.radioBtnAtscPlus_Click;
            this.radioBtnAtscPSdi.Click += this.radioBtnAtscPlus_Click;
            this.radioBtnAtsc4.Click += this.radioBtnAtscFour_Click;
            this.radioBtnAtscSdi4.Click += this.radioBtnAtscFour_Click;
            this.buttonDownloadBrowse.Click += this.buttonDownloadBrowse_Click;
            this.buttonDownload.Click += this.buttonDownload_Click;
            this.buttonOpenFolder.Click += this.buttonOpenFolder_Click;
            this.buttonDxlUpdateFolder.Click += this.buttonDxlUpdateFolder_Click;
            this.buttonDxlUpdateDownload.Click += this.buttonDxlUpdateDownload_Click;
            this.comboBoxDxlAppVer.MouseDown += this.comboBoxDxlAppVer_MouseDown;
            this.comboBoxDxlAppVer.SelectionChangeCommitted += this.comboBoxDxlAppVer_SelectionChangeCommitted;
            this.comboBoxDxlBlVer.MouseDown += this.comboBoxDxlBlVer_MouseDown;
            this.comboBoxDxlBlVer.SelectionChangeCommitted += this.comboBoxDxlBlVer_SelectionChangeCommitted;
            this.buttonDxlUpdateStart.Click += this.buttonDxlUpdateStart_Click;
            this.buttonCancelDxl.Click += this.buttonCancelDxl_Click;
            this.buttonManualsDownload.Click += this.buttonManualsDownload_Click;
            this.buttonManualsOpenFolder.Click += this.buttonManualsOpenFolder_Click;
            this.buttonBrowse.Click += this.buttonBrowse_Click;
            this.comboBoxQipdApp.MouseDown += this.comboBoxQipdApp_MouseDown;
            this.comboBoxQipdApp.SelectionChangeCommitted += this.comboBoxQipdApp_SelectionChangeCommitted;
            this.comboBoxQipdBl.MouseDown += this.comboBoxQipdBl_MouseDown;
            this.comboBoxQipdBl.SelectionChangeCommitted += this.comboBoxQipdBl_SelectionChangeCommitted;
            this.buttonQipdStart.Click += this.buttonQipdStart_Click;
            this.buttonQipdCancel.Click += this.buttonQipdCancel_Click;
            this.radioBtnQipd.MouseUp += this.radioBtnQipd_MouseUp;
            this.radioBtnQipdFile.MouseUp += this.radioBtnQipdFile_MouseUp;
            this.comboBoxQipdChMap.SelectionChangeCommitted += this.comboBoxQipdChMap_SelectionChangeCommitted;
            this.buttonQipdCreateFile.Click += this.buttonQipdCreateFile_Click;
            this.buttonQipdGetFile.Click += this.buttonQipdGetFile_Click;
            this.listViewChMap.ItemChecked += this.listViewChMap_ItemChecked;
            this.buttonQipdAdd.Click += this.buttonQipdAdd_Click;
            this.buttonQipdRemove.Click += this.buttonQipdRemove_Click;
            this.buttonQipdSend.Click += this.buttonQipdSend_Click;
            this.buttonQipdUpdateFolder.Click += this.buttonQipdUpdateFolder_Click;
            this.buttonQipdDownload.Click += this.buttonQipdDownload_Click;
            this.comboBoxQipdPack.SelectionChangeCommitted += this.comboBoxQipdPack_SelectionChangeCommitted;
            this.comboBoxQipdPack.MouseDown += this.comboBoxQipdPack_MouseDown;
            this.buttonQipdPackStart.Click += this.buttonQipdPackStart_Click;
            this.buttonQipdPackCancel.Click += this.buttonQipdPackCancel_Click;
            this.buttonTCUpdateFolder.Click += this.buttonTCUpdateFolder_Click;
            this.buttonTCDownload.Click += this.buttonTCDownload_Click;
            this.comboBoxTCApp.MouseDown += this.comboBoxTCApp_MouseDown;
            this.comboBoxTCApp.SelectionChangeCommitted += this.comboBoxTCApp_SelectionChangeCommitted;
            this.comboBoxTCBl.MouseDown += this.comboBoxTCBl_MouseDown;
            this.comboBoxTCBl.SelectionChangeCommitted += this.comboBoxTCBl_SelectionChangeCommitted;
            this.buttonTCStart.Click += this.buttonTCStart_Click;
            this.buttonTCCancel.Click += this.buttonTCCancel_Click;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// A unit list: one row per unit, checked rows are the units an action works on, a
        /// double-click opens the unit's web page.
        /// </summary>
        private ListView UnitListView(params string[] columns)
        {
            ListView listView = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true };
            foreach (string column in columns)
            {
                listView.Columns.Add(column, 110);
            }
            listView.ItemCheck += this.listView_ItemCheck;
            listView.MouseDoubleClick += this.listView_MouseDoubleClick;
            return listView;
        }

        private ToolTip toolTip1;
        private System.Windows.Forms.Timer timerForm, timerSftp;
        private FolderBrowserDialog folderBrowserDialog1;
        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;
        private System.Diagnostics.EventLog eventLog1;
        private PictureBox pictureBox1;
        private ToolStripMenuItem helpToolStripMenuItem1, aboutToolStripMenuItem1, registerToolStripMenuItem;
        private ListView listViewQmods, listViewAtsc4K, listViewATSCSDI4I, listViewATSCmini, listViewTuners, listViewDxl, listViewQipd,
            listViewIPSDI4i, listViewICC1TC, listViewDx, listViewChMap, listViewManuals;
        private Button buttonAddIp, buttonRemoveIp, buttonRefreshVersions, buttonUpdateBrowse, buttonUpdateDownload, buttonStartUpdate,
            buttonSkipUpdate, buttonViewLogFile, buttonSaveLogFile, buttonClearCmd, buttonGetDbgPkg, buttonViewDbgFile, buttonOpenDbgFolder,
            buttonClearDbgPkg, buttonCloneCreate, buttonCloneRead, buttonCloneBrowse, buttonSendClone, buttonDownloadBrowse, buttonDownload,
            buttonOpenFolder, buttonDxlUpdateFolder, buttonDxlUpdateDownload, buttonDxlUpdateStart, buttonCancelDxl, buttonManualsDownload,
            buttonManualsOpenFolder, buttonBrowse, buttonQipdStart, buttonQipdCancel, buttonQipdCreateFile, buttonQipdGetFile, buttonQipdAdd,
            buttonQipdRemove, buttonQipdSend, buttonQipdUpdateFolder, buttonQipdPackStart, buttonQipdPackCancel, buttonTCUpdateFolder,
            buttonTCStart, buttonTCCancel;
        private Label labelWarnings, labelUpdateDir, labelQmodDownload, labelUpdateStatus, labelElapsedTime, labelGetDbgPkg, labelDbgPkgPath,
            labelCreateClone, labelExistingData, labelSendClone, labelFpDirectory, labelFpStatus, labelDxlUpdateDir, labelDxlDownload,
            labelDxlUpdateDevice, labelDxlUpdateElapsed, labelManualsFolder, labelManuals, labelSftpSrvStatus, labelTftpSrvStatus, labelTftpDir,
            labelQipd, labelQipdElapsed, labelQipdFile, labelQipdCh, labelQipdChName, labelQipdProg, labelQipdIpAddr, labelQipdPort,
            labelQipdSendTo, labelQipdDownload, labelQipdPack, labelQipdPackElapsed, labelTCDownload, labelTC, labelTCElapsed;
        private CheckBox checkBoxAll, checkBoxOmitIp, checkBoxUpdateApp, checkBoxUpdateBl, checkBoxQipdApp, checkBoxQipdBl, checkBoxTCApp,
            checkBoxTCBl, checkBox300, checkBox600, checkBox1200, checkBox2400, checkBox4800, checkBox9600, checkBox19200, checkBox38400,
            checkBox115200, checkBox230400, checkBox256000, checkBox460800;
        private ComboBox comboBoxQmodVer, comboBoxDbgPkg, comboBoxGetClone, comboBoxSendClone, comboBoxDxlAppVer, comboBoxDxlBlVer,
            comboBoxQipdApp, comboBoxQipdBl, comboBoxQipdChMap, comboBoxQipdMode, comboBoxQipdPack, comboBoxTCApp, comboBoxTCBl;
        private TextBox textBoxStatus, textBoxCmd, textBoxTx, textBoxRx, textBoxSftpStatus, textBoxQipdCh, textBoxQipdChName, textBoxQipdProg,
            textBoxQipdIpAddr, textBoxQipdPort, textBoxQipdPackStatus;
        private ProgressBar progressBarUpdate, progressBarDownload, progressBarDxlUpdate, progressBarManuals, progressBarQipdUpdate,
            progressBarQipdSendTo, progressBarQipdPack, progressBarTCUpdate;
        private RadioButton radioBtnAtscP1, radioBtnAtsc4, radioBtnAtscPSdi, radioBtnAtscSdi4, radioBtnQipd, radioBtnQipdFile;
        private RichTextBox richTextBoxDescription, richTextBoxUpdateS37;
    }
}
