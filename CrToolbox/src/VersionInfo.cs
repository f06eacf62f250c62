/*
 * Holds one DownloadInfo for each firmware pack and for the Toolbox itself, with local and server
 * version strings, in an array indexed by FwPack. Local versions come from scanning each pack's
 * directory for files whose names carry a version and keeping the greatest TriPartVersion; the
 * Toolbox's comes from the executing assembly. Server versions, file names and download paths come
 * from Read, which parses a version_info file made of pack-name lines followed by
 * "versions|filename" lines and deletes the file once parsed. SetLocalVersions refreshes every
 * pack's local versions in one call, and GetDownloadInfo hands out a pack's record.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace NorteRex
{
    public class VersionInfo
    {
        /// <summary>
        /// Sized to FwPack.MAX and filled in the constructor, so every index below MAX holds a
        /// DownloadInfo; GetDownloadInfo refuses NONE and MAX.
        /// </summary>
        private DownloadInfo[] m_verArray;

        /// <summary>
        /// None of these base and confirmation version strings is read inside this class.
        /// </summary>
        public static string QIPD_DEC_FULL_BASE = "1.19";             // For confirmation dialog - QIP-D   -- Rev 1.19
        public static string ATSC_4K_DEC_FULL_BASE = "7.16";          // For confirmation dialog - ATSC 4K -- Rev 7.16
        public static string ATSC_SDI_4I_DEC_FULL_BASE = "4.01";      // For confirmation dialog - ATSC-SDI 4i ASI -- Rev 4.01
        public static string IP_SDI_4I_DEC_FULL_BASE = "1.00";        // For confirmation dialog - IP-SDI 4i
        public static string ATSC_MINI_FULL_BASE = "1.00";            // For checking minimum base - ATSC-mini     -- Rev 1.00
        public static string QIPD_APP_BC_CONFIRM = "2.18";            // For confirmation dialog - QIP-D  -- APP Rev 2.18
        public static string ATSC_4K_APP_BC_CONFIRM = "2.08";         // For confirmation dialog - ATSC 4K -- APP Rev 2.08
        public static string ATSC_SDI_4I_APP_BC_CONFIRM = "2.14";     // For confirmation dialog - ATSC-SDI 4i ASI -- APP Rev 2.14
        public static string IP_SDI_4I_APP_BC_CONFIRM = "3.00";       // For confirmation dialog - IP-SDI-4i -- APP Rev 3.00
        public static string ATSC_MINI_APP_BC_CONFIRM = "0.03";       // For confirmation dialog - ATSC-mini -- APP Rev 0.03
        
        /*------------------------------------------------------------
         * Constructor
         * -----------------------------------------------------------*/
        public VersionInfo()
        {
            //
            // The indexing of the array is maintained by the enum 
            // type FwPack. 
            //
            m_verArray = new DownloadInfo[(int)FwPack.MAX];

            // Every slot gets an object, so the setters below can write LocalVersion and
            // ServerVersion fields without null checks.
            for (int i = 0; i < (int)FwPack.MAX; i++)
            {
                m_verArray[i] = new DownloadInfo();
            }

            //
            // Get the Toolbox's local version from the assembly version  
            //
            string version =
            Assembly.GetExecutingAssembly().GetName().Version.ToString();

            int lastInstance = version.LastIndexOf('.');

            m_verArray[(int)FwPack.TOOLBOX].LocalVersion.One
               = version.Substring(0, lastInstance);
        }

        /*-------------------------------------------------------------
		 * GetDownloadInfo
         * Returns the requested element
         *-------------------------------------------------------------*/
        public DownloadInfo GetDownloadInfo(FwPack packType)
        {
            // Any other value indexes the array directly, so callers must pass a value from 0 to
            // MAX-1.
            return ((packType == FwPack.MAX || packType == FwPack.NONE) ?
                        null : m_verArray[(int)packType]);
        }

        /*-------------------------------------------------------------
         * SetLocalVersions
         * Sets the local versions of all packs
         *------------------------------------------------------------
         */
        public void SetLocalVersions()
        {
            // Each call recomputes a different pack's local version from disk, so the order does
            // not matter. SetLocalTbDecVersion sets only One for its packs; only DXL gets
            // bootloader and application versions, through SetLocalAppBlVersions.
            SetLocalTnrVersions();
            SetLocalQmodVersion();
            SetLocalAppBlVersions(FwPack.DXL);
            SetLocalTbDecVersion(FwPack.QIPD_DEC);
            SetLocalTbDecFullVersion(FwPack.QIPD_DEC_FULL);
            SetLocalTbDecVersion(FwPack.ATSC_4K_DEC);
            SetLocalTbDecFullVersion(FwPack.ATSC_4K_DEC_FULL);
            SetLocalTbDecVersion(FwPack.ATSC_SDI_4I);
            SetLocalTbDecVersion(FwPack.IP_SDI_4I);
            SetLocalTbDecVersion(FwPack.ICC1TC);
            SetLocalTbDecVersion(FwPack.ATSC_MINI);
        }


        /*-------------------------------------------------------------
         * SetLocalTnrVersions
         * Sets the local versions of the tuner packs
         *------------------------------------------------------------
         */
        public void SetLocalTnrVersions()
        {
            //
            // First, remove any local versions after a version transition
            //
            m_verArray[(int)FwPack.ATSC_4].LocalVersion.Clear();
            // Each of the four tuner packs gets the version TkDir reports for it. Unlike the
            // directory scans below, this method does no directory check of its own.
            MultiVersion multiVersion =
                TkDir.GetTunerPackLocalVersion(FwPack.ATSC_4);
            m_verArray[(int)FwPack.ATSC_4].LocalVersion.Copy(multiVersion);

            m_verArray[(int)FwPack.ATSCPLUS1].LocalVersion.Clear();
            multiVersion =
                TkDir.GetTunerPackLocalVersion(FwPack.ATSCPLUS1);
            m_verArray[(int)FwPack.ATSCPLUS1].LocalVersion.Copy(multiVersion);

            m_verArray[(int)FwPack.ATSCPLUSSDI].LocalVersion.Clear();
            multiVersion =
                TkDir.GetTunerPackLocalVersion(FwPack.ATSCPLUSSDI);
            m_verArray[(int)FwPack.ATSCPLUSSDI].LocalVersion.Copy(multiVersion);

            //
            // Next, set the eariest local versions
            //
            m_verArray[(int)FwPack.ATSC_SDI_4].LocalVersion.Clear();
            multiVersion =
                TkDir.GetTunerPackLocalVersion(FwPack.ATSC_SDI_4);
            m_verArray[(int)FwPack.ATSC_SDI_4].LocalVersion.Copy(multiVersion);
        }


        /*-------------------------------------------------------------
    	 * For QMOD/QIP, find the newest configuration revision. 
        /*-------------------------------------------------------------
         */
        public void SetLocalQmodVersion()
        {
            // If the pack directory is missing the method returns without clearing, so the
            // previous local version is kept.
            string directoryA = TkForm.GetDir(DirType.QMOD_PACK);
            if (!Directory.Exists(directoryA))
            {
                return;
            }

            TriPartVersion latestVersion = null;

            //
            // Determine the latest version number of the config files we'll be fetching
            //
            DirectoryInfo dirInfo = new DirectoryInfo(directoryA);
            // GetFiles returns an empty array, not null, when nothing matches, so an empty folder
            // leads to Clear below.
            FileInfo[] fileInfoArray = dirInfo.GetFiles("qmodconfig-*.txt");

            if (fileInfoArray != null)
            {
                foreach (FileInfo fi in fileInfoArray)
                {
                    // TriPartVersion.Parse pulls a version out of the file name; names that give
                    // an empty string are skipped.
                    string sA = TriPartVersion.Parse(fi.Name);
                    if (!string.IsNullOrEmpty(sA))
                    {
                        if (latestVersion == null)
                        {
                            latestVersion = new TriPartVersion(sA);
                        }
                        else
                        {
                            TriPartVersion tpv = new TriPartVersion(sA);
                            // The first parsed version becomes the maximum, and each later one
                            // replaces it only if GreaterThan reports it as newer, so on a tie the
                            // earlier file is kept.
                            if (tpv.GreaterThan(latestVersion))
                            {
                                latestVersion = tpv;
                            }
                        }
                    }
                }
            }

            if (latestVersion != null)
            {
                // Only One is set. When no versioned file is found the slot is cleared rather than
                // left holding an old value.
                m_verArray[(int)FwPack.QMOD_QIP].LocalVersion.One = latestVersion.Original;
            }
            else
            {
                m_verArray[(int)FwPack.QMOD_QIP].LocalVersion.Clear();
            }
        }


        /*-----------------------------------------------
        * SetLocalTbDecVersion 
         *  QIP Decoder
         *  ATSC 4K
         *  ATSC-SDI 4i ASI
         *  IP-SDI 4i
         *------------------------------------------------*/
        public void SetLocalTbDecVersion(FwPack packType)
        {
            // The QIP-D directory is the default, used for QIPD_DEC and any pack type not named
            // below.
            string directoryA = TkForm.GetDir(DirType.QIPD_PACK);
            // Pack types map to directories in this chain and to file-name patterns in the next
            // one, so both chains must be kept in step when a pack is added.
            if (packType == FwPack.ATSC_4K_DEC)
            {
                directoryA = TkForm.GetDir(DirType.ATSC_4K_PACK);
            }
            else if (packType == FwPack.ATSC_SDI_4I)
            {
                directoryA = TkForm.GetDir(DirType.ATSC_SDI_4I_PACK);
            }
            else if (packType == FwPack.IP_SDI_4I)
            {
                directoryA = TkForm.GetDir(DirType.IP_SDI_4I_PACK);
            }
            else if (packType == FwPack.ICC1TC)
            {
                directoryA = TkForm.GetDir(DirType.ICC1TC_PACK);
            }
            else if (packType == FwPack.ATSC_MINI)
            {
                directoryA = TkForm.GetDir(DirType.ATSC_MINI_PACK);
            }

            if (!Directory.Exists(directoryA))
            {
                return;
            }

            TriPartVersion latestVersion = null;

            //
            // Determine the latest version number of the config files we'll be fetching
            //
            DirectoryInfo dirInfo = new DirectoryInfo(directoryA);
            FileInfo[] fileInfoArray = null;
            // Each pack type has its own config-file pattern. A pack type with no pattern leaves
            // the array null, which ends in Clear when the directory exists.
            if (packType == FwPack.QIPD_DEC)
            {
                fileInfoArray = dirInfo.GetFiles("qipdconfig-*.txt");
            }
            else if (packType == FwPack.ATSC_4K_DEC)
            {
                fileInfoArray = dirInfo.GetFiles("atsc4kconfig-*.txt");
            }
            else if (packType == FwPack.ATSC_SDI_4I)
            {
                fileInfoArray = dirInfo.GetFiles("atscsdi4iconfig-*.txt");
            }
            else if (packType == FwPack.IP_SDI_4I)
            {
                fileInfoArray = dirInfo.GetFiles("ipsdi4iconfig-*.txt");
            }
            else if (packType == FwPack.ICC1TC)
            {
                fileInfoArray = dirInfo.GetFiles("icc1tcconfig-*.txt");
            }
            else if (packType == FwPack.ATSC_MINI)
            {
                fileInfoArray = dirInfo.GetFiles("atscminiconfig-*.txt");
            }

            // This is the same newest-version scan as in SetLocalQmodVersion.
            if (fileInfoArray != null)
            {
                foreach (FileInfo fi in fileInfoArray)
                {
                    string sA = TriPartVersion.Parse(fi.Name);
                    if (!string.IsNullOrEmpty(sA))
                    {
                        if (latestVersion == null)
                        {
                            latestVersion = new TriPartVersion(sA);
                        }
                        else
                        {
                            TriPartVersion tpv = new TriPartVersion(sA);
                            if (tpv.GreaterThan(latestVersion))
                            {
                                latestVersion = tpv;
                            }
                        }
                    }
                }
            }

            if (latestVersion != null)
            {
                // Only LocalVersion.One is set for these packs.
                m_verArray[(int)packType].LocalVersion.One = latestVersion.Original;
            }
            else
            {
                m_verArray[(int)packType].LocalVersion.Clear();
            }
        }


        /*-----------------------------------------------
       * SetLocalTbDecFullVersion 
        *  QIP Decoder
        *  ATSC 4K
       *------------------------------------------------*/
        public void SetLocalTbDecFullVersion(FwPack packType)
        {
            // Any pack type other than QIPD_DEC_FULL is treated as ATSC 4K, both for the directory
            // and for the file pattern.
            string directoryA = TkForm.GetDir(
                packType == FwPack.QIPD_DEC_FULL ? DirType.QIPD_FULL_PACK : DirType.ATSC_4K_FULL_PACK);

            // A missing directory returns early and keeps the previous value, as in the other
            // scans.
            if (!Directory.Exists(directoryA))
            {
                return;
            }

            TriPartVersion latestVersion = null;

            //
            // Determine the latest version number of the config files we'll be fetching
            //
            DirectoryInfo dirInfo = new DirectoryInfo(directoryA);
            FileInfo[] fileInfoArray = null;
            if (packType == FwPack.QIPD_DEC_FULL)
            {
                fileInfoArray = dirInfo.GetFiles("HD4IP_Full_*.bin");
            }
            else
            {
                // ATSC 4K
                fileInfoArray = dirInfo.GetFiles("UD4_Full_*.bin");
            }

            if (fileInfoArray != null)
            {
                foreach (FileInfo fi in fileInfoArray)
                {
                    // Ignore AP portion of the file
                    string sA = string.Empty;
                    // Takes the first "V" followed by digits in the name and puts a dot after the
                    // first digit, so "UD4_Full_V716.bin" gives "716" and then "7.16". The match
                    // is case-sensitive, so a lowercase "v" is not found.
                    Match match =
                       Regex.Match(fi.Name, "V(\\d+)");      // "V" followed by digits
                    if (match.Success)
                    {
                        sA = match.Groups[1].Captures[0].Value;
                        // A single digit such as "V7" gives "7.", because Insert at the end of the
                        // string is allowed.
                        sA = sA.Insert(1, ".");
                    }
                    
                    if (!string.IsNullOrEmpty(sA))
                    {
                        if (latestVersion == null)
                        {
                            latestVersion = new TriPartVersion(sA);
                        }
                        else
                        {
                            TriPartVersion tpv = new TriPartVersion(sA);
                            if (tpv.GreaterThan(latestVersion))
                            {
                                latestVersion = tpv;
                            }
                        }
                    }
                }
            }

            if (latestVersion != null)
            {
                m_verArray[(int)packType].LocalVersion.One = latestVersion.Original;
            }
            else
            {
                m_verArray[(int)packType].LocalVersion.Clear();
            }
        }


        /**********************************************************
        * SetLocalAppBlVersions: Sets the local bootloader and application versions 
        **********************************************************/ 
        public void SetLocalAppBlVersions(FwPack packId)
        {
            // Every switch arm either assigns a pack directory or returns, so after the switch
            // packDir names one of the seven listed directories.
            DirType packDir = DirType.MAX;

            switch (packId)
            {
                case FwPack.DXL:         packDir = DirType.DXL_PACK;      break;
                case FwPack.QIPD_DEC:    packDir = DirType.QIPD_PACK;     break;
                case FwPack.ATSC_4K_DEC: packDir = DirType.ATSC_4K_PACK;  break;
                case FwPack.ATSC_SDI_4I: packDir = DirType.ATSC_SDI_4I_PACK;  break;
                case FwPack.IP_SDI_4I:   packDir = DirType.IP_SDI_4I_PACK;  break;
                case FwPack.ICC1TC:      packDir = DirType.ICC1TC_PACK;  break;
                case FwPack.ATSC_MINI:   packDir = DirType.ATSC_MINI_PACK; break;
                // Full-image packs and any unlisted pack have no bootloader/application pair, and
                // their versions are left untouched.
                case FwPack.QIPD_DEC_FULL: case FwPack.ATSC_4K_DEC_FULL: return;
                default: return;
            }

            // A missing pack directory leaves both slots unchanged.
            if (!Directory.Exists(TkForm.GetDir(packDir)))
            {
                return;
            }

            bool isBootLoader;
            // Pass 0 reads bootloader files into LocalVersion.One and pass 1 reads application
            // files into Two; GetFwFileInfo gets true on the application pass.
            for (int i = 0; i < 2; i++)
            {
                isBootLoader = (i == 0 ? true : false);

                //
                // Determine the latest version number of the pack firmware we'll be fetching
                //
                TriPartVersion latestVersion = null;
                FileInfo[] fileInfoArray = TkDir.GetFwFileInfo(packDir, !isBootLoader);
                if (fileInfoArray != null)
                {
                    foreach (FileInfo fi in fileInfoArray)
                    {
                        string sA = TriPartVersion.Parse(fi.Name);
                        if (!string.IsNullOrEmpty(sA))
                        {
                            if (latestVersion == null)
                            {
                                latestVersion = new TriPartVersion(sA);
                            }
                            else
                            {
                                TriPartVersion tpv = new TriPartVersion(sA);
                                if (tpv.GreaterThan(latestVersion))
                                {
                                    latestVersion = tpv;
                                }
                            }
                        }
                    }
                }

                if (latestVersion != null)
                {
                    if (isBootLoader) 
                    {
                        m_verArray[(int)packId].LocalVersion.One = latestVersion.Original;
                    }
                    else
                    {
                        m_verArray[(int)packId].LocalVersion.Two = latestVersion.Original;
                    }
                }
                else
                {
                    if (isBootLoader) 
                    {
                        // Only this pass's slot is emptied, so a missing application file does not
                        // wipe the bootloader version.
                        m_verArray[(int)packId].LocalVersion.One = string.Empty;
                    }
                    else
                    {
                        m_verArray[(int)packId].LocalVersion.Two = string.Empty;
                    }
                }
            }
        }


        /**********************************************************
         * GetTunerPackFileVersion
         * Method takes a Pack Type and a filename and returns
         * a multiversion structure indicating two application versions 
         **********************************************************/
        public static MultiVersion GetTunerPackFileVersion(
                         FwPack packType, string filename)
        {
            // Matches three or more digits, a hyphen, any non-digits, then three or more digits.
            // For example, "105-V210" gives "1.05" and "2.10".
            string TUNER_PATTERN =
                //  i   ii    iii        
                   @"(\d{3,})-\D*(\d{3,})";

            string sA = string.Empty;

            MultiVersion mv = new MultiVersion();

            Match match = Regex.Match(filename, TUNER_PATTERN);

            // With no match, both parts keep the values of a new MultiVersion.
            if (match.Success)
            {
                // Application/Bootloader versiion
                sA = match.Groups[1].Captures[0].Value;
                // Insert(1, ".") puts the dot after the first digit whatever the length, so "1234"
                // becomes "1.234".
                mv.One = sA.Insert(1, ".");

                sA = match.Groups[2].Captures[0].Value;
                mv.Two = sA.Insert(1, ".");
            }

            return mv;
        }


    /**********************************************************
     * Read
     * Reads a version_info file
     **********************************************************/
        public bool Read(DlFilesType filesType, string path)
        {
            // Returns false when the file is missing or any exception occurs. On success the file
            // is deleted after the reader is closed; a failure while reading leaves the file in
            // place.
            bool status = true;
            if (File.Exists(path))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(path))
                    {
                        // Each line is trimmed before it is tested, so spaces around pack names
                        // and data lines do not matter.
                        string line = sr.ReadLine();

                        string subDirLine = string.Empty;

                        // packType starts as NONE, so data lines before the first pack name are
                        // skipped.
                        FwPack packType = FwPack.NONE;
                        while (line != null)
                        {
                            line = line.Trim();
                            // A blank line ends the current section, so data lines after it are
                            // ignored until the next pack name.
                            if (string.IsNullOrEmpty(line))
                            {
                                packType = FwPack.NONE;
                                subDirLine = string.Empty;
                            }

                            // Pack names are compared without the leading slash while subDirLine
                            // keeps it, so the line "DXL" selects FwPack.DXL and records "/DXL".
                            // Matching is exact and case-sensitive, so "dxl" would be taken as a
                            // data line of the open section.
                            if (line == "/ATSC+1".Substring(1))
                            {
                                subDirLine = "/ATSC+1";
                                packType = FwPack.ATSCPLUS1;
                            }
                            else if (line == "/ATSC+SDI".Substring(1))
                            {
                                subDirLine = "/ATSC+SDI";
                                packType = FwPack.ATSCPLUSSDI;
                            }
                            else if (line == "/ATSC4".Substring(1))
                            {
                                subDirLine = "/ATSC4";
                                packType = FwPack.ATSC_4;
                            }
                            else if (line == "/ATSC-SDI4".Substring(1))
                            {
                                subDirLine = "/ATSC-SDI4";
                                packType = FwPack.ATSC_SDI_4;
                            }
                            else if (line == "/DXL".Substring(1))
                            {
                                subDirLine = "/DXL";
                                packType = FwPack.DXL;
                            }
                            else if (line == "/QIPD_DEC".Substring(1))
                            {
                                subDirLine = "/QIPD_DEC";
                                packType = FwPack.QIPD_DEC;
                            }
                            else if (line == "/QIPD_DEC_FULL".Substring(1))
                            {
                                subDirLine = "/QIPD_DEC_FULL";
                                packType = FwPack.QIPD_DEC_FULL;
                            }
                            else if (line == "/ATSC4K_DEC".Substring(1))
                            {
                                subDirLine = "/ATSC4K_DEC";
                                packType = FwPack.ATSC_4K_DEC;
                            }
                            else if (line == "/ATSC4K_DEC_FULL".Substring(1))
                            {
                                subDirLine = "/ATSC4K_DEC_FULL";
                                packType = FwPack.ATSC_4K_DEC_FULL;
                            }
                            else if (line == "/QMOD".Substring(1))
                            {
                                subDirLine = "/QMOD";
                                packType = FwPack.QMOD_QIP;
                            }
                            else if (line == "/TOOLBOX".Substring(1))
                            {
                                subDirLine = "/TOOLBOX";
                                packType = FwPack.TOOLBOX;
                            }
                            else if (line == "/ATSC_SDI_4I".Substring(1))
                            {
                                subDirLine = "/ATSC_SDI_4I";
                                packType = FwPack.ATSC_SDI_4I;
                            }
                            else if (line == "/IPSDI4I".Substring(1))
                            {
                                subDirLine = "/IPSDI4I";
                                packType = FwPack.IP_SDI_4I;
                            }
                            else if (line == "/ICC1TC".Substring(1))
                            {
                                subDirLine = "/ICC1TC";
                                packType = FwPack.ICC1TC;
                            }
                            else if (line == "/ATSC_MINI".Substring(1))
                            {
                                subDirLine = "/ATSC_MINI";
                                packType = FwPack.ATSC_MINI;
                            }
                            else if (line != string.Empty &&
                                     packType != FwPack.NONE)
                            {
                                //
                                // A data line found following a sub-directory line
                                //   ie: ATSC+1
                                //       VERSIONS|FILENAME
                                // The server versions come before the "|", separated by a SPACE
                                //
                                DownloadInfo sInfo = m_verArray[(int)packType];
                                // sInfo is the array element itself (DownloadInfo is a class,
                                // since GetDownloadInfo can return null), so these assignments
                                // update the pack's stored record.
                                sInfo.Dir =
                                    (filesType == DlFilesType.FW_PACK) ? "/fw_pack" : "/software";

                                sInfo.SubDir = subDirLine;

                                // For "1.02 3.04|pack.bin" the versions are "1.02" and "3.04" and
                                // the file name is "pack.bin". With no "|" the index is -1, so the
                                // versions stay empty and the whole line becomes the file name. A
                                // "|" in the first position also leaves the versions empty.
                                int index = line.IndexOf("|");
                                string srvVersionLine = string.Empty;
                                if (index > 0)
                                {
                                    srvVersionLine = line.Substring(0, index);          // No include |
                                }
                                string filenameLine = line.Substring(index + 1);

                                // A file name containing ".intl" fills the Intl fields instead, so
                                // one section can hold both a standard and an intl entry; a later
                                // line of the same kind overwrites an earlier one.
                                bool isIntlOnly = filenameLine.Contains(".intl");

                                index = srvVersionLine.IndexOf(" ");
                                string srvOneVersionLine =
                                    string.Empty;
                                string srvTwoVersionLine =
                                    string.Empty;
                                // With a single version and no space, only One is set and Two
                                // stays empty.
                                if (index > 0)
                                {
                                    srvOneVersionLine =
                                       srvVersionLine.Substring(0, index);

                                    srvTwoVersionLine =
                                       srvVersionLine.Substring(index + 1);
                                }
                                else
                                {
                                    srvOneVersionLine = srvVersionLine;
                                }

                                if (isIntlOnly)
                                {
                                    sInfo.IntlFileName = filenameLine;

                                    sInfo.IntlSrvVersion.One = srvOneVersionLine; // Bootloader
                                    sInfo.IntlSrvVersion.Two = srvTwoVersionLine; // Application
                                }
                                else
                                {
                                    sInfo.FileName = filenameLine;

                                    sInfo.ServerVersion.One = srvOneVersionLine;  // Bootloader
                                    sInfo.ServerVersion.Two = srvTwoVersionLine;  // Application
                                }
                            } // End else-if(line != string.Empty

                            line = sr.ReadLine();

                        } // End while(line != null) 
                    } // End using (StreamReader sr = new StreamReader(path)) 

                    // Done reading - clean it up 
                    File.Delete(path);

                } // End try
                catch (Exception)
                {
                    // Any exception, including one from File.Delete, is reported as false.
                    status = false;
                }
            } // End if (File.Exists(path))
            else
            {
                status = false;
            }

            return (status);
        }


    } // End class VersionInfo
} // End namespace
