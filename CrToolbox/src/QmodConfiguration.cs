using System;
using System.Collections.Generic;
using System.IO;

namespace NorteRex
{
    /// <summary>
    /// The QMOD/QIP pack descriptor that the pointer file APP_DATA\qmodconfig.txt names, e.g.
    /// "qmodconfig-2.5.7.txt" in the QMOD pack folder. Each line is "KEY value" with the member
    /// name as KEY; a file name of "none" leaves that part out of the update.
    /// </summary>
    public class QmodConfiguration
    {
        private static readonly string[] KEYS = { "FilenameUboot", "FilenameUbootM", "FilenameUbootMG",
            "FilenameKernel", "FilenameUbiFS", "FilenameLCDKey", "VersionUboot", "VersionUbootM",
            "VersionUbootMG", "VersionKernel", "VersionUbiFS", "VersionEDID", "VersionAFPGAsdi",
            "VersionAFPGAhdmi", "VersionAFPGAypb", "VersionLCDKey", "VersionLCDKeyC" };

        private Dictionary<string, string> m_values = new Dictionary<string, string>();
        private string m_configFilename = string.Empty;
        private bool m_isRead = false;

        public bool IsRead { get { return m_isRead; } }
        public string ConfigFilename { get { return m_configFilename; } }

        public string FilenameUboot { get { return m_values["FilenameUboot"]; } }
        public string FilenameUbootM { get { return m_values["FilenameUbootM"]; } }
        public string FilenameUbootMG { get { return m_values["FilenameUbootMG"]; } }
        public string FilenameKernel { get { return m_values["FilenameKernel"]; } }
        public string FilenameUbiFS { get { return m_values["FilenameUbiFS"]; } }
        public string FilenameLCDKey { get { return m_values["FilenameLCDKey"]; } }
        public string VersionUboot { get { return m_values["VersionUboot"]; } }
        public string VersionUbootM { get { return m_values["VersionUbootM"]; } }
        public string VersionUbootMG { get { return m_values["VersionUbootMG"]; } }
        public string VersionKernel { get { return m_values["VersionKernel"]; } }
        public string VersionUbiFS { get { return m_values["VersionUbiFS"]; } }
        public string VersionEDID { get { return m_values["VersionEDID"]; } }
        public string VersionAFPGAsdi { get { return m_values["VersionAFPGAsdi"]; } }
        public string VersionAFPGAhdmi { get { return m_values["VersionAFPGAhdmi"]; } }
        public string VersionAFPGAypb { get { return m_values["VersionAFPGAypb"]; } }
        public string VersionLCDKey { get { return m_values["VersionLCDKey"]; } }
        public string VersionLCDKeyC { get { return m_values["VersionLCDKeyC"]; } }

        public bool Read()
        {
            m_isRead = ReadDescriptor(TkDir.UPDATE_CONFIG_FILE, DirType.QMOD_PACK, KEYS, m_values, out m_configFilename);
            return m_isRead;
        }

        /// <summary>
        /// The version the unit reports after the update: the text after the first "v" of
        /// VersionUbiFS, e.g. "QMOD_v2.5.7" gives "2.5.7".
        /// </summary>
        public string ImageVersion()
        {
            return VersionUbiFS.Substring(VersionUbiFS.IndexOf("v") + 1);
        }

        public string WriteToString()
        {
            string str = m_configFilename + "\r\n";
            foreach (string key in KEYS)
            {
                str += key + " " + m_values[key] + "\r\n";
            }
            return str;
        }

        /// <summary>
        /// Reads the versioned file name from the pointer file in APP_DATA, then the "KEY value"
        /// lines of that file in the pack folder; lines with other keys do no harm. True only when
        /// every key was found.
        /// </summary>
        internal static bool ReadDescriptor(string pointerFile, DirType packDir, string[] keys,
            Dictionary<string, string> values, out string configFilename)
        {
            configFilename = string.Empty;
            try
            {
                configFilename = File.ReadAllText(Path.Combine(TkForm.GetDir(DirType.APP_DATA), pointerFile)).Trim();
                foreach (string line in File.ReadAllLines(Path.Combine(TkForm.GetDir(packDir), configFilename)))
                {
                    int space = line.IndexOf(' ');
                    if (space > 0)
                    {
                        values[line.Substring(0, space)] = line.Substring(space + 1).Trim();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            foreach (string key in keys)
            {
                if (!values.ContainsKey(key))
                    return false;
            }
            return true;
        }
    }
}
