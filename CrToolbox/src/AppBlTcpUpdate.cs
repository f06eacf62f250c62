using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace NorteRex
{
    /// <summary>
    /// Application and bootloader update over the unit's Telnet port, the network twin of
    /// AppBlSerialUpdate: ">UM=1" (application) or ">UM=2" (bootloader), then the image line by
    /// line, each acknowledged with '*', then the new version is confirmed with ">ID" or ">IB".
    /// Start runs on the caller's thread and keeps its messages flowing.
    /// </summary>
    public class AppBlTcpUpdate : TermThread
    {
        private const String VERSION_PATTERN = "_V(\\d+\\.\\d+)";

        private string m_appPath = String.Empty;
        private string m_blPath = String.Empty;
        private bool m_logUpdate;
        private TkCtrlId m_progId;

        /// <param name="logUpdate">True to write the steps to TkForm.TbBbUpdateLog.</param>
        public AppBlTcpUpdate(UnitInfo uInfo, string appPath, string blPath, bool logUpdate)
            : base(23, null, uInfo, TermSequence.DO_QIPD_UPDATE)
        {
            m_appPath = appPath;
            m_blPath = blPath;
            m_logUpdate = logUpdate;
            m_progId = (uInfo.Device == DeviceType.DXL) ? TkCtrlId.PB_DXL_UPDATE :
                (uInfo.Model == ModelType.ICC1TC) ? TkCtrlId.PB_TC_UPDATE : TkCtrlId.PB_QIPD_ADV_UPDATE;
        }

        /// <summary>
        /// Pass 0 writes the application and pass 1 the bootloader; an empty path skips that pass,
        /// and a failed or cancelled pass stops the update. The page's status, elapsed time and
        /// the row's new version are shown as the serial twin shows them.
        /// </summary>
        protected override void DoSequence()
        {
            if (String.IsNullOrEmpty(m_appPath) && String.IsNullOrEmpty(m_blPath))
                return;

            for (int i = 0; i < 2 && !m_errFlag && !m_cancelFlag; i++)
            {
                bool isApp = (i == 0);
                string path = isApp ? m_appPath : m_blPath;
                if (String.IsNullOrEmpty(path))
                    continue;

                Log("Updating " + m_unitInfo.Name + (isApp ? " Application " : " Bootloader ") + path);
                TkForm.SetUnitColor(m_unitInfo, UnitStatus.RUNNING);
                AppBlSerialUpdate page = new AppBlSerialUpdate(m_unitInfo, new string[] { m_appPath, m_blPath });
                page.InitProgressBar(isApp);
                using (new System.Threading.Timer(page.PrintElapsedTime, null, 1000, 1000))
                {
                    DoUpdate(path, isApp);
                }
                m_term.CloseClient();

                Match match = Regex.Match(path, VERSION_PATTERN);
                if (!m_errFlag && !m_cancelFlag)
                {
                    ShowResult(page, isApp, true);
                    // The unit restarts with the new image before it answers again.
                    Pause(5000);
                    m_errFlag = !match.Success || !CheckUpdate(isApp, match.Groups[1].Value);
                }
                ShowResult(page, isApp, false);
                if (!m_errFlag && !m_cancelFlag)
                    page.SetUnitVersion(isApp);
                Log(m_cancelFlag ? "Cancelled" : m_errFlag ? "Failed" : "Success");
            }

            TkForm.SetUnitColor(m_unitInfo, m_cancelFlag ? UnitStatus.STOPPED :
                m_errFlag ? UnitStatus.FAILED : UnitStatus.SUCCESS);
        }

        private void ShowResult(AppBlSerialUpdate page, bool isApp, bool checking)
        {
            page.ErrFlag = m_errFlag;
            page.CancelFlag = m_cancelFlag;
            page.FinishProgressBar(isApp, checking);
        }

        private void DoUpdate(string path, bool isApp)
        {
            if (!File.Exists(path) || !m_term.Connect())
            {
                m_errFlag = true;
                return;
            }
            m_term.SendResponse(isApp ? ">UM=1" : ">UM=2", true);
            Pause(100);

            long fileLen = new FileInfo(path).Length;
            long totalCt = 0;
            using (StreamReader sr = new StreamReader(path))
            {
                while (sr.Peek() >= 0 && !m_cancelFlag)
                {
                    String str = sr.ReadLine();
                    totalCt += str.Length + 2;
                    m_term.ResetInput();
                    m_term.SendResponse(str, true);
                    // As over serial, the unit may send no '*' after the S7 line.
                    if (m_term.WaitForString("*", true, 4) == null && !str.Contains("S7"))
                    {
                        m_errFlag = true;
                        return;
                    }
                    TkForm.SetProgressBar(m_progId, (int)Math.Min(150, 150 * totalCt / fileLen));
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Up to 15 tries, one second apart, for the unit to report the version from the file
        /// name.
        /// </summary>
        private bool CheckUpdate(bool isApp, string fileVer)
        {
            for (int i = 0; i < 15 && !m_cancelFlag; i++)
            {
                if (m_term.Connect())
                {
                    m_term.SendResponse(isApp ? ">ID" : ">IB", true);
                    bool ok = m_term.WaitForString("<", true, 2) != null && m_term.SearchInput(fileVer, true) != null;
                    m_term.CloseClient();
                    if (ok)
                        return true;
                }
                Pause(1000);
            }
            return false;
        }

        private void Pause(int ms)
        {
            for (int i = 0; i < ms / 100 && !m_cancelFlag; i++)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
        }

        private void Log(string text)
        {
            if (m_logUpdate)
                TkForm.TbBbUpdateLog.Add(text + "\r\n");
        }
    }
}
