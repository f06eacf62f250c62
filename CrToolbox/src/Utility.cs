using System;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace NorteRex
{
    /// <summary>
    /// Manages clearing file and writing last IP address into local file.
    /// </summary>
    public class LastIp
    {
        private string m_lastIpPath = String.Empty;   // Path to the file that actually stores the IP address.
        private string m_lastAddress = String.Empty;  // This field holds the actual value of the last IP address of the unit connected. 

        /// <summary>
        /// Retrieve the last IP address of the unit that was connected.
        /// </summary>
        public string LastAddress
        {
            get { return m_lastAddress; }
        }

        /// <summary>
        /// Constructor. Specify the path to the file for reading and writing the last IP address of the unit conencted.
        /// </summary>
        /// <param name="path">Path to the local file that actually stores the IP address of the unit.</param>
        public LastIp(string path)
        {
            m_lastIpPath = path;
        }

        /// <summary>
        /// Read the last known IP address of the unit that was connected.
        /// </summary>
        public void ReadAddress()
        {
            if (!String.IsNullOrEmpty(m_lastIpPath) && File.Exists(m_lastIpPath))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(m_lastIpPath))
                    {
                        // Only the first line is read. An empty file gives an empty address rather
                        // than null.
                        m_lastAddress = reader.ReadLine();
                        if (m_lastAddress == null)
                            m_lastAddress = String.Empty;
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Writes the IP address connected to a local file. This file is used to cache the last IP address of the 
        /// unit connected. The next time the NorteRex is run, this cahced IP address is automatically populated 
        /// into the textbox for user convenience.
        /// </summary>
        /// <param name="ipStr">String representing the IP address to be stored in the file.</param>
        public void WriteAddress(string ipStr)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(m_lastIpPath))
                {
                    // An empty address still writes a bare line ending, which clears the stored
                    // value. A null address throws inside StreamWriter.Write and is swallowed.
                    if (ipStr != "")
                        sw.Write(ipStr);
                    sw.Write("\r\n");
                }
                // The cached address is updated only when the write succeeds.
                m_lastAddress = ipStr;
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Abstract holding class. Contains the contents of the versions file. This is where the actual
    /// application and bootloader version strings are stored. The NorteRex attempts to read these files
    /// to retrieve the versions for each device in the field. If the files do not exist, then the versions
    /// are set to 'empty' and the user is allowed to select and update the device. 
    /// </summary>
    public abstract class BaseVersionsFile
    {
        protected string m_appVersion = String.Empty;
        protected string m_blVersion = String.Empty;
        protected string m_fileName = String.Empty;
        protected string m_filePath = String.Empty;

        /// <summary>
        /// Retrieves the application version string used in certain models.
        /// </summary>
        public string AppVersion
        {
            get { return m_appVersion; }
        }

        /// <summary>
        /// Retrieves the bootloader version string used in certain models.
        /// </summary>
        public string BlVersion
        {
            get { return m_blVersion; }
        }

        /// <summary>
        /// Set the filename of the version textfile.
        /// </summary>
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        /// <summary>
        /// Retrieves the path of the version textfile.
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileName">File name of the version file.</param>
        public BaseVersionsFile(string fileName)
        {
            m_fileName = fileName;
            // The path is fixed when the object is built. Changing FileName afterwards does not
            // change FilePath.
            m_filePath = Path.Combine(TkForm.GetDir(DirType.APP_DATA), m_fileName);
        }

        /// <summary>
        /// Reads the data if the text file holding the version information exists.
        /// </summary>
        /// <returns>True if successful in reading the file.</returns>
        public bool Read()
        {
            bool retFlag = false;
            if (File.Exists(m_filePath))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(m_filePath))
                    {
                        String line = reader.ReadLine();
                        while (line != null)
                        {
                            // Each line is "<key> <version>". The text after the first space is
                            // kept. A line with no space gives IndexOf -1, so the whole line is
                            // kept.
                            int i = line.IndexOf(" ");
                            // A line containing both words is taken as Application, because that
                            // check comes first. Later matching lines overwrite earlier ones.
                            if (line.Contains("Application"))
                            {
                                m_appVersion = line.Substring(i + 1);
                            }
                            else if (line.Contains("Bootloader"))
                            {
                                m_blVersion = line.Substring(i + 1);
                            }
                            line = reader.ReadLine();
                        }
                    }
                    // The read counts as successful even when neither key is found. In that case
                    // the versions keep their previous values.
                    retFlag = true;
                }
                catch (Exception) { }
            }
            return retFlag;
        }

        /// <summary>
        /// Writes the application and bootloader versions to the textfile given the new version strings.
        /// </summary>
        /// <param name="appVersion">APplication version string in X.X format. X being a digit.</param>
        /// <param name="blVersion">Bootloader version string in X.X format. X being a digit.</param>
        /// <returns>True if successful in writing the textfile.</returns>
        public bool Write(String appVersion, String blVersion)
        {
            bool retFlag = false;
            try
            {
                using (StreamWriter writer = new StreamWriter(m_filePath))
                {
                    String line = "Application " + appVersion + "\r\n";
                    writer.Write(line);
                    line = "Bootloader " + blVersion + "\r\n";
                    writer.Write(line);
                }

                // The cached versions change only after the file is written, so a failed write
                // leaves the properties unchanged.
                m_appVersion = appVersion;
                m_blVersion = blVersion;
                retFlag = true;

            }
            catch (Exception) { }

            return retFlag;
        }

        /// <summary>
        /// Virtual function to retrieve the application firmware filename given the application version.
        /// This will either be the updates hosted on the internet, or local filenames.
        /// </summary>
        /// <returns>The firmware filename.</returns>
        public virtual string AppFilename()
        {
            return String.Empty;
        }

        /// <summary>
        /// Virtual function to retrieve the bootloader firmware filename given the bootloader version.
        /// This will either be the updates hosted on the internet, or local filenames.
        /// </summary>
        /// <returns>The firmware filename.</returns>
        public virtual string BootloaderFilename()
        {
            return String.Empty;
        }
    }

    /// <summary>
    /// Version file class for the DXL unit. Holds information on hte firmware filenames.
    /// /// </summary>
    public class DxlVersions : BaseVersionsFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DxlVersions()
            : base("dxlversions.txt")
        {
        }

        /// <summary>
        /// Virtual function to retrieve the application firmware filename given the application version.
        /// This will either be the updates hosted on the internet, or local filenames.
        /// </summary>
        /// <returns>The firmware filename.</returns>
        public override string AppFilename()
        {
            // The names are built as prefix + version + ".s37". With an empty version,
            // "ICE_HE_DXL_V.s37" is produced.
            return "ICE_HE_DXL_V" + m_appVersion + ".s37";
        }

        /// <summary>
        /// Virtual function to retrieve the bootloader firmware filename given the bootloader version.
        /// This will either be the updates hosted on the internet, or local filenames.
        /// </summary>
        /// <returns>The firmware filename.</returns>
        public override string BootloaderFilename()
        {
            return "DXL_bl_V" + m_blVersion + ".s37";
        }
    }

    /// <summary>
    /// Version file class for the QIPD unit.
    /// </summary>
    public class QipdVersions : BaseVersionsFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public QipdVersions()
            : base("qipdversions.txt")
        {
        }

        /// <summary>
        /// Virtual function to retrieve the application firmware filename given the application version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string AppFilename()
        {
            return "QIP-D_V" + m_appVersion + ".s37";
        }

        /// <summary>
        /// Virtual function to retrieve the bootloader firmware filename given the bootloader version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string BootloaderFilename()
        {
            return "QIP-D_BL_V" + m_blVersion + ".s37";
        }
    }

    /// <summary>
    /// Version file class for the ATSC-4K.
    /// </summary>
    public class Atsc4KVersions : BaseVersionsFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Atsc4KVersions()
            : base("atsc4kversions.txt")
        {
        }

        /// <summary>
        /// Virtual function to retrieve the application firmware filename given the application version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string AppFilename()
        {
            return "ATSC_4K_V" + m_appVersion + ".s37";
        }

        /// <summary>
        /// Virtual function to retrieve the bootloader firmware filename given the bootloader version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string BootloaderFilename()
        {
            return "ATSC_4K_BL_V" + m_blVersion + ".s37";
        }
    }

    /// <summary>
    /// Version file class for the ATSC-SDI-4I and ATSC-SDI-4I+ASI devices.
    /// </summary>
    public class Atscsdi4iVersions : BaseVersionsFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Atscsdi4iVersions()
            : base("atscsdi4iversions.txt")
        {
        }

        /// <summary>
        /// Virtual function to retrieve the application firmware filename given the application version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string AppFilename()
        {
            // This uses the same ATSC_4K image names as Atsc4KVersions. Only the versions file is
            // separate.
            return "ATSC_4K_V" + m_appVersion + ".s37";
        }

        /// <summary>
        /// Virtual function to retrieve the bootloader firmware filename given the bootloader version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string BootloaderFilename()
        {
            return "ATSC_4K_BL_V" + m_blVersion + ".s37";
        }
    }

    /// <summary>
    /// Version file class for the IP-SDI-4I device.
    /// </summary>
    public class Ipsdi4iVersions : BaseVersionsFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Ipsdi4iVersions()
            : base("ipsdi4iversions.txt")
        {
        }

        /// <summary>
        /// Virtual function to retrieve the application firmware filename given the application version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string AppFilename()
        {
            return "IP-SDI_4i_V" + m_appVersion + ".s37";
        }

        /// <summary>
        /// Virtual function to retrieve the bootloader firmware filename given the bootloader version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string BootloaderFilename()
        {
            return "IP-SDI_4i_BL_V" + m_blVersion + ".s37";
        }
    }

    /// <summary>
    /// Version file class for the ICC1-TC device.
    /// </summary>
    public class Icc1tcVersions : BaseVersionsFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public Icc1tcVersions()
            : base("icc1tcversions.txt")
        {
        }

        /// <summary>
        /// Virtual function to retrieve the application firmware filename given the application version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string AppFilename()
        {
            return "ICC1-TC_V" + m_appVersion + ".s37";
        }

        /// <summary>
        /// Virtual function to retrieve the bootloader firmware filename given the bootloader version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string BootloaderFilename()
        {
            return "ICC1-TC_BL_V" + m_blVersion + ".s37";
        }
    }

    /// <summary>
    /// Version file class for the ATSC-MINI device.
    /// </summary>
    public class AtscMiniVersions : BaseVersionsFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AtscMiniVersions()
            : base("atscminiversions.txt")
        {
        }

        /// <summary>
        /// Virtual function to retrieve the application firmware filename given the application version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string AppFilename()
        {
            return "ATSC-MINI_V" + m_appVersion + ".s37";
        }

        /// <summary>
        /// Virtual function to retrieve the bootloader firmware filename given the bootloader version.
        /// </summary>
        /// <returns>Returns the firmware filename.</returns>
        public override string BootloaderFilename()
        {
            return "ATSC-MINI_BL_V" + m_blVersion + ".s37";
        }
    }

    /// <summary>
    /// Internal settings class. This class is never called unless the user has specified that he wants an internal 
    /// update to be run. 
    /// </summary>
    public class InternalSettings
    {
        bool m_internalIsOn;
        bool m_noShowRegister;
        private string m_internalPath = String.Empty;

        public bool InternalIsOn
        {
            get { return m_internalIsOn; }
            set { m_internalIsOn = value; }
        }

        public bool NoShowRegister
        {
            get { return m_noShowRegister; }
            set { m_noShowRegister = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public InternalSettings()
        {
            String appFolder = TkDir.GetAppDataDirectory();
            m_internalPath = Path.Combine(appFolder, "internal.txt");
        }

        /// <summary>
        /// Reads the internal settings file if it exists. Otherwise, the default settings are used. 
        /// </summary>
        public void Read()
        {
            const string INTERNAL_FLAG = "INTERNAL";
            const string REGISTER_FLAG = "REGISTERNOSHOW";
            if (File.Exists(m_internalPath))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(m_internalPath))
                    {
                        int lineNo = 0;
                        String line = reader.ReadLine();
                        while (line != null)
                        {
                            // The || binds looser than &&, so any line starting with "off" matches
                            // this branch, not only the first line. Lines starting with "on" match
                            // only when they are first. This branch handles the older single-word
                            // file format.
                            if (lineNo == 0 && line.IndexOf("on") == 0 || line.IndexOf("off") == 0)
                            {
                                m_internalIsOn = (line.Contains("on")) ? true : false;
                            }
                            else if (line.Contains(INTERNAL_FLAG))
                                m_internalIsOn = (line.Contains(" on")) ? true : false;
                            else if (line.Contains(REGISTER_FLAG))
                                m_noShowRegister = (line.Contains(" on")) ? true : false;
                            lineNo++;
                            line = reader.ReadLine();
                        }
                    }
                }
                catch (Exception) { }
            }
            else
            {
                // A missing file leaves NoShowRegister at its current value and sets only
                // InternalIsOn to off.
                m_internalIsOn = false;
            }
        }

        /// <summary>
        /// Writes the internal settings file if it exists. 
        /// </summary>
        public void Write()
        {
            const string INTERNAL_FLAG = "INTERNAL";
            const string REGISTER_FLAG = "REGISTERNOSHOW";

            try
            {
                using (StreamWriter sw = new StreamWriter(m_internalPath))
                {
                    string str = INTERNAL_FLAG + (m_internalIsOn ? " on" : " off");
                    sw.WriteLine(str);
                    str = REGISTER_FLAG + (m_noShowRegister ? " on" : " off");
                    sw.WriteLine(str);
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Class performs the Dbg Pkg function which allows the user to select and create a local debug file
    /// by running commands and gathering status. 
    /// </summary>
    public class DbgPkgThread : TermThread
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="localAddr">Ethernet IP address of the unit on the LAN.</param>
        /// <param name="unitInfo">The UnitInfo structure encompassing the address of the device</param>
        public DbgPkgThread(IPAddress localAddr, UnitInfo unitInfo)
            : base(TERMINAL_BACKDOOR_PORT, localAddr, unitInfo, TermSequence.GET_DBG_FILE)
        {
        }

        /// <summary>
        /// Executes the independent process of the class.
        /// </summary>
        protected override void DoSequence()
        {
            // The sequence aborts before any command when the connection fails. The label turns
            // red after the message box is closed.
            if (!ConnectToDevice(2))
            {
                TkForm.SetLabel(TkCtrlId.LBL_GET_DBG_PKG, "Failed");
                MessageBox.Show("Could not connect to device", "CR Toolbox",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                {
                    TkForm.SetLabelColor(TkCtrlId.LBL_GET_DBG_PKG, Color.Tomato);
                }
                return;
            }

            // Initial Command
            SendWaitForReply("cd /mnt/cr", "#", true, 3, 2);
            SendWaitForReply(". ./export_path.sh", "#", true, 3, 2);

            // echo introduction data into debug.txt
            String dateStr = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // The first echo uses ">" and truncates debug.txt. Every later command appends with
            // ">>", so this line must stay first.
            SendWaitForReply("echo -e " + dateStr + "> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("cat /dev/shm/model.txt >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("echo -e '' >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("head -1 /mnt/cr/qmod_version.txt >> /dev/shm/debug.txt", "#", true, 3, 2);
            // The fw_printenv commands are given 5 seconds where the others get 3.
            SendWaitForReply("fw_printenv ver >> /dev/shm/debug.txt", "#", true, 5, 2);
            SendWaitForReply("fw_printenv bootcmd >> /dev/shm/debug.txt", "#", true, 5, 2);
            SendWaitForReply("fw_printenv bootargs >> /dev/shm/debug.txt", "#", true, 5, 2);
            SendWaitForReply("uname -r >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("readlink libapp_dm8168_arl.so >> /dev/shm/debug.txt", "#", true, 3, 2);

            // functest
            SendWaitForReply("./functest.out -x 0 >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -x 1 >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -x 2 >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -x 3 >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -x 4 >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -x 5 >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -x 6 >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -x 7 >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -t >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("./functest.out -y >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("echo -e '' >> /dev/shm/debug.txt", "#", true, 3, 2);

            // cpu stats
            SendWaitForReply("/mnt/cr/cpu_stats_4.out -a -o -n >> /dev/shm/debug.txt", "#", true, 3, 2);

            // ps output
            SendWaitForReply("ps >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("echo -e '' >> /dev/shm/debug.txt", "#", true, 3, 2);

            // mount info
            SendWaitForReply("mtdinfo -a >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("ubinfo -a >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("mount >> /dev/shm/debug.txt", "#", true, 3, 2);

            // ifconfig output
            SendWaitForReply("ifconfig >> /dev/shm/debug.txt", "#", true, 3, 2);

            // it_configs.txt
            String str2 = null;
            // A non-null result from SendVerifyReply is read as meaning the file exists in
            // /dev/shm. Otherwise the /mnt/aux/debug copy is tried, and when neither exists
            // nothing is appended.
            if ((str2 = SendVerifyReply("ls /dev/shm/it_configs.txt", "ls:", true, 2, 2)) != null)
            {
                SendWaitForReply("cat /dev/shm/it_configs.txt >> /dev/shm/debug.txt", "#", true, 3, 2);
            }
            else if ((str2 = SendVerifyReply("ls /mnt/aux/debug/it_configs.txt", "ls:", true, 2, 2)) != null)
            {
                SendWaitForReply("cat /mnt/aux/debug/it_configs.txt >> /dev/shm/debug.txt", "#", true, 3, 2);
            }

            // error_msg.txt
            SendWaitForReply("echo -e '' >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("cat /mnt/aux/errors/error_msg.txt >> /dev/shm/debug.txt", "#", true, 3, 2);

            // Date and , end of file line.
            SendWaitForReply("date >> /dev/shm/debug.txt", "#", true, 3, 2);
            SendWaitForReply("echo '** end of file **' >> /dev/shm/debug.txt", "#", true, 3, 2);

            // Perform TFTP command to retrieve debug file.
            SendWaitForReply("cd /dev/shm", "#", true, 3, 2);
            // A null result from SendVerifyReply marks the transfer as failed through m_errFlag.
            if (SendVerifyReply("tftp -p -l debug.txt " + m_localAddr.ToString(), "tftp:", true, 3, 2) == null)
                m_errFlag = true;
        }

        /// <summary>
        /// Convert the TFTP binary file to Unix file.
        /// </summary>
        /// <param name="readPath">String containing the path to the file already stored in the fiesystem.</param>
        /// <returns>True if successful.</returns>
        public static bool ConvertUnixFile(String readPath)
        {
            bool retFlag = true;
            String writePath = readPath + ".tmp";
            try
            {
                // Copying line by line with WriteLine rewrites every line ending as "\r\n".
                TextReader tr = new StreamReader(readPath);
                TextWriter tw = new StreamWriter(writePath);
                String str = null;

                while ((str = tr.ReadLine()) != null)
                {
                    tw.WriteLine(str);
                }
                tr.Close();
                tw.Close();
                tr = null;
                tw = null;

                // The original is deleted before the temporary copy is moved into its place. A
                // failure between the two steps leaves only the ".tmp" file.
                File.Delete(readPath);
                File.Move(writePath, readPath);
            }
            catch (IOException)
            {
                retFlag = false;
            }
            return retFlag;
        }
    }

    /// <summary>
    /// Performs the serial Application and Bootloader update for units that are connected to COM port.
    /// </summary>
    public class AppBlSerialUpdate
    {
        protected bool m_cancelFlag;
        protected bool m_errFlag;
        protected UnitInfo m_uInfo;
        protected System.IO.Ports.SerialPort m_port;

        private string m_appPath = String.Empty;
        private string m_blPath = String.Empty;
        private System.Threading.Timer m_elapsedTimer;     // this timer prints the elapsed time to the form.
        private int m_elapsedTimerCt;     // counter we use to keep track of the elapsed time.

        public bool CancelFlag
        {
            get { return m_cancelFlag; }
            set { m_cancelFlag = value; }
        }

        public bool ErrFlag
        {
            get { return m_errFlag; }
            set { m_errFlag = value; }
        }

        // Data
        protected String m_rxStr = String.Empty;
        protected String m_txStr = String.Empty;

        private const String VERSION_PATTERN = "_V(\\d+\\.\\d+)";

        // Constructor    
        //*<summary>***********SERIAL CONNECTION ================
        //* Construct update class. The passed array contains the firmware paths to use for an update.
        //*</summary>
        //*<param name="uInfo">UnitInfo object which contains the parameters of the unit we want to connect to</param>
        //*<param name="paths">The array of paths passed which the object uses to update the unit.</param>
        public AppBlSerialUpdate(UnitInfo uInfo, String[] paths)
        {
            // paths must hold at least two entries: index 0 is the application image and index 1
            // the bootloader image. Either may be empty to skip that image.
            m_appPath = paths[0];
            m_blPath = paths[1];
            m_uInfo = uInfo;
        }

        //*<summary>***********SERIAL CONNECTION ================
        //* Convinience method to create the port object and assign event handler functions.
        //*</summary>
        //*<returns>True if the port could be created without exceptions and the port is valid.</returns>
        private bool CreatePort()
        {
            bool retFlag = true;

            try
            {
                m_port = new System.IO.Ports.SerialPort();

                //Add event handler functions
                m_port.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(appBlSerialUpdate_DataReceived);
                m_port.BaudRate = m_uInfo.BaudRate;
                m_port.PortName = m_uInfo.PortName;
                m_port.DataBits = 8;
                m_port.StopBits = System.IO.Ports.StopBits.One;
                m_port.Parity = System.IO.Ports.Parity.None;
                m_port.Handshake = System.IO.Ports.Handshake.None;
                m_port.ReadBufferSize = 4096;
                // The small write buffer limits how much unacknowledged data can sit in the driver
                // while each line waits for its ack.
                m_port.WriteBufferSize = 64;
                m_port.ParityReplace = (Byte)'?';
            }
            catch (Exception)
            {
                m_port = null;
                m_errFlag = true;
                retFlag = false;
            }
            return retFlag;
        }

        //*<summary>***********SERIAL CONNECTION ================
        //* Convenience method to open the selected serial port.
        //* The port is closed and locked by some other process even after the application has exited cleanly,
        //* so we attempt to close the port first. It is expected that Exceptions would result.
        //*</summary>
        //*<returns></returns>
        protected bool OpenPort()
        {
            bool retFlag = false;
            try
            {
                // The port is closed first, and any exception is ignored, so a port left open by
                // an earlier step can be reopened. The 200 ms pause gives the driver time to
                // release it.
                m_port.Close();
            }
            catch
            {
            } // Ignore Failures
            System.Threading.Thread.Sleep(200);
            if (!m_port.IsOpen)
            {
                m_port.DtrEnable = true;
                // Opening is tried up to three times, 200 ms apart. DTR is raised before opening.
                for (int x = 0; x < 3; x++)
                {
                    try
                    {
                        m_port.Open();
                        // retFlag is set when Open() does not throw, before IsOpen is confirmed.
                        retFlag = true;
                        if (m_port.IsOpen)
                            break;
                    }
                    catch
                    {
                    }
                    System.Threading.Thread.Sleep(200);
                }
            }
            return retFlag;
        }

        //*<summary>***********SERIAL CONNECTION ================
        //* Fired when there is data to be read from the serial port.
        //* Read the data from the port.
        //*</summary>
        //*<param name="sender">magic argument.</param>
        //*<param name="e">magic argument</param>
        private void appBlSerialUpdate_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // This runs on the serial port's event thread. It appends to a string that the update
            // thread clears and polls without locking.
            m_rxStr += m_port.ReadExisting();
        }

        //*<summary>***********SERIAL CONNECTION ================
        //* Convinience method to close the port.
        //*</summary>
        public void ClosePort()
        {
            if (m_port != null)
            {
                m_port.Close();
            }
        }

        //*<summary>***********SERIAL CONNECTION ================
        //* Method to perform the substance of the update for the DXL and QIPD units.
        //* First we open the port and sent ">F" to the unit to initialize the update we want.
        //* Second we send the file line by line waiting for a reply of '*' before moving on sending the next line.
        //* If we do not recieve an ack for the user specifed receive timeout window (in ms), we indicate an error.
        //* When finished, we indicate success or that update failed.
        //* The status of the positions are indicated by the position description labels and progress bars on
        //* on individual units.
        //*</summary>
        public void DoUpdates()
        {
            // Nothing is done when both paths are empty, and the port is never created in that
            // case.
            if (String.IsNullOrEmpty(m_appPath) && String.IsNullOrEmpty(m_blPath))
                return;

            // The return value is ignored. If creation fails, m_port is null and later port calls
            // throw.
            CreatePort();

            // Pass 0 writes the application and pass 1 the bootloader. An empty path skips that
            // pass.
            for (int i = 0; i < 2; i++)
            {
                bool isApp = (i == 0) ? true : false;
                String path = (i == 0) ? m_appPath : m_blPath;

                if (!String.IsNullOrEmpty(path))
                {
                    DoUpdate(path, isApp);

                    // A failed or cancelled image stops the loop, so the bootloader is never
                    // flashed after a bad application write.
                    if (m_errFlag || m_cancelFlag)
                        break;

                    FinishProgressBar(isApp, true);
                    for (int j = 0; j < 5; j++) // Give a few seconds for reboot.
                    {
                        System.Threading.Thread.Sleep(1000);
                        System.Windows.Forms.Application.DoEvents();
                    }

                    bool checkFlag = false;
                    // The unit gets up to 15 one-second retries, after the 5-second reboot wait,
                    // to report the new version.
                    for (int j = 0; j < 15; j++)
                    {
                        if (CheckUpdate(isApp))
                        {
                            checkFlag = true;
                            break;
                        }
                        else // Clear flags.
                        {
                            m_cancelFlag = false;
                            m_errFlag = false;
                            System.Threading.Thread.Sleep(1000);
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }

                    if (checkFlag)
                    {
                        FinishProgressBar(isApp, false);
                        // The unit is marked SUCCESS only after the last image written: the
                        // bootloader, or the application when no bootloader path was given.
                        if (!isApp || String.IsNullOrEmpty(m_blPath))
                            TkForm.SetUnitColor(m_uInfo, UnitStatus.SUCCESS);   // Only set for last write.
                        SetUnitVersion(isApp);
                    }
                    else
                    {
                        m_errFlag = true;
                        FinishProgressBar(isApp, false);
                        TkForm.SetUnitColor(m_uInfo, UnitStatus.FAILED);
                        break;
                    }
                }
            }
            
            try
            {
                m_port.Dispose();
            }
            catch (Exception) { } 
        }

        //*<summary>***********SERIAL CONNECTION ================
        //*Determine if the update was performed correctly by sending'>ID\r' and checking reply for version number.
        //*</summary>
        //*<param name="isApp">If true, then the we are write the application image. Otherwise, the bootloader image.</param>
        //*<returns>True if success.</returns>
        private bool CheckUpdate(bool isApp)
        {
            // A set cancel or error flag makes the check fail without touching the port. The
            // caller clears both flags between retries.
            if (m_cancelFlag || m_errFlag)
                return false;

            if (!OpenPort())
            {
                m_errFlag = true;
                FinishProgressBar(isApp, false);
                TkForm.SetUnitColor(m_uInfo, UnitStatus.FAILED);
                return false;
            }

            bool retFlag = false;
            String path = (isApp) ? m_appPath : m_blPath;
            String command = (isApp) ? ">ID\r" : ">IB\r";
            String fileVerStr = String.Empty;

            // The expected version is taken from the firmware file name. For example,
            // "QIP-D_V2.15.s37" yields "2.15". A path without the "_V<digits>.<digits>" pattern is
            // always treated as a failed check.
            Match match = Regex.Match(path, VERSION_PATTERN);
            if (match.Success)
            {
                fileVerStr = match.Groups[1].Captures[0].Value;

                m_rxStr = "";
                m_port.Write(command);
                // Only 100 ms is allowed for the ">ID" or ">IB" reply. m_rxStr is filled by the
                // DataReceived handler on another thread, so a late reply makes this attempt fail,
                // and the caller retries.
                System.Threading.Thread.Sleep(100);
                if (!m_rxStr.Contains(fileVerStr))
                {
                    retFlag = false;
                }
                else
                {
                    retFlag = true;
                }
            }
            else
            {
                retFlag = false;
            }

            try
            {
                m_port.Close();
            }
            catch (Exception) { }
            return retFlag;
        }

        //*<summary>***********SERIAL CONNECTION ================
        //* Convenience update procedure.
        //*</summary>
        //*<param name="path">Firmware path.</param>
        //*<param name="isApp">Application or bootloader update.</param>
        private void DoUpdate(String path, bool isApp)
        {
            // Make sure the path actually exists.
            if (!File.Exists(path))
            {
                m_errFlag = true;
                return;
            }

            if (!OpenPort())
            {
                m_errFlag = true;
                FinishProgressBar(isApp, false);
                TkForm.SetUnitColor(m_uInfo, UnitStatus.FAILED);
                return;
            }

            TkForm.SetUnitColor(m_uInfo, UnitStatus.RUNNING);
            InitProgressBar(isApp);
            m_elapsedTimerCt = 0;
            TimerCallback callback = new TimerCallback(this.PrintElapsedTime);
            // The elapsed-time callback fires every second on a thread-pool thread, not the UI
            // thread. It is disposed at the end of DoUpdate on every path that reaches that point.
            m_elapsedTimer = new System.Threading.Timer(callback, this, 1000, 1000);

            // Start command
            m_rxStr = "";
            // ">UM=1" starts an application update and ">UM=2" a bootloader update. m_rxStr is
            // cleared first so stale data cannot count as the first ack.
            if (isApp)
                m_port.Write(">UM=1\r");
            else
                m_port.Write(">UM=2\r");

            // The start command is followed by a short pause and a close and reopen of the port,
            // presumably so the unit can switch into update mode before the image lines are sent.
            // The result of the reopen is not checked.
            System.Threading.Thread.Sleep(10);
            try
            {
                m_port.Close();
            }
            catch (Exception) { }
            System.Threading.Thread.Sleep(10);
            OpenPort();
            System.Threading.Thread.Sleep(10);

            int prevCt = 0;
            int totalCt = 0;
            long fileLen = new FileInfo(path).Length;

            // Read and write file.
            using (StreamReader sr = new StreamReader(path))
            {
                while (sr.Peek() >= 0)
                {
                    if (m_cancelFlag)
                        break;

                    String str = sr.ReadLine();
                    // The count assumes two-byte line endings, which matches fileLen only for
                    // files using "\r\n".
                    totalCt += str.Length + 2;

                    // Setup a time window to receive the ack of the written string
                    DateTime timeOut = DateTime.Now + new TimeSpan(0, 0, 4);
                    m_rxStr = "";
                    m_port.Write(str + "\r");

                    // This busy-waits up to 4 seconds for the '*' ack. DoEvents keeps the form
                    // responsive, and the cancel flag is checked only before each line.
                    while (DateTime.Now < timeOut && !m_rxStr.Contains("*"))
                        Application.DoEvents();

                    // A missed ack is an error only for lines without "S7". A line holding "S7"
                    // may time out without failing the update, since the unit may not send the '*'
                    // after it.
                    if (DateTime.Now >= timeOut && !str.Contains("S7"))
                    {
                        m_errFlag = true;
                        FinishProgressBar(isApp, false);
                        TkForm.SetUnitColor(m_uInfo, UnitStatus.FAILED);
                        Application.DoEvents();
                        break;
                    }

                    int perCt = prevCt;
                    // Progress is scaled to 0..150 from bytes sent over file length, counting each
                    // line plus two for the line ending. Example: 3000 of 12000 bytes gives
                    // 150*3000/12000 = 37. The int product can overflow for files above roughly 14
                    // MB, and a zero-length file would divide by zero, but the loop does not run
                    // on an empty file.
                    prevCt = ((150 * totalCt) / (int)fileLen);
                    if (perCt != prevCt)
                    {
                        // A value of 149 or more is forced to 150, so the bar reads full even when
                        // the line-ending count falls short of the real byte count.
                        if (prevCt >= 149)
                            prevCt = 150;

                        if (m_uInfo.Device == DeviceType.DXL)
                            TkForm.SetProgressBar(TkCtrlId.PB_DXL_UPDATE, prevCt);
                        else if (m_uInfo.Device == DeviceType.QIPD ||
                                 m_uInfo.Model == ModelType.ATSC_4K ||
                                 m_uInfo.Model == ModelType.ATSC_SDI_4I ||
                                 m_uInfo.Model == ModelType.ATSC_SDI_4I_ASI ||
                                 m_uInfo.Model == ModelType.IPSDI4I ||
                                 m_uInfo.Model == ModelType.ATSC_MINI)
                            TkForm.SetProgressBar(TkCtrlId.PB_QIPD_ADV_UPDATE, prevCt);
                        else if (m_uInfo.Model == ModelType.ICC1TC)
                            TkForm.SetProgressBar(TkCtrlId.PB_TC_UPDATE, prevCt);
                    }
                    Application.DoEvents();
                }
            }

            if (m_cancelFlag)
            {
                FinishProgressBar(isApp, false);
                TkForm.SetUnitColor(m_uInfo, UnitStatus.STOPPED);
            }
            else if (m_errFlag)
            {
                FinishProgressBar(isApp, false);
                TkForm.SetUnitColor(m_uInfo, UnitStatus.FAILED);
            }

            try
            {
                m_port.Close();
            }
            catch (Exception) { }

            if (m_elapsedTimer != null)
            {
                m_elapsedTimer.Dispose();
                m_elapsedTimer = null;
            }
        }

        /// <summary>
        /// Initialize the form's progress bar controls. The progress bars are shared with the IS version of the 
        /// update function. This function has the logic to determine what controls to apply the update to based
        /// upon the device type. 
        /// </summary>
        /// <param name="isApp">True if updating the application, otherwise the bootloader.</param>
        internal void InitProgressBar(bool isApp)
        {
            TkCtrlId progId = TkCtrlId.PB_DXL_UPDATE;
            if (m_uInfo.Device == DeviceType.QIPD ||
                m_uInfo.Model == ModelType.ATSC_4K ||
                m_uInfo.Model == ModelType.ATSC_SDI_4I ||
                m_uInfo.Model == ModelType.ATSC_SDI_4I_ASI ||
                m_uInfo.Model == ModelType.IPSDI4I ||
                m_uInfo.Model == ModelType.ATSC_MINI)
                progId = TkCtrlId.PB_QIPD_ADV_UPDATE;
            else if (m_uInfo.Model == ModelType.ICC1TC)
                progId = TkCtrlId.PB_TC_UPDATE;
            TkCtrlId lblId = TkCtrlId.LBL_DXL_UPDATE_DEVICE;
            if (m_uInfo.Device == DeviceType.QIPD || 
                m_uInfo.Model == ModelType.ATSC_4K ||
                m_uInfo.Model == ModelType.ATSC_SDI_4I ||
                m_uInfo.Model == ModelType.ATSC_SDI_4I_ASI ||
                m_uInfo.Model == ModelType.IPSDI4I ||
                m_uInfo.Model == ModelType.ATSC_MINI)
                lblId = TkCtrlId.LBL_QIPD_ADV_UPDATE_DEVICE;
            else if (m_uInfo.Model == ModelType.ICC1TC)
                lblId = TkCtrlId.LBL_TC_UPDATE;

            TkForm.ClearProgressBar(progId);
            TkForm.SetProgressBarStyle(progId, ProgressBarStyle.Blocks);
            TkForm.SetProgressBarColor(progId, Color.Yellow);
            // The bar starts at 1 rather than 0, so some yellow shows as soon as the update
            // begins.
            TkForm.SetProgressBar(progId, 1);
            TkForm.SetProgressBarColor(progId, Color.Yellow);

            String str = "Updating " + m_uInfo.Name + ((isApp) ? " Application" : " Bootloader") + " -- Running";
            TkForm.SetLabel(lblId, str);
            Application.DoEvents();
        }

        /// <summary>
        /// Set the progress bars to their completed state based upon the update results.
        /// </summary>
        /// <param name="isApp">True if applcation is being updated, otherwise bootloader.</param>
        /// <param name="checking">True if determining if the update was a success. Will set progress bar 
        /// back to white color.</param>
        internal void FinishProgressBar(bool isApp, bool checking)
        {
            TkCtrlId progId = TkCtrlId.PB_DXL_UPDATE;
            if (m_uInfo.Device == DeviceType.QIPD || 
                m_uInfo.Model == ModelType.ATSC_4K ||
                m_uInfo.Model == ModelType.ATSC_SDI_4I ||
                m_uInfo.Model == ModelType.ATSC_SDI_4I_ASI ||
                m_uInfo.Model == ModelType.IPSDI4I ||
                m_uInfo.Model == ModelType.ATSC_MINI)
                progId = TkCtrlId.PB_QIPD_ADV_UPDATE;
            else if (m_uInfo.Model == ModelType.ICC1TC)
                progId = TkCtrlId.PB_TC_UPDATE;
            TkCtrlId lblId = TkCtrlId.LBL_DXL_UPDATE_DEVICE;
            if (m_uInfo.Device == DeviceType.QIPD ||
                m_uInfo.Model == ModelType.ATSC_4K ||
                m_uInfo.Model == ModelType.ATSC_SDI_4I ||
                m_uInfo.Model == ModelType.ATSC_SDI_4I_ASI ||
                m_uInfo.Model == ModelType.IPSDI4I ||
                m_uInfo.Model == ModelType.ATSC_MINI)
                lblId = TkCtrlId.LBL_QIPD_ADV_UPDATE_DEVICE;
            else if (m_uInfo.Model == ModelType.ICC1TC)
                lblId = TkCtrlId.LBL_TC_UPDATE;

            String str = "Updating " + m_uInfo.Name + ((isApp) ? " Application" : " Bootloader");
            // With checking set and no error or cancel, the bar is drawn full in yellow while the
            // version is being verified. Success turns it green, cancel clears it, and any other
            // case turns it red.
            if (checking && !m_errFlag && !m_cancelFlag)
            {
                TkForm.SetProgressBar(progId, 150);
                TkForm.SetProgressBarColor(progId, Color.Yellow);
                str += " -- Checking Update";
                TkForm.SetLabel(lblId, str);
            }
            else if (!m_errFlag && !m_cancelFlag)
            {
                TkForm.SetProgressBar(progId, 150);
                TkForm.SetProgressBarColor(progId, Color.Green);
                str += " -- Success";
                TkForm.SetLabel(lblId, str);
            }
            else if (m_cancelFlag)
            {
                TkForm.ClearProgressBar(progId);
                TkForm.SetLabel(lblId, str + " -- Cancelled");
            }
            else
            {
                TkForm.SetProgressBarColor(progId, Color.Red);
                TkForm.SetLabel(lblId, str + " -- Failed");
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Convenience function to be called on a timer to write out the elapsed time to the main form.
        /// </summary>
        /// <param name="notUsed">Unused parameter.</param>
        internal void PrintElapsedTime(object notUsed)
        {
            // Seconds are counted one per tick. For example, 125 ticks show "02:05". Minutes are
            // not capped, so 6000 ticks show "100:00".
            m_elapsedTimerCt++;
            int seconds = m_elapsedTimerCt % 60;
            int minutes = (m_elapsedTimerCt / 60);
            string str = String.Format("{0:00}:{1:00}", minutes, seconds);
            // ICC1TC falls into the QIPD label branch only when its Device is not DXL. A device
            // matching no branch gets no elapsed-time display.
            if (m_uInfo.Device == DeviceType.DXL)
                TkForm.SetLabel(TkCtrlId.LBL_DXL_ELAPSED, str);
            else if (m_uInfo.Device == DeviceType.QIPD ||
                     m_uInfo.Model == ModelType.ATSC_4K ||
                     m_uInfo.Model == ModelType.ATSC_SDI_4I ||
                     m_uInfo.Model == ModelType.ATSC_SDI_4I_ASI ||
                     m_uInfo.Model == ModelType.IPSDI4I ||
                     m_uInfo.Model == ModelType.ICC1TC ||
                     m_uInfo.Model == ModelType.ATSC_MINI)
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_ADV_ELAPSED, str);
        }

        /// <summary>
        /// Convinience method to set the version on the main form. 
        /// </summary>
        /// <param name="isApp">True if the application update was performed, otherwise bootloader.</param>
        internal void SetUnitVersion(bool isApp)
        {
            int index = 0;
            String version = String.Empty;

            // index is the unit-table column that holds each version. Devices differ here: DXL and
            // the ATSC models use columns 1 and 2, and the others use 2 and 3.
            if (m_uInfo.Device == DeviceType.DXL)
            {
                if (isApp)
                    index = 1;
                else
                    index = 2;
                version = TkForm.GetAppBlVersion(DirType.DXL_PACK, isApp);
            }
            else if (m_uInfo.Device == DeviceType.QIPD)
            {
                if (isApp)
                    index = 2;
                else
                    index = 3;
                version = TkForm.GetAppBlVersion(DirType.QIPD_PACK, isApp);
            }
            else if (m_uInfo.Model == ModelType.ATSC_4K)
            {
                if (isApp)
                    index = 1;
                else
                    index = 2;
                version = TkForm.GetAppBlVersion(DirType.ATSC_4K_PACK, isApp);
            }
            else if (m_uInfo.Model == ModelType.ATSC_SDI_4I ||
                     m_uInfo.Model == ModelType.ATSC_SDI_4I_ASI)
            {
                if (isApp)
                    index = 1;
                else
                    index = 2;
                version = TkForm.GetAppBlVersion(DirType.ATSC_SDI_4I_PACK, isApp);
            }
            else if (m_uInfo.Device == DeviceType.IPSDI4I)
            {
                if (isApp)
                    index = 2;
                else
                    index = 3;
                version = TkForm.GetAppBlVersion(DirType.IP_SDI_4I_PACK, isApp);
            }
            else if (m_uInfo.Device == DeviceType.ICC1TC)
            {
                if (isApp)
                    index = 2;
                else
                    index = 3;
                version = TkForm.GetAppBlVersion(DirType.ICC1TC_PACK, isApp);
            }
            else if (m_uInfo.Model == ModelType.ATSC_MINI)
            {
                if (isApp)
                    index = 1;
                else
                    index = 2;
                version = TkForm.GetAppBlVersion(DirType.ATSC_MINI_PACK, isApp);
            }
            else
            {
                // An unknown device still writes an empty version into column 2.
                index = 2;
            }
            TkForm.SetUnitField(m_uInfo, index, version);
            if (isApp)
                m_uInfo.Version1 = version;
            else
                m_uInfo.Version2 = version;
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
