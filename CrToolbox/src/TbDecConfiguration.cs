/*
 * Reads one decoder pack descriptor. The constructor picks the pointer file and pack folder from
 * the pack type. Read then hands them, with the eight keys, to QmodConfiguration.ReadDescriptor,
 * which fills m_values. Read must return true before the Filename and Version properties are used.
 */
using System;
using System.Collections.Generic;

namespace NorteRex
{
    /// <summary>
    /// The decoder pack descriptor that a per-type pointer file in APP_DATA names, e.g.
    /// qipdconfig.txt naming "qipdconfig-1.2.3.txt" in the QIPD pack folder. Same "KEY value"
    /// lines as QmodConfiguration.
    /// </summary>
    public class TbDecConfiguration
    {
        /// <summary>
        /// Read returns true only when all eight keys were found. Lines with other keys still land
        /// in m_values, but no property reads them.
        /// </summary>
        private static readonly string[] KEYS = { "FilenameDecApp", "FilenameDecBl", "FilenameDecKernel",
            "FilenameDecLib", "VersionDecApp", "VersionDecBl", "VersionDecKernel", "VersionDecLib" };

        private Dictionary<string, string> m_values = new Dictionary<string, string>();
        private string m_configFilename = string.Empty;
        /// <summary>
        /// These QIP-D defaults stay in place when the constructor's switch matches no case.
        /// </summary>
        private string m_pointerFile = TkDir.QIPD_CONFIG_FILE;
        private DirType m_packDir = DirType.QIPD_PACK;

        public string ConfigFilename { get { return m_configFilename; } }

        /// <summary>
        /// Each getter indexes m_values directly, so it throws KeyNotFoundException when Read has
        /// not run or did not find that key.
        /// </summary>
        public string FilenameDecApp { get { return m_values["FilenameDecApp"]; } }
        public string FilenameDecBl { get { return m_values["FilenameDecBl"]; } }
        public string FilenameDecKernel { get { return m_values["FilenameDecKernel"]; } }
        public string FilenameDecLib { get { return m_values["FilenameDecLib"]; } }
        public string VersionDecApp { get { return m_values["VersionDecApp"]; } }
        public string VersionDecBl { get { return m_values["VersionDecBl"]; } }
        public string VersionDecKernel { get { return m_values["VersionDecKernel"]; } }
        public string VersionDecLib { get { return m_values["VersionDecLib"]; } }

        /// <summary>
        /// Pointer files and folders as in TkForm.SelectTbDecConfig; QIPD_DEC and any other type
        /// take the QIP-D ones.
        /// </summary>
        public TbDecConfiguration(FwPack packType)
        {
            switch (packType)
            {
                case FwPack.ATSC_4K_DEC:
                    m_pointerFile = TkDir.ATSC4K_CONFIG_FILE;
                    m_packDir = DirType.ATSC_4K_PACK;
                    break;
                case FwPack.ATSC_SDI_4I:
                    m_pointerFile = TkDir.ATSC_SDI_4I_CONFIG_FILE;
                    m_packDir = DirType.ATSC_SDI_4I_PACK;
                    break;
                case FwPack.IP_SDI_4I:
                    m_pointerFile = TkDir.IP_SDI_4I_CONFIG_FILE;
                    m_packDir = DirType.IP_SDI_4I_PACK;
                    break;
                case FwPack.ICC1TC:
                    m_pointerFile = TkDir.ICC1TC_CONFIG_FILE;
                    m_packDir = DirType.ICC1TC_PACK;
                    break;
                case FwPack.ATSC_MINI:
                    m_pointerFile = TkDir.ATSC_MINI_CONFIG_FILE;
                    m_packDir = DirType.ATSC_MINI_PACK;
                    break;
            }
        }

        /// <summary>
        /// Returns false when either file cannot be read or a key is missing. m_configFilename
        /// keeps the pointer file's trimmed text once that file was read, even if reading the
        /// descriptor then fails.
        /// </summary>
        public bool Read()
        {
            return QmodConfiguration.ReadDescriptor(m_pointerFile, m_packDir, KEYS, m_values, out m_configFilename);
        }
    }
}
