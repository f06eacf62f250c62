/*
 * Runs one firmware update of a single decoder segment over Telnet, TFTP and UDP, and reports its
 * progress on the form. DoSequence picks the package folder and configuration for the unit's
 * model. It starts a UdpListener on a pool thread to catch the unit's later <BU broadcast, then
 * sends a >BU command over Telnet naming the local address and the file to fetch. Once the Telnet
 * reply is accepted, the terminal is stopped and the method polls the listener, parsing the
 * broadcast for the reported code and version and comparing the version with the configured one. A
 * one-second form timer drives the elapsed-time label and the progress bar during the transfer,
 * and FinishProgressBar turns m_errFlag and m_cancelFlag into the final state, so those flags must
 * be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;                       // IPAddress
using System.Text;
using System.Text.RegularExpressions;   // Regex
using System.Threading;                 // WaitOne
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace NorteRex
{
    // 09/03/2018 Revised for mulitple unit updates simultaneously.  
    // Delay between 2 telnet sessions for the same unit
    //
    public class TbDecUpdate : TermThread
    {
        /// <summary>
        /// Form timer created once Telnet connects, with PrintElapsedTime as its Tick handler;
        /// every exit path after its creation disposes it and sets it to null.
        /// </summary>
        System.Windows.Forms.Timer m_elapsedTimer;
        /// <summary>
        /// Seconds counted by PrintElapsedTime; reset to zero just before the timer is started.
        /// </summary>
        int m_elapsedTimerCt;
        /// <summary>
        /// Current progress bar value advanced by each tick and held at 148 at most.
        /// </summary>
        int m_progressBarCt;
        /// <summary>
        /// Amount added per tick; zero until SetProgressAmt finds the package file, and while it
        /// stays zero SetProgressAmt is called again on every tick.
        /// </summary>
        int m_progressAmt;

        /// <summary>
        /// Selects the package file name, the configured version to compare against and the label
        /// text.
        /// </summary>
        TbDecSegments m_segment = TbDecSegments.NONE;

        public TbDecUpdate(IPAddress localAddr, UnitInfo unitInfo, TbDecSegments seg)
            : base(23, localAddr, unitInfo, TermSequence.UPDATE_DEC)
        {
            m_segment = seg;
        }

        /// <summary>
        /// Runs the whole update on the calling thread; the Sleep and DoEvents pairs keep the form
        /// responsive while it waits, and each failure sets m_errFlag, shows the failed state and
        /// returns early.
        /// </summary>
        protected override void DoSequence()
        {
            string logTxt = string.Format($"Starting update for {m_unitInfo.Device.ToString()}, IP address {m_unitInfo.IpAddress.ToString()}\r\n");
            TkForm.TbBbUpdateLog.Add(logTxt);
            Application.DoEvents();
            Thread.Sleep(1000);

            InitProgressBar();

            TkForm.SetUnitColor(m_unitInfo, UnitStatus.RUNNING);

            int step = 2;
            AdvanceProgressBar(step);    // moving to 5 %


            // open UDP
            // setup a temporary UDP listener, specific to this target IP, timeout after a specific amount of time
            UdpSequence seq = UdpSequence.GET_QIPD_BU_RESPONSE;
            // A model not listed here falls back to the QIP-D sequence; the same model order is
            // repeated below for the folder and the configuration and again in SetProgressAmt, so
            // all of these chains must change together.
            if (m_unitInfo.Model == ModelType.ATSC_4K)
            {
                seq = UdpSequence.GET_ATSC4K_BU_RESPONSE;
            }
            else if ((m_unitInfo.Model == ModelType.ATSC_SDI_4I) ||
                (m_unitInfo.Model == ModelType.ATSC_SDI_4I_ASI))
            {
                seq = UdpSequence.GET_ATSCSDI4I_BU_RESPONSE;
            }
            else if (m_unitInfo.Model == ModelType.IPSDI4I)
            {
                seq = UdpSequence.GET_IPSDI4I_BU_RESPONSE;
            }
            else if (m_unitInfo.Model == ModelType.ATSC_MINI)
            {
                seq = UdpSequence.GET_ATSCMINI_BU_RESPONSE;
            }
            // The listener keeps only a <BU reply that comes from m_targetAddr, and it stops
            // itself after 360000 ms if none arrives.
            UdpListener udpListener = new UdpListener(m_localAddr, m_targetAddr, seq);
            // Start blocks in its receive loop, so it runs on a pool thread while this method
            // polls Finished.
            ThreadPool.QueueUserWorkItem(udpListener.Start);

            logTxt = string.Format($"Started UDPListener, waiting for <BU UDP broadcast");
            TkForm.TbBbUpdateLog.Add(logTxt);

            // Gives the listener ten 100 ms checks; a Finished seen this early is treated as Start
            // having failed to bind its port, because the command that triggers the broadcast has
            // not been sent yet.
            for (int n = 0; n < 10; n++)
            {
                if (udpListener.Finished)
                    break;

                Thread.Sleep(100);
                Application.DoEvents();
            }
            if (udpListener.Finished)
            {
                logTxt = string.Format($"TbDecUpdate.DoSequence(), Unable to start UDP Listener.\r\n");

                TkForm.TbBbUpdateLog.Add(logTxt);

                TkForm.AppendTextBox(TkCtrlId.TB_QIPD_STATUS, "QIP-D Viewer is probably running. Please close it and try QIP-D update again.\r\n");

                m_errFlag = true;
                FinishProgressBar(false);
                return;
            }

            // open TELNET
            string reply = string.Empty;

            // Defaults to the QIP-D package folder; the chain below swaps in the model's own
            // folder.
            string dir = TkForm.GetDir(DirType.QIPD_PACK);

            if (m_unitInfo.Model == ModelType.ATSC_4K)
            {
                dir = TkForm.GetDir(DirType.ATSC_4K_PACK);
            }
            else if ((m_unitInfo.Model == ModelType.ATSC_SDI_4I) ||
                (m_unitInfo.Model == ModelType.ATSC_SDI_4I_ASI))
            {
                dir = TkForm.GetDir(DirType.ATSC_SDI_4I_PACK);
            }
            else if (m_unitInfo.Model == ModelType.IPSDI4I)
            {
                dir = TkForm.GetDir(DirType.IP_SDI_4I_PACK);
            }
            else if (m_unitInfo.Model == ModelType.ATSC_MINI)
            {
                dir = TkForm.GetDir(DirType.ATSC_MINI_PACK);
            }

            TbDecConfiguration tbConfig = TkForm.QipdConfig;

            if (m_unitInfo.Model == ModelType.ATSC_4K)
            {
                tbConfig = TkForm.Atsc4kConfig;
            }
            else if ((m_unitInfo.Model == ModelType.ATSC_SDI_4I) ||
                (m_unitInfo.Model == ModelType.ATSC_SDI_4I_ASI))
            {
                tbConfig = TkForm.Atscsdi4iConfig;
            }
            else if (m_unitInfo.Model == ModelType.IPSDI4I)
            {
                tbConfig = TkForm.ipsdi4iConfig;
            }
            else if (m_unitInfo.Model == ModelType.ATSC_MINI)
            {
                tbConfig = TkForm.atscminiConfig;
            }

            string filepath = string.Empty;

            // Builds the >BU command as local address, then 69 (the standard TFTP port), then the
            // file name, plus the local path of the same file; any segment other than APP, BL or
            // KERNEL, NONE included, uses the library file.
            if (m_segment == TbDecSegments.DEC_APP)
            {
                // ">BU=172.16.228.51:69:<proc_pkg_filename><CR><LF>"
                reply = string.Format($">BU={m_localAddr.ToString()}:69:{tbConfig.FilenameDecApp}");
                filepath = Path.Combine(dir, tbConfig.FilenameDecApp);
            }
            else if (m_segment == TbDecSegments.DEC_BL)
            {
                reply = string.Format($">BU={m_localAddr.ToString()}:69:{tbConfig.FilenameDecBl}");
                filepath = Path.Combine(dir, tbConfig.FilenameDecBl);
            }
            else if (m_segment == TbDecSegments.DEC_KERNEL)
            {
                reply = string.Format($">BU={m_localAddr.ToString()}:69:{tbConfig.FilenameDecKernel}");
                filepath = Path.Combine(dir, tbConfig.FilenameDecKernel);
            }
            else
            {
                reply = string.Format($">BU={m_localAddr.ToString()}:69:{tbConfig.FilenameDecLib}");
                filepath = Path.Combine(dir, tbConfig.FilenameDecLib);
            }


            logTxt = string.Format($"Update using command {reply} and filepath {filepath}\r\n");
            TkForm.TbBbUpdateLog.Add(logTxt);

            // A failed connect returns before the elapsed timer exists, so nothing has to be
            // disposed on this path.
            if (!m_term.Connect())
            {
                m_errFlag = true;
                // On this early return the listener is left to its timeout.
                FinishProgressBar(false);
                logTxt = string.Format($"TbDecUpdate.DoSequence(), unable to connect to Telnet for {m_termSeq.ToString()}");
                TkForm.TbBbUpdateLog.Add(logTxt + "\r\n");
                return;
            }

            // A Windows Forms timer delivers Tick through this thread's message queue, so the
            // DoEvents calls in the wait loops are what let it fire.
            m_elapsedTimerCt = 0;
            m_elapsedTimer = new System.Windows.Forms.Timer();
            m_elapsedTimer.Interval = 1000; // 1 sec
            m_elapsedTimer.Tick += PrintElapsedTime;
            m_elapsedTimer.Enabled = true;

            m_term.ResetInput();

            // this reply will tell the unit to start a TFTP session with us
            m_term.SendResponse(reply, true);

            //
            // WaitForString Method modified such that "\n" is received back after the command requests,
            // then "<" will be returned a bit later, indicates the command was received.  Generally this 
            // takes about 4 seconds, but with the delay does not start up the TFTP transfer until both responses 
            // received.
            string rxChr = m_term.WaitForString("<", true, 2);

            string code = string.Empty;
            string txt = string.Empty;

            // A null from WaitForString counts as no reply; otherwise the buffered input is parsed
            // for a numeric code followed by text.
            if (rxChr != null)
            {
                rxChr = m_term.InputToString();

                logTxt = $"<BU update reply, {rxChr}";
                TkForm.TbBbUpdateLog.Add(logTxt);

                // Takes the first run of digits followed by a space as the code and the rest as
                // the text; inside a character class the | is literal, so [\S|\s] matches any
                // character. For input such as <BU 501 busy the code is 501 and the text is busy.
                Match match = Regex.Match(rxChr, @"(\d+) ([\S|\s]+)");
                if (match.Success)
                {
                    code = match.Groups[1].Captures[0].Value.Trim();
                    txt = match.Groups[2].Captures[0].Value.Trim();
                }

            }

            // A missing reply, an empty code or text, or code 909 all take the failure path before
            // any wait for the broadcast.
            if ((rxChr == null) || string.IsNullOrEmpty(code) ||
                string.IsNullOrEmpty(txt) || (code == "909"))
            {
                // some kind of error happened such that the TFTP transfer was not started

                m_errFlag = true;
                logTxt = $"TbDecUpdate.DoSequence(), invalid reply to BU {(rxChr == null ? "null" : rxChr)}";
                TkForm.TbBbUpdateLog.Add(logTxt + "\r\n");

                TkForm.AppendTextBox(TkCtrlId.TB_QIPD_STATUS, logTxt + "\r\n");

                // clean up
                FinishProgressBar(false);
                if (m_elapsedTimer != null)
                {
                    m_elapsedTimer.Dispose();
                    m_elapsedTimer = null;
                }
                return;
            }

            // Code 501 is only logged and shown; the update then goes on exactly as for any other
            // accepted code.
            if (code == "501")
            {
                logTxt = string.Format($"TbDecUpdate.DoSequence(), delayed BU execution");
                TkForm.TbBbUpdateLog.Add(logTxt + "\r\n");

                TkForm.AppendTextBox(TkCtrlId.TB_QIPD_STATUS, "Slight delay for decoder update.\r\n");

                // But we will carry on as usual
            }

            // Waits half a second after the Telnet reply before the terminal is stopped.
            System.Threading.Thread.Sleep(500);
                
            Application.DoEvents();

            // to minimize the time between closing and opening sockets on the same port
            StopTerminal();

            List<string> udpReply = null;

            // Polls up to 1804 times at 200 ms, a little past the listener's 360000 ms self-stop,
            // so the listener normally finishes first. One that stops on its timer also reports
            // Finished, so udpReply is then an empty list, not null, and the failure is caught by
            // the remote IP check below.
            for (int n = 0; n < 1804; n++)
            {
                if (udpListener.Finished)
                {
                    logTxt = string.Format($"TbDecUpdate.DoSequence(), UDP broadcast from device received back, count {n}\r\n");
                    TkForm.TbBbUpdateLog.Add(logTxt);


                    udpReply = udpListener.ReplyList;
                    break;
                }

                // After 200 polls, about 40 seconds, the label changes to Checking Update while
                // the wait goes on.
                if(n == 200)
                {
                    FinishProgressBar(true);    // checking
                }
                
                System.Threading.Thread.Sleep(200);
                Application.DoEvents();
            }
            
            // Stops the ticks so the bar and the elapsed label stay where they are while the
            // result is checked.
            m_elapsedTimer.Enabled = false;


            if (udpReply == null)
            {
                logTxt = string.Format($"TbDecUpdate.DoSequence(), UDP broadcast NOT received back from device\r\n");
                TkForm.TbBbUpdateLog.Add(logTxt);

                m_errFlag = true;
                FinishProgressBar(false);

                // clean up
                if (m_elapsedTimer != null)
                {
                    m_elapsedTimer.Dispose();
                    m_elapsedTimer = null;
                }
                return;
            }

            // look for a reply from our target device
            string remoteIp = string.Empty;
            string remoteCode = string.Empty;
            string remoteVersion = string.Empty;

            // UdpListener adds at most one entry, only from the target and prefixed with its
            // address, so this loop normally sees a single line.
            foreach (string ss in udpReply)
            {
                logTxt = $"Reply received from UDP broadcast, {ss}";
                TkForm.TbBbUpdateLog.Add(logTxt);

//                firmware decoder AT1-BL1  172.16.228.29  Core Version 1.2.1                                  0             400              

                Match match = Regex.Match(ss, @"([\d|\.]+) [\S]+ (\d+) [\S|\s]+ (\d+\.\d+)");
                // Takes the leading address, skips one token such as <BU and stores the next digit
                // run in the shared m_unitInfo.Id. Because the any-character run before it is
                // greedy, the version is the last space-preceded digits.digits pair. For a line
                // ending in Version 1.2.1 the capture is 1.2, so only two version parts are ever
                // compared.
                if (match.Success)
                {
                    remoteIp = match.Groups[1].Captures[0].Value.Trim();
                    m_unitInfo.Id = match.Groups[2].Captures[0].Value.Trim();
                    remoteVersion = match.Groups[3].Captures[0].Value.Trim();
                }

                // Addresses are compared as text; on a match the whole line replaces reply and the
                // loop ends.
                if (m_unitInfo.IpAddress.ToString() == remoteIp)
                {
                    logTxt = string.Format($"TbDecUpdate.DoSequence(), UDP reply, version {remoteVersion}, code {remoteCode}\r\n");
                    TkForm.TbBbUpdateLog.Add(logTxt);
                    reply = ss;
                    break;
                }
            }

            // Checks run in order: nothing parsed, then an Id other than 400, then the version
            // comparison.
            if ((string.IsNullOrEmpty(remoteIp)) || (string.IsNullOrEmpty(reply)))
            {
                m_errFlag = true;
                logTxt = string.Format($"TbDecUpdate.DoSequence(), no UDP reply received back from {m_unitInfo.IpAddress.ToString()}");
                TkForm.TbBbUpdateLog.Add(logTxt + "\r\n");
            }
            else if (m_unitInfo.Id != "400")
            {
                m_errFlag = true;
                logTxt = string.Format($"TbDecUpdate.DoSequence(), UDP error code received {m_unitInfo.Id}");
                TkForm.TbBbUpdateLog.Add(logTxt + "\r\n");
            }
            else if(!string.IsNullOrEmpty(reply) && ((m_unitInfo.Id == "400")))
            {
                // compare the device version to the config - make sure the upgrade makes sense
                string testVersion = string.Empty;

                // Same segment order as the file choice, but NONE matches none of these branches
                // and leaves testVersion empty.
                if (m_segment == TbDecSegments.DEC_APP)
                {
                    testVersion = tbConfig.VersionDecApp;
                }
                else if (m_segment == TbDecSegments.DEC_BL)
                {
                    testVersion = tbConfig.VersionDecBl;
                }
                else if (m_segment == TbDecSegments.DEC_KERNEL)
                {
                    testVersion = tbConfig.VersionDecKernel;
                }
                else if(m_segment == TbDecSegments.DEC_LIB)
                {
                    testVersion = tbConfig.VersionDecLib;
                }

                // An exact string comparison, so the configured version must be written in the
                // same digits.digits form that the regex captures.
                if(remoteVersion != testVersion)
                {
                    m_errFlag = true;
                    logTxt = string.Format($"TbDecUpdate.DoSequence(), device version {remoteVersion} does not match config version {testVersion}");
                    TkForm.TbBbUpdateLog.Add(logTxt + "\r\n");
                }
                else
                {
                    logTxt = string.Format($"TbDecUpdate.DoSequence(), device successfully updated to version {remoteVersion} ");
                    TkForm.TbBbUpdateLog.Add(logTxt + "\r\n");
                }
            }

            // With m_errFlag still clear this shows Success; a branch above that set it makes this
            // show Failed, unless cancellation was flagged.
            FinishProgressBar(false);
            if (m_elapsedTimer != null)
            {
                m_elapsedTimer.Dispose();
                m_elapsedTimer = null;
            }
        }

        /// <summary>
        /// Tick handler that updates the mm:ss label and advances the bar; after 125 ticks m is 2
        /// and s is 5, shown as 02:05.
        /// </summary>
        void PrintElapsedTime(object sender, EventArgs e)
        {
            if(m_progressAmt == 0)
            {
                SetProgressAmt();
            }
            m_elapsedTimerCt++;
            int s = m_elapsedTimerCt % 60;
            int m = m_elapsedTimerCt / 60;

            string txt = string.Format($"{m:00}:{s:00}");
            TkForm.SetLabel(TkCtrlId.LBL_QIPD_ELAPSED, txt);

            // With a step of 3 the bar is at 147 after 49 ticks and is held at 148 from the 50th;
            // FinishProgressBar later sets 150.
            m_progressBarCt += m_progressAmt;
            if(m_progressBarCt > 148)
            {
                m_progressBarCt = 148;
            }
            TkForm.SetProgressBar(TkCtrlId.PB_QIPD_UPDATE, m_progressBarCt);
        }

        /// <summary>
        /// Estimates the per-second bar step from the package file size so the bar fills over the
        /// expected transfer time, repeating the folder and file selection of DoSequence.
        /// </summary>
        void SetProgressAmt()
        {

            string dir = TkForm.GetDir(DirType.QIPD_PACK);

            if (m_unitInfo.Model == ModelType.ATSC_4K)
            {
                dir = TkForm.GetDir(DirType.ATSC_4K_PACK);
            }
            else if ((m_unitInfo.Model == ModelType.ATSC_SDI_4I) ||
                (m_unitInfo.Model == ModelType.ATSC_SDI_4I_ASI))
            {
                dir = TkForm.GetDir(DirType.ATSC_SDI_4I_PACK);
            }
            else if (m_unitInfo.Model == ModelType.IPSDI4I)
            {
                dir = TkForm.GetDir(DirType.IP_SDI_4I_PACK);
            }
            else if (m_unitInfo.Model == ModelType.ATSC_MINI)
            {
                dir = TkForm.GetDir(DirType.ATSC_MINI_PACK);
            }

            TbDecConfiguration tbConfig = TkForm.QipdConfig;

            if (m_unitInfo.Model == ModelType.ATSC_4K)
            {
                tbConfig = TkForm.Atsc4kConfig;
            }
            else if ((m_unitInfo.Model == ModelType.ATSC_SDI_4I) ||
                (m_unitInfo.Model == ModelType.ATSC_SDI_4I_ASI))
            {
                tbConfig = TkForm.Atscsdi4iConfig;
            }
            else if (m_unitInfo.Model == ModelType.IPSDI4I)
            {
                tbConfig = TkForm.ipsdi4iConfig;
            }
            else if (m_unitInfo.Model == ModelType.ATSC_MINI)
            {
                tbConfig = TkForm.atscminiConfig;
            }

            string filepath = string.Empty;

            if (m_segment == TbDecSegments.DEC_APP)
            {
                filepath = Path.Combine(dir, tbConfig.FilenameDecApp);
            }
            else if (m_segment == TbDecSegments.DEC_BL)
            {
                filepath = Path.Combine(dir, tbConfig.FilenameDecBl);
            }
            else if (m_segment == TbDecSegments.DEC_KERNEL)
            {
                filepath = Path.Combine(dir, tbConfig.FilenameDecKernel);
            }
            else
            {
                filepath = Path.Combine(dir, tbConfig.FilenameDecLib);
            }

            // conservative estimate of megabytes per second
            double mbPerSec = 0.06;
            // A missing file leaves m_progressAmt at zero, so the bar does not move and this
            // method runs again on the next tick.
            if (File.Exists(filepath))
            {
                // For a 3,000,000-byte file this gives 3.0 MB / 0.06 = 50 seconds, and ceil(148 /
                // 50) = 3 per tick.
                double upgradeMb = new FileInfo(filepath).Length / 1000000.0;  // size in megabytes
                int upgradeTime = (int)Math.Ceiling(upgradeMb / mbPerSec);    // number of secs

                m_progressAmt = (int)Math.Ceiling(148.0 / upgradeTime);
                if(m_progressAmt == 0)
                {
                    m_progressAmt = 1;
                }
            }

            // Resets the count, so the first tick restarts the bar from zero rather than from the
            // values written by InitProgressBar and AdvanceProgressBar.
            m_progressBarCt = 0;
            Application.DoEvents();

        }

        // 09/03/2018 Revised for multiple updates
        void InitProgressBar()
        {
            // Resets the shared progress bar and label for this unit and segment and posts the
            // Running line to the status box.
            TkForm.ClearProgressBar(TkCtrlId.PB_QIPD_UPDATE);
            TkForm.SetProgressBarStyle(TkCtrlId.PB_QIPD_UPDATE, ProgressBarStyle.Blocks);

            TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_UPDATE, Color.Yellow);
            TkForm.SetProgressBar(TkCtrlId.PB_QIPD_UPDATE, 3);

            TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_UPDATE, Color.Yellow);

            TkForm.SetUnitColor(m_unitInfo, UnitStatus.RUNNING);

            string txt = string.Format($"Updating {m_unitInfo.Name} {GetSegDescription()} -- Running");
            TkForm.SetLabel(TkCtrlId.LBL_QIPD_UPDATE_DEVICE, txt);

            TkForm.AppendTextBox(TkCtrlId.TB_QIPD_STATUS, txt + "\r\n");
            Application.DoEvents();

        }

        /// <summary>
        /// Returns an empty string for NONE or any other segment, which leaves a double space in
        /// the labels.
        /// </summary>
        string GetSegDescription()
        {
            string desc = string.Empty;

            switch (m_segment)
            {
                case TbDecSegments.DEC_APP:
                    desc = "Decoder Application";
                    break;
                case TbDecSegments.DEC_BL:
                    desc = "Decoder Bootloader";
                    break;
                case TbDecSegments.DEC_KERNEL:
                    desc = "Decoder Kernel";
                    break;
                case TbDecSegments.DEC_LIB:
                    desc = "Decoder Library";
                    break;
            }

            return desc;
        }

        /// <summary>
        /// Cancellation is checked before error, so a cancelled run shows Cancelled even when
        /// m_errFlag is also set, and a checking call with either flag set falls through to those
        /// branches.
        /// </summary>
        void FinishProgressBar(bool checking)
        {
            string txt = "Updating " + m_unitInfo.Name + " " + GetSegDescription();


            if ((checking) && (!m_errFlag) && (!m_cancelFlag))
            {
                // This will clear the timer as upgrade checking happens
                TkForm.SetProgressBar(TkCtrlId.PB_QIPD_UPDATE, 150);
                TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_UPDATE, Color.Yellow);

                txt += " -- Checking Update";
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_UPDATE_DEVICE, txt);
                TkForm.AppendTextBox(TkCtrlId.TB_QIPD_STATUS, txt + "\r\n");
            }
            else if ((!m_errFlag) && (!m_cancelFlag))
            {
                // This will clear the timer as success updates the text
                TkForm.SetProgressBar(TkCtrlId.PB_QIPD_UPDATE, 150);
                TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_UPDATE, Color.Yellow);

                txt += " -- Success";
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_UPDATE_DEVICE, txt);
                TkForm.AppendTextBox(TkCtrlId.TB_QIPD_STATUS, txt + "\r\n");
            }
            else if (m_cancelFlag)
            {
                TkForm.ClearProgressBar(TkCtrlId.PB_QIPD_UPDATE);

                txt += " -- Cancelled";
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_UPDATE_DEVICE, txt);
                TkForm.AppendTextBox(TkCtrlId.TB_QIPD_STATUS, txt + "\r\n");
            }
            else if (m_errFlag)
            {
                TkForm.SetProgressBarColor(TkCtrlId.PB_QIPD_UPDATE, Color.Red);
                txt += " -- Failed";
                TkForm.SetLabel(TkCtrlId.LBL_QIPD_UPDATE_DEVICE, txt);
                TkForm.AppendTextBox(TkCtrlId.TB_QIPD_STATUS, txt + "\r\n");
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Writes amount as the absolute bar value rather than adding it to the current value.
        /// </summary>
        void AdvanceProgressBar(int amount)
        {

            TkForm.SetProgressBar(TkCtrlId.PB_QIPD_UPDATE, amount);
            Application.DoEvents();
        }
    }
}
