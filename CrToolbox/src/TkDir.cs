/*
 * Central place for the toolbox's fixed names and folders: constants for file names, product
 * subfolders and pack identifiers, static helpers that build the data, app-data and manuals paths,
 * and an instance table of directories indexed by DirType. The constructor fills the fixed
 * entries, Read then loads the per-pack directories from a key and path text file in the app-data
 * folder, supplies defaults and saves them through Write, and GetDir and SetDir read and change
 * single entries. The static file helpers take a pack's folder from TkForm.GetDir and list config
 * or firmware files in it by name pattern.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace NorteRex
{
	public class TkDir
	{
		public const String TOOLKIT_MANUAL = "RalsaRa_PM.pdf";

        /// <summary>
        /// Relative folder names that the helpers below join to a drive root or to the common
        /// application data folder; the doubled backslash is the C# escape for one separator.
        /// </summary>
        public const String CR_DATA_DIRECTORY = "CR Data\\Toolbox";
        public const String CR_APP_DATA_DIRECTORY = "CR\\Toolbox";
        public const String TEMP_SUBDIR = "temp";
        public const String ARCHIVE_SUBDIR = "Archive";
        public const String MANUALS_SUBDIR = "Manuals";

        /// <summary>
        /// Subfolder names with a leading slash, meant to be appended directly to another path
        /// string, as DownloadInfo.Path does with the entries ManualsInfo builds.
        /// </summary>
        public const String ATSC_4_DIR = "/ATSC4";
        public const String ATSC_SDI_4_DIR = "/ATSC-SDI4";
        public const String ATSCPLUS1_DIR = "/ATSC+1";
        public const String ATSCPLUSSDI_DIR = "/ATSC+SDI";
        public const String QMOD_DIR = "/QMOD";
		public const String DXL_DIR = "/DXL";
        public const String DX_DIR = "/DX";
		public const String QIPD_DIR = "/QIPD";
        public const String TOOLBOX_DIR = "/TOOLBOX";

        public const String ATSC_4K_DIR = "/ATSC4K";
        public const String ATSC_4K_DEC_DIR = "/ATSC4K_DEC";
        public const String ATSC_4K_DEC_FULL_DIR = "/ATSC4K_DEC_FULL";

		public const String QIPD_DEC_DIR = "/QIPD_DEC";
        public const String QIPD_DEC_FULL_DIR = "/QIPD_DEC_FULL";

        public const String IP_SDI_4I_DIR = "/IPSDI4I";
        public const String ICC1TC_DIR = "/ICC1TC";
        public const String ATSC_MINI_DIR = "/ATSC_MINI";

        public const String TUNER_DIR = "/TUNER";
        public const String FW_PACK_DIR = "/fw_pack";
        public const String MANUALS_DIR = "/manuals";
        public const String SW_DIR = "/software";

        public const String ATSC_SDI_4I_DIR = "/ATSC_SDI_4I";

		/// <summary>
		/// Bare file names; the helpers below combine them with a folder such as the app-data
		/// directory.
		/// </summary>
		public const String TFTP_CONFIG_FILE = "Configuration.xml";
		public const String QMOD_LOG_FILE = "qmodlogfile.txt";
		public const String LAN_LOG_FILE = "lanlogfile.txt";
		public const String ERROR_LOG_FILE = "errorlog.txt";

		public const String LAST_IP_FILE = "lastip.txt";
        public const String INTERNAL_FILE = "internal.txt";
        public const String DIRECTORIES_FILE = "directories.txt";
        public const String BAUD_RATES_FILE = "baudrates.txt";
		public const String VERSION_FILE= "version.txt";
        public const String UPDATE_CONFIG_FILE = "qmodconfig.txt";
        public const String QIPD_CONFIG_FILE= "qipdconfig.txt";
        public const String ATSC4K_CONFIG_FILE = "atsc4kconfig.txt";
        public const String ATSC_SDI_4I_CONFIG_FILE = "atsc_sdi_4iconfig.txt";
        public const String IP_SDI_4I_CONFIG_FILE = "ipsdi4iconfig.txt";
        public const String ICC1TC_CONFIG_FILE = "icc1tcconfig.txt";
        public const String ATSC_MINI_CONFIG_FILE = "atscminiconfig.txt";
        public const String CUSTOM_RESET_FILE = "custom_reset.clo";
        public const String SFTP_LOG_FILE = "sftplog.txt";
        public const String TFTP_LOG_FILE = "tftpd32log.txt";
		public const String DXL_VERSIONS_FILE = "dxlversions.txt";
		public const String QIPD_VERSIONS_FILE = "qipdversions.txt";
        public const String ATSC_4K_VERSIONS_FILE = "atsc4kversions.txt";
        public const String ATSC_SDI_4I_VERSIONS_FILE = "atscsdi4iversions.txt";
        public const String IP_SDI_4I_VERSIONS_FILE = "ipsdi4iversions.txt";
        public const String ICC1TC_VERSIONS_FILE = "icc1tcversions.txt";
        public const String ATSC_MINI_VERSIONS_FILE = "atscminiversions.txt";
        public const String FILES_FILE = "files.txt";

        public const String USER_ADDRESSES = "useraddresses.txt";

        public const String QIPD_INIT_DEC_FILE = "HD4IP_App_V122_CS13E60429.bin";

        /// <summary>
        /// Text searched for inside tuner pack folder names by GetTunerPackLocalVersion; ATSC 4 has
        /// two spellings and both are accepted.
        /// </summary>
        public const String ATSC_4_DIR_ID1 = "ATSC 4";
        public const String ATSC_4_DIR_ID2 = "ATSC4";
        public const String ATSC_SDI_4_DIR_ID = "ATSC-SDI 4";
        public const String ATSCPLUS1_DIR_ID = "ATSC+1";
        public const String ATSCPLUSSDI_DIR_ID = "ATSC+SDI";

		//mapping of enum values to values in m_dirArray
		private String[] m_dirArray = null;

		/// <summary>
		/// Sizes the table to DirType.MAX so each enum value below MAX has a slot; only the data,
		/// app-data and manuals entries are set here, the pack entries stay null until Read or
		/// SetDir fills them, and the manuals folder is created if it is missing.
		/// </summary>
		public TkDir()
		{
            m_dirArray = new String[(int)DirType.MAX];

            m_dirArray[(int)DirType.DATA] = GetDataDirectory();
            m_dirArray[(int)DirType.APP_DATA] = GetAppDataDirectory();
            m_dirArray[(int)DirType.MANUALS] = GetManualsDirectory();
            if (!Directory.Exists(m_dirArray[(int)DirType.MANUALS]))
            {
                Directory.CreateDirectory(m_dirArray[(int)DirType.MANUALS]);
            }
		}

		/// <summary>
		/// Uses the root of the system directory's drive, or of the temp path when the system
		/// directory is null or empty; with a system directory of C:\Windows\System32 the root is
		/// C:\ and the result is that root joined with CR_DATA_DIRECTORY.
		/// </summary>
		public static String GetDataDirectory()
		{
            return Path.Combine(Path.GetPathRoot(String.IsNullOrEmpty(Environment.SystemDirectory) ? Path.GetTempPath() : Environment.SystemDirectory), 
									TkDir.CR_DATA_DIRECTORY);
		}

		/// <summary>
		/// Per-machine folder shared by all users; the directories file and the log files are
		/// placed here.
		/// </summary>
		public static String GetAppDataDirectory()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
									TkDir.CR_APP_DATA_DIRECTORY);
		}

		/// <summary>
		/// Folder of the assembly that contains this code, taken from its Location.
		/// </summary>
		public static String GetExecutingDirectory()
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			return Path.GetDirectoryName(executingAssembly.Location);
		}

		public static String GetManualsDirectory()
		{
			return Path.Combine(TkDir.GetDataDirectory(), TkDir.MANUALS_SUBDIR);
		}

		//Returns the log file path for the specified LogFileType
		public static String GetLogFilePath(LogFileType logType)
		{
			// Any other log type gives an empty string, so a caller has to check the result before
			// using it as a path.
			if(LogFileType.QMOD_LOG == logType)
				return Path.Combine(TkDir.GetAppDataDirectory(), TkDir.QMOD_LOG_FILE);
			if(LogFileType.LAN_LOG == logType)
				return Path.Combine(TkDir.GetAppDataDirectory(), TkDir.LAN_LOG_FILE);
			if(LogFileType.ERROR_LOG == logType)
				return Path.Combine(TkDir.GetAppDataDirectory(), TkDir.ERROR_LOG_FILE);

			return String.Empty;
		}

		/// <summary>
		/// Reads the directories file line by line: a line starting with a known key and a space
		/// sets that pack's entry to the rest of the line, trimmed, so "QIPD  D:\Packs\Qipd " gives
		/// D:\Packs\Qipd. A key seen twice keeps its last value and unknown lines are ignored.
		/// Returns false when the file can't be opened or read, when any table entry is still empty
		/// after defaults, or when an IOException occurs while creating folders.
		/// </summary>
		public bool Read()
		{
            bool success = true;

            StreamReader reader = null;
			try
			{
                String sPath = Path.Combine(m_dirArray[(int)DirType.APP_DATA], DIRECTORIES_FILE); 
				// Opening a file that does not exist throws FileNotFoundException, which is an
				// IOException, so the catch below turns that case into a false result.
				reader = new StreamReader(sPath);
                if (!File.Exists(sPath))
                {
                    success = false;
                }
                else
                {
                    String sLine = null;
                    while ((sLine = reader.ReadLine()) != null)
                    {
                        // Each key includes its trailing space and the Substring length is the
                        // key's length plus one, so "QMOD x" yields "x" while a line such as
                        // "QMODX" matches no key.
                        if (sLine.IndexOf("QMOD ") == 0)
                        {
                            m_dirArray[(int)DirType.QMOD_PACK] = sLine.Substring(5).Trim();
                        }
                        else if (sLine.IndexOf("TUNER ") == 0)
                        {
                            m_dirArray[(int)DirType.TUNER_PACK] = sLine.Substring(6).Trim();
                        }
                        else if (sLine.IndexOf("DXL ") == 0)
                        {
                        	m_dirArray[(int)DirType.DXL_PACK] = sLine.Substring(4).Trim();
                        }
                        else if (sLine.IndexOf("QIPD ") == 0)
                        {
                        	m_dirArray[(int)DirType.QIPD_PACK] = sLine.Substring(5).Trim();
                        }
                        else if (sLine.IndexOf("ATSC4K ") == 0)
                        {
                        	m_dirArray[(int)DirType.ATSC_4K_PACK] = sLine.Substring(7).Trim();
                        }
                        else if (sLine.IndexOf("ATSCSDI4I ") == 0)
                        {
                        	m_dirArray[(int)DirType.ATSC_SDI_4I_PACK] = sLine.Substring(10).Trim();
                        }
                        else if (sLine.IndexOf("IPSDI4I ") == 0)
                        {
                        	m_dirArray[(int)DirType.IP_SDI_4I_PACK] = sLine.Substring(8).Trim();
                        }
                        else if (sLine.IndexOf("ICC1TC ") == 0)
                        {
                        	m_dirArray[(int)DirType.ICC1TC_PACK] = sLine.Substring(7).Trim();
                        }
                        else if (sLine.IndexOf("ATSCMINI ") == 0)
                        {
                        	m_dirArray[(int)DirType.ATSC_MINI_PACK] = sLine.Substring(9).Trim();
                        }
                    }
                    
                    // The reader is closed before the defaults below because each Write opens the
                    // same file again for writing.
                    reader.Close();

        	        //Write defaults for any pack directories that are missing
            	    if (string.IsNullOrEmpty(m_dirArray[(int)DirType.DXL_PACK]))
                	{
                        // Defaults sit under the data directory, one named folder per pack; Write
                        // rewrites the whole file each time, so several missing keys cause several
                        // rewrites and the last one holds all of them. QMOD and TUNER get no
                        // default here.
                        m_dirArray[(int)DirType.DXL_PACK] = Path.Combine(TkDir.GetDataDirectory(), "Dxl");
                	    Write();
                	}
            	    if (string.IsNullOrEmpty(m_dirArray[(int)DirType.QIPD_PACK]))
                	{
                        m_dirArray[(int)DirType.QIPD_PACK] = Path.Combine(TkDir.GetDataDirectory(), "Qipd");
                	    Write();
                	}
                    if (string.IsNullOrEmpty(m_dirArray[(int)DirType.ATSC_4K_PACK]))
                    {
                        m_dirArray[(int)DirType.ATSC_4K_PACK] = Path.Combine(TkDir.GetDataDirectory(), "Atsc4K");
                        Write();
                    }
                    if (string.IsNullOrEmpty(m_dirArray[(int)DirType.ATSC_SDI_4I_PACK]))
                    {
                    	m_dirArray[(int)DirType.ATSC_SDI_4I_PACK] = Path.Combine(TkDir.GetDataDirectory(), "AtscSDI4i");
                        Write();
                    }
                    if (string.IsNullOrEmpty(m_dirArray[(int)DirType.IP_SDI_4I_PACK]))
                    {
                    	m_dirArray[(int)DirType.IP_SDI_4I_PACK] = Path.Combine(TkDir.GetDataDirectory(), "IpSDI4i");
                        Write();
                    }
                    if (string.IsNullOrEmpty(m_dirArray[(int)DirType.ICC1TC_PACK]))
                    {
                    	m_dirArray[(int)DirType.ICC1TC_PACK] = Path.Combine(TkDir.GetDataDirectory(), "ICC1TC");
                        Write();
                    }
                    if (string.IsNullOrEmpty(m_dirArray[(int)DirType.ATSC_MINI_PACK]))
                    {
                    	m_dirArray[(int)DirType.ATSC_MINI_PACK] = Path.Combine(TkDir.GetDataDirectory(), "AtscMini");
                        Write();
                    }

                    //Verify that none of the directories are null
                    foreach (string dirVar in m_dirArray)
                    {
                        // Any null or empty entry, such as a QMOD or TUNER key missing from the
                        // file, makes Read return false and skips folder creation.
                        if (string.IsNullOrEmpty(dirVar))
                        {
                            success = false;
                        }
                    }
                    if (success)
                    {
                        // Folders are created only after every entry is known to be non-empty, so
                        // an incomplete table creates nothing.
                        foreach (string dirVar in m_dirArray)
                        {
                            if (!Directory.Exists(dirVar))
                            {
                                Directory.CreateDirectory(dirVar);
                            }
                        }
                    }
                }
            }
			catch(IOException)
			{
				success = false;
				if(null != reader)
					reader.Close();
			}

			return success;
		}

		/// <summary>
		/// Writes one line per pack in the key, space, path form that Read parses, in a fixed
		/// order, replacing the file. A null entry is written as the key and a space, which Read
		/// turns back into an empty entry. Returns false on an IOException.
		/// </summary>
		public bool Write()
		{
			bool success = true;
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter(Path.Combine(m_dirArray[(int)DirType.APP_DATA], DIRECTORIES_FILE));
				String sLine;
				sLine = "QMOD " + m_dirArray[(int)DirType.QMOD_PACK];
				sw.WriteLine(sLine);
				sLine = "TUNER " + m_dirArray[(int)DirType.TUNER_PACK];
				sw.WriteLine(sLine);
                sLine = "DXL " + m_dirArray[(int)DirType.DXL_PACK];
				sw.WriteLine(sLine);
                sLine = "QIPD " + m_dirArray[(int)DirType.QIPD_PACK];
                sw.WriteLine(sLine);
                sLine = "ATSC4K " + m_dirArray[(int)DirType.ATSC_4K_PACK];
                sw.WriteLine(sLine);
                sLine = "ATSCSDI4I " + m_dirArray[(int)DirType.ATSC_SDI_4I_PACK];
                sw.WriteLine(sLine);
                sLine = "IPSDI4I " + m_dirArray[(int)DirType.IP_SDI_4I_PACK];
                sw.WriteLine(sLine);
                sLine = "ICC1TC " + m_dirArray[(int)DirType.ICC1TC_PACK];
                sw.WriteLine(sLine);
                sLine = "ATSCMINI " + m_dirArray[(int)DirType.ATSC_MINI_PACK];
                sw.WriteLine(sLine);
                sw.Close();
			}
			catch(IOException)
			{
				success = false;
				if(null != sw)
					sw.Close();
			}
			return success;
		}

		/// <summary>
		/// DirType.MAX is the table size rather than a slot, so it gives an empty string; other
		/// values return the stored entry, which is null for a pack not yet read or set.
		/// </summary>
		public String GetDir(DirType dirType)
		{
			if(DirType.MAX != dirType)
				return m_dirArray[(int)dirType];
			return String.Empty;
		}

		/// <summary>
		/// Null or empty values and DirType.MAX are ignored, leaving the old entry; the change
		/// stays in memory until Write is called.
		/// </summary>
		public void SetDir(DirType dirType, String dir)
		{
			if(DirType.MAX != dirType)
			{
				if(!String.IsNullOrEmpty(dir))
					m_dirArray[(int)dirType] = dir;
			}
		}

		/// <summary>
		/// Returns null if the pack folder is missing or the type has no config pattern below,
		/// otherwise that pack's files named like qmodconfig-*.txt, which can be an empty array.
		/// </summary>
		public static FileInfo[] GetConfigFiles(DirType dirType)
		{
			String sPath = TkForm.GetDir(dirType);
			if(!Directory.Exists(sPath))
			{
				return null;
			}
			DirectoryInfo di = new DirectoryInfo(sPath);
			FileInfo[] configFiles = null;
			switch (dirType)
			{
				case DirType.QMOD_PACK:
					configFiles = di.GetFiles("qmodconfig-*.txt");
					break;
                case DirType.QIPD_PACK:
                    configFiles = di.GetFiles("qipdconfig-*.txt");
                    break;
                case DirType.ATSC_4K_PACK:
                    configFiles = di.GetFiles("atsc4kconfig-*.txt");
                    break;
                case DirType.ATSC_SDI_4I_PACK:
                    configFiles = di.GetFiles("atscsdi4iconfig-*.txt");
                    break;
                case DirType.IP_SDI_4I_PACK:
                    configFiles = di.GetFiles("ipsdi4iconfig-*.txt");
                    break;
                case DirType.ICC1TC_PACK:
                    configFiles = di.GetFiles("icc1tcconfig-*.txt");
                    break;
                case DirType.ATSC_MINI_PACK:
                    configFiles = di.GetFiles("atscminiconfig-*.txt");
                    break;
			}
			return configFiles;
		}

		/// <summary>
		/// Routes to the per-pack listing method; types with no case here give null.
		/// </summary>
		public static FileInfo[] GetFwFileInfo(DirType dirId, bool isApp)
		{
			FileInfo[] fileInfo = null;
			
			switch(dirId)
			{
				case DirType.DXL_PACK:
					fileInfo = GetDxlFiles(isApp);
					break;
                case DirType.QIPD_PACK:
                    fileInfo = GetQipdFiles(isApp);
                    break;
                case DirType.ATSC_4K_PACK:
                    fileInfo = GetAtsc4KFiles(isApp);
                    break;
                case DirType.ATSC_SDI_4I_PACK:
                    fileInfo = GetAtscSDI4iFiles(isApp);
                    break;
                case DirType.IP_SDI_4I_PACK:
                    fileInfo = GetIpSDI4iFiles(isApp);
                    break;
                case DirType.ICC1TC_PACK:
                    fileInfo = GetIcc1tcFiles(isApp);
                    break;
                case DirType.ATSC_MINI_PACK:
                    fileInfo = GetAtscMiniFiles(isApp);
                    break;
			}
			
			return fileInfo;
		}

		/// <summary>
		/// Here isApp true selects the ICE_HE_DXL_ pattern and false the DXL_bl_ pattern; a missing
		/// folder gives null.
		/// </summary>
		public static FileInfo[] GetDxlFiles(bool isApp)
		{
			String sPath = TkForm.GetDir(DirType.DXL_PACK);
			if(!Directory.Exists(sPath))
			{
				return null;
			}
			DirectoryInfo di = new DirectoryInfo(sPath);
			String sPattern = String.Empty;
			if(isApp)
			{
				sPattern = "ICE_HE_DXL_*.s37";
			}
			else
			{
				sPattern = "DXL_bl_*.s37";
			}
			return di.GetFiles(sPattern);
		}

		/// <summary>
		/// In this and each listing method below, isApp false selects the pattern containing _BL_
		/// and true the one without it; a missing folder gives null.
		/// </summary>
		public static FileInfo[] GetQipdFiles(bool isApp)
		{
			String sPath = TkForm.GetDir(DirType.QIPD_PACK);
			if(!Directory.Exists(sPath))
			{
				return null;
			}
			DirectoryInfo di = new DirectoryInfo(sPath);
			String sPattern = String.Empty;
			if(!isApp)
			{
				sPattern = "QIP-D_BL_V*.s37";
			}
			else
			{
				sPattern = "QIP-D_V*.s37";
			}
            return di.GetFiles(sPattern);
		}


        public static FileInfo[] GetAtsc4KFiles(bool isApp)
        {
            String sPath = TkForm.GetDir(DirType.ATSC_4K_PACK);
            if (!Directory.Exists(sPath))
            {
                return null;
            }
            DirectoryInfo di = new DirectoryInfo(sPath);
            String sPattern = String.Empty;
            if (!isApp)
            {
                sPattern = "ATSC_4K_BL_V*.s37";
            }
            else
            {
                sPattern = "ATSC_4K_V*.s37";
            }
            return di.GetFiles(sPattern);
        }

        public static FileInfo[] GetAtscSDI4iFiles(bool isApp)
        {
            String sPath = TkForm.GetDir(DirType.ATSC_SDI_4I_PACK);
            if (!Directory.Exists(sPath))
            {
                return null;
            }
            DirectoryInfo di = new DirectoryInfo(sPath);
            String sPattern = String.Empty;
            if (!isApp)
            {
                sPattern = "ATSC_4K_BL_V*.s37";
            }
            else
            {
                sPattern = "ATSC_4K_V*.s37";
            }
            return di.GetFiles(sPattern);
        }

        public static FileInfo[] GetIpSDI4iFiles(bool isApp)
        {
            String sPath = TkForm.GetDir(DirType.IP_SDI_4I_PACK);
            if (!Directory.Exists(sPath))
            {
                return null;
            }
            DirectoryInfo di = new DirectoryInfo(sPath);
            String sPattern = String.Empty;
            if (!isApp)
            {
                sPattern = "IP-SDI_4i_BL_V*.s37";
            }
            else
            {
                sPattern = "IP-SDI_4i_V*.s37";
            }
            return di.GetFiles(sPattern);
        }

        public static FileInfo[] GetIcc1tcFiles(bool isApp)
        {
            String sPath = TkForm.GetDir(DirType.ICC1TC_PACK);
            if (!Directory.Exists(sPath))
            {
                return null;
            }
            DirectoryInfo di = new DirectoryInfo(sPath);
            String sPattern = String.Empty;
            if (!isApp)
            {
                sPattern = "ICC1-TC_BL_V*.s37";
            }
            else
            {
                sPattern = "ICC1-TC_V*.s37";
            }
            return di.GetFiles(sPattern);
        }

        public static FileInfo[] GetAtscMiniFiles(bool isApp)
        {
            String sPath = TkForm.GetDir(DirType.ATSC_MINI_PACK);
            if (!Directory.Exists(sPath))
            {
                return null;
            }
            DirectoryInfo di = new DirectoryInfo(sPath);
            String sPattern = String.Empty;
            if (!isApp)
            {
                sPattern = "ATSC-MINI_BL_V*.s37";
            }
            else
            {
                sPattern = "ATSC-MINI_V*.s37";
            }
            return di.GetFiles(sPattern);
        }

        /// <summary>
        /// Finds the highest version among the tuner pack folders for the four ATSC pack types; any
        /// other type, or no matching folder, gives an empty MultiVersion. Each matching folder's
        /// last path segment goes to VersionInfo.GetTunerPackFileVersion and the results are
        /// compared part by part with TriPartVersion.
        /// </summary>
        public static MultiVersion GetTunerPackLocalVersion(FwPack packType)
        {
            String tunerPackId = string.Empty;
            switch (packType)
            {
                case FwPack.ATSCPLUS1:
                    tunerPackId = ATSCPLUS1_DIR_ID;
                    break;
                case FwPack.ATSCPLUSSDI:
                    tunerPackId = ATSCPLUSSDI_DIR_ID;
                    break;
                case FwPack.ATSC_4:
                    tunerPackId = ATSC_4_DIR_ID1;
                    break;
                case FwPack.ATSC_SDI_4:
                    tunerPackId = ATSC_SDI_4_DIR_ID;
                    break;
            }
            if (string.IsNullOrEmpty(tunerPackId))
            {
                return new MultiVersion();
            }

            List<string> dirList = Directory.EnumerateDirectories(TkForm.GetDir(DirType.TUNER_PACK)).ToList();

            List<MultiVersion> versionList = new List<MultiVersion>();
            foreach (String pathDir in dirList)
            {
                // Matching is a substring test on the full path, and ATSC_4 accepts both of its
                // folder spellings.
                if (pathDir.Contains(tunerPackId) || (FwPack.ATSC_4 == packType && pathDir.Contains(ATSC_4_DIR_ID2)))
                {
                    //Remove path
                    int dirStart = pathDir.LastIndexOf("\\");
                    // Keeps only the text after the last backslash; with no backslash LastIndexOf
                    // gives -1 and the whole string is kept.
                    String dirFWName = pathDir.Substring(dirStart + 1);

                    MultiVersion runningV = VersionInfo.GetTunerPackFileVersion(packType, dirFWName);
                    
                    versionList.Add(runningV);
                }
            }

            //Go through the list of directories, find the most current, and send it back
            if (versionList.Count == 0)
            {
                return new MultiVersion();
            }

            // A candidate replaces the current highest if its first part is greater, or with an
            // equal first part if its second part is greater. For example, against {1.2, 3.0},
            // {1.3, 1.0} wins on the first part, {1.2, 3.1} wins on the second and {1.1, 4.0}
            // loses. On a tie the earlier entry is kept.
            MultiVersion highestV = null;
            foreach (MultiVersion mv in versionList)
            {
                if (null == highestV)
                {
                    highestV = mv;
                }
                else
                {
                    //First check v-one
                    TriPartVersion v1TriV = new TriPartVersion(mv.One);
                    TriPartVersion hv1TriV = new TriPartVersion(highestV.One);
                    if(v1TriV.GreaterThan(hv1TriV))
                    {
                        highestV = mv;
                        continue;
                    }
                    //Check v-two too
                    TriPartVersion v2TriV = new TriPartVersion(mv.Two);
                    TriPartVersion hv2TriV = new TriPartVersion(highestV.Two);
                    // Reached only when the candidate's first part is not greater, so the second
                    // condition limits this to an equal first part; a lower first part never wins
                    // on its second part.
                    if(v2TriV.GreaterThan(hv2TriV) && !hv1TriV.GreaterThan(v1TriV))
                    {
                        highestV = mv;
                    }
                }
            }
            return highestV;
        }
	}
}
