/*
 * Runs SftpThreadMgr commands against the SFTP server set in APP_DATA\sftp.txt and reads the
 * results the way the form does. Run fills TkForm's static directories and labels by reflection
 * when they are unset, then queues the requests. It collects each command reported by CmdFinished,
 * waits up to 30 s for the expected count, stops the manager, and asserts that count.
 * RefreshVersions feeds the downloaded lists into VersionInfo or ManualsInfo. The tests check
 * server versions and paths, a downloaded zip, and the error given for a wrong password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Xunit;

namespace NorteRex.Tests
{
    // Against the sshd and pack tree of tests/env/10-sftp.sh, which wrote APP_DATA\sftp.txt.
    public class SftpTests
    {
        static readonly string AppData = TkDir.GetAppDataDirectory();

        // Queues the requests as the form does and returns what CmdFinished hands back (CONNECT
        // included), then stops the manager as FormClosing does.
        static List<SftpCmdInfo> Run(int count, Action<SftpThreadMgr> requests)
        {
            // What TkForm_Load and InitStaticControls set up, for the manager and its Stop.
            Directory.CreateDirectory(AppData);
            // Sets only fields that are still null, so values set by an earlier test or form are
            // kept; m_directories gets a TkDir and the others a Label.
            foreach (string name in new[] { "m_directories", "m_labelWarnings", "m_labelSftpSrvStatus" })
            {
                FieldInfo f = typeof(TkForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
                if (f.GetValue(null) == null)
                    f.SetValue(null, name == "m_directories" ? (object)new TkDir() : new Label());
            }
            List<SftpCmdInfo> ended = new List<SftpCmdInfo>();
            SftpThreadMgr mgr = new SftpThreadMgr();
            // Each finished command, CONNECT included, is appended in order of arrival, so index 0
            // is the connection.
            mgr.CmdFinished += (s, e) => { lock (ended) ended.Add((SftpCmdInfo)s); };
            requests(mgr);
            // Polls at most 300 times at 100 ms, about 30 s; the count is asserted after Stop.
            for (int i = 0; i < 300 && ended.Count < count; i++)
                Thread.Sleep(100);
            mgr.Stop();
            Assert.Equal(count, ended.Count);
            return ended;
        }

        // RefreshVersions, then what SftpCmdFinished does with each list.
        static VersionInfo RefreshVersions(ManualsInfo manuals)
        {
            VersionInfo verInfo = new VersionInfo();
            // Four commands: CONNECT plus the three list downloads.
            foreach (SftpCmdInfo c in Run(4, m =>
            {
                m.ExecuteDownloadFilesList(DlFilesType.FW_PACK);
                m.ExecuteDownloadFilesList(DlFilesType.SOFTWARE);
                m.ExecuteDownloadFilesList(DlFilesType.MANUALS);
            }))
            {
                Assert.Equal("", c.ErrorMsg);
                // CONNECT entries are skipped; the MANUALS list goes to ManualsInfo, the other
                // lists to VersionInfo keyed by their type, and each Read must return true.
                if (c.Cmd == SftpCmd.DOWNLOAD_FILES_LIST)
                    Assert.True(c.FilesType == DlFilesType.MANUALS ? manuals.Read(c.LocalPath) : verInfo.Read(c.FilesType, c.LocalPath));
            }
            return verInfo;
        }

        [Fact]
        public void RefreshVersionListsGivesServerVersions()
        {
            ManualsInfo manuals = new ManualsInfo();
            VersionInfo verInfo = RefreshVersions(manuals);

            DownloadInfo qipd = verInfo.GetDownloadInfo(FwPack.QIPD_DEC);
            Assert.Equal("2.1.0", qipd.ServerVersion.One);
            Assert.Equal("/fw_pack/QIPD_DEC/qipd_dec_2.1.0.zip", qipd.Path(false));
            // The bool argument selects a different file: for QMOD_QIP, true gives the .intl.zip
            // name.
            Assert.Equal("/fw_pack/QMOD/qmod_3.2.2.intl.zip", verInfo.GetDownloadInfo(FwPack.QMOD_QIP).Path(true));
            Assert.Equal("9.9.9", verInfo.GetDownloadInfo(FwPack.TOOLBOX).ServerVersion.One);
            Assert.Equal("/software/TOOLBOX/RalsaRa_Setup_9.9.9.exe", verInfo.GetDownloadInfo(FwPack.TOOLBOX).Path(false));
            Assert.Equal("/manuals/TOOLBOX/RalsaRa_PM.pdf", manuals.ManualsList[1].Path(false));
        }

        [Fact]
        public void DownloadFirmwarePackIntoTemp()
        {
            DownloadInfo info = RefreshVersions(new ManualsInfo()).GetDownloadInfo(FwPack.QIPD_DEC);
            // Two commands, CONNECT and the download, so index 1 is the download.
            SftpCmdInfo done = Run(2, m => m.ExecuteDownloadFile(FwPack.QIPD_DEC, info.FileName, info.Path(false)))[1];

            Assert.Equal("", done.ErrorMsg);
            Assert.Equal(FwPack.QIPD_DEC, done.PackType);
            // The file lands in APP_DATA\temp under its server file name.
            Assert.Equal(Path.Combine(AppData, "temp", "qipd_dec_2.1.0.zip"), done.LocalPath);
            using (ZipFile zip = ZipFile.Read(done.LocalPath))
                Assert.True(zip.ContainsEntry("qipdconfig-2.1.0.txt"));
        }

        [Fact]
        public void WrongPasswordEndsCommandsWithTheError()
        {
            string settings = Path.Combine(AppData, "sftp.txt");
            string good = File.ReadAllText(settings);
            // Replacing "PASSWORD " with "PASSWORD x" puts an x in front of the stored password.
            File.WriteAllText(settings, good.Replace("PASSWORD ", "PASSWORD x"));
            try
            {
                List<SftpCmdInfo> ended = Run(2, m => m.ExecuteDownloadFilesList(DlFilesType.FW_PACK));
                // The failure arrives on the queued list command (index 1), carrying the server's
                // error text.
                Assert.Equal(SftpCmd.DOWNLOAD_FILES_LIST, ended[1].Cmd);
                Assert.Equal("Could not connect to SFTP server: Permission denied (password).", ended[1].ErrorMsg);
            }
            finally
            {
                // Restores the original settings even when an assertion fails.
                File.WriteAllText(settings, good);
            }
        }
    }
}
