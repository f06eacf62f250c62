/*
 * Checks how settings files and pack descriptors are written to and read from the folder given by
 * TkDir.GetAppDataDirectory. Most tests write a pointer or settings file there, make a new reader
 * object and check what it finds. SetDir puts folders into the form's static folder table without
 * a form, so the configuration classes can find their pack folders. The table and the files in
 * AppData outlive each test, so every test writes the files it reads before reading them.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace NorteRex.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// The data/packs folder beside the test binaries holds the descriptor files that these
        /// tests read.
        /// </summary>
        static readonly string Packs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "packs");
        static readonly string AppData = TkDir.GetAppDataDirectory();

        // The form's folder table (TkForm_Load makes it); set a folder as the Browse buttons do.
        internal static void SetDir(DirType type, string path)
        {
            Directory.CreateDirectory(AppData);
            // The table is a private static field, so it is reached by reflection; it is created
            // only when still null, so later calls add to the same table.
            FieldInfo f = typeof(TkForm).GetField("m_directories", BindingFlags.NonPublic | BindingFlags.Static);
            if (f.GetValue(null) == null)
                f.SetValue(null, new TkDir());
            ((TkDir)f.GetValue(null)).SetDir(type, path);
        }

        [Fact]
        public void ChooseQmodVersionReadsSelectedDescriptor()
        {
            SetDir(DirType.QMOD_PACK, Packs);
            // comboBoxQmodVer lists the versions of TkDir.GetConfigFiles; SelectQmodConfig writes the pointer.
            string ver = TriPartVersion.Parse(TkDir.GetConfigFiles(DirType.QMOD_PACK)[0].Name);
            File.WriteAllText(Path.Combine(AppData, "qmodconfig.txt"), "qmodconfig-" + ver + TkMisc.TXT);

            QmodConfiguration cfg = new QmodConfiguration();
            Assert.True(cfg.Read());
            Assert.Equal("2.5.7", TriPartVersion.Parse(cfg.ConfigFilename));
            Assert.Equal("U-Boot 2013.10 enc 1.4", cfg.VersionUboot);
            Assert.Equal("2.5.7", cfg.ImageVersion());
            // WriteToString gives "Key value" lines ending in CRLF.
            Assert.Contains("FilenameUbiFS qmod-ubifs-2.5.7.img\r\n", cfg.WriteToString());
        }

        [Fact]
        public void ChooseDecoderPackReadsSelectedDescriptor()
        {
            SetDir(DirType.QIPD_PACK, Packs);
            // As CreateTbDecConfigFile writes it, with CRLF.
            File.WriteAllText(Path.Combine(AppData, TkDir.QIPD_CONFIG_FILE), "qipdconfig-2.18.0.txt\r\n");

            TbDecConfiguration cfg = new TbDecConfiguration(FwPack.QIPD_DEC);
            Assert.True(cfg.Read());
            // The CRLF written to the pointer file is not part of the name read back.
            Assert.Equal("qipdconfig-2.18.0.txt", cfg.ConfigFilename);
            Assert.Equal("qipd-app-2.18.pkg", cfg.FilenameDecApp);
            Assert.Equal("2.18", cfg.VersionDecApp);
        }

        [Fact]
        public void StalePointerGivesNoConfiguration()
        {
            SetDir(DirType.QMOD_PACK, Packs);
            // The pointer names 9.9.9, which has no descriptor in packs, so Read returns false
            // instead of throwing.
            File.WriteAllText(Path.Combine(AppData, "qmodconfig.txt"), "qmodconfig-9.9.9.txt");
            Assert.False(new QmodConfiguration().Read());
        }

        [Fact]
        public void LocalPackVersionIsTheNumericallyHighest()
        {
            string dir = Path.Combine(AppData, "versions");
            Directory.CreateDirectory(dir);
            // As text, "2.9.0" sorts after "2.10.0", so the expected "2.10.0" shows the versions
            // are compared by number (10 above 9); the files can be empty because only their names
            // carry versions here.
            foreach (string v in new[] { "2.9.0", "2.10.0" })
                File.WriteAllText(Path.Combine(dir, "qmodconfig-" + v + ".txt"), "");
            SetDir(DirType.QMOD_PACK, dir);

            VersionInfo info = new VersionInfo();
            info.SetLocalQmodVersion();
            Assert.Equal("2.10.0", info.GetDownloadInfo(FwPack.QMOD_QIP).LocalVersion.One);
        }

        [Fact]
        public void BaudRatesSavedAndReadByNewInstance()
        {
            Directory.CreateDirectory(AppData);
            // With no saved file, a new BaudRates starts from 9600 and 115200.
            File.Delete(Path.Combine(AppData, TkDir.BAUD_RATES_FILE));
            BaudRates rates = new BaudRates();
            Assert.Equal(new[] { 9600, 115200 }, rates.CurrentArray());

            rates.Add(460800);
            rates.Remove(9600);
            rates.Write();
            // A second instance gets the rates written by Write as soon as it is made, without
            // calling Read.
            Assert.Equal(new[] { 115200, 460800 }, new BaudRates().CurrentArray());
        }

        [Fact]
        public void InternalSettingsSavedAndRead()
        {
            Directory.CreateDirectory(AppData);
            InternalSettings settings = new InternalSettings();
            settings.InternalIsOn = true;
            settings.NoShowRegister = true;
            settings.Write();

            // Unlike BaudRates, InternalSettings needs an explicit Read to load the file.
            InternalSettings read = new InternalSettings();
            read.Read();
            Assert.True(read.InternalIsOn);
            Assert.True(read.NoShowRegister);
        }
    }
}
