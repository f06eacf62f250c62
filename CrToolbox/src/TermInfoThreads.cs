/*
 * Three TermThread subclasses query a unit for its name, versions and other details and write them
 * into the shared UnitInfo. Each counts the lookup attempt and makes one connection attempt. It
 * then runs queries one at a time as ResetInput, SendResponse, a wait, InputToString and a regex
 * match, setting m_errFlag for a failed step and LookupDone only when no flag was set.
 * TunerInfoThread and AppBlInfoThread use port 23 and the "<" prompt, and AppBlInfoThread adds
 * version fallbacks and device-specific queries. DxInfoThread uses port 2728, waits for a
 * "Welcome" banner and parses a single ]serverinfo reply.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Ionic.Zip;
using Ionic.Zlib;
using WinSCP;
using System.Text.RegularExpressions;

namespace NorteRex {
    // Class for obtaining unit versions and other details using Telnet/FTP
    public class TunerInfoThread : TermThread {
        public TunerInfoThread(IPAddress localAddr, UnitInfo unitInfo) 
            : base(23, localAddr, unitInfo, TermSequence.GET_TUNER_INFO) { }

        /// <summary>
        /// Counts the attempt before connecting. Queries run in the order name, ID, bootloader,
        /// then MAC. A failed step sets m_errFlag but later steps still run.
        /// </summary>
        protected override void DoSequence() {
            m_unitInfo.LookupTries++;
            // Single connect attempt, skipped if cancelled.
            for (int i = 0; i < 1; i++) {
                if (m_cancelFlag || m_term.Connect())
                    break;
                else if (m_term != null) 
                    m_term.CloseClient();
            }
            if (m_term.IsOpenConnection() == false || m_cancelFlag) {
                m_errFlag = true;
                return;
            }
            m_term.ResetInput();
            m_term.SendResponse(">0NM", true);
            if (m_term.WaitForString("<", true, 8) != null) {
                string txt = m_term.InputToString();
                // Captures the text after "NM" up to the first tab or line break, since the class
                // allows non-space, "|" and space. For example, "xNMRoof Cam 1\r\n" gives "Roof
                // Cam 1" after Trim.
                Match match = Regex.Match(txt, @"\S+NM([\S|\u0020]+)");
                if (match.Success) { // At least get unit name
                    string name = match.Groups[1].Captures[0].Value;
                    m_unitInfo.Name = name.Trim();
                }
                else
                    m_errFlag = true;
            }
            else
                m_errFlag = true;

            // Get serial number and firmware version
            m_term.ResetInput();
            m_term.SendResponse(">0ID", true);
            if (m_term.WaitForString("<", true, 8) != null) {
                string txt = m_term.InputToString();
                // [\S|\s]+ matches any text and is greedy, so the capture is the token after the
                // last "V" that is followed by a non-space. For example, "xID SN12 V1.4" gives
                // "1.4".
                Match match = Regex.Match(txt, @"\S+ID[\S|\s]+V(\S+)");
                if (match.Success) {
                    string ver = match.Groups[1].Captures[0].Value;
                    m_unitInfo.Version1 = ver;
                }
                else
                    m_errFlag = true;
            }
            else
                m_errFlag = true;

            // Get bootloader version
            m_term.ResetInput();
            // Both bootloader branches append " / " and the bootloader version to whatever
            // Version1 already holds, so this step must follow the ID query.
            if (m_unitInfo.IsOldTuner()) { // e.g. Tosquit
                m_term.SendResponse(">0U3ver fff", true);
                if (m_term.WaitForString("<", true, 8) != null) {
                    string txt = m_term.InputToString();
                    Match match = Regex.Match(txt, @"\S+ver (\S+) (\S+)");
                    if (match.Success) {
                        // int.Parse drops leading zeros, so the tokens "01" and "05" give " /
                        // 1.5". A non-integer token throws FormatException.
                        int ver1 = int.Parse(match.Groups[1].Captures[0].Value);
                        int ver2 = int.Parse(match.Groups[2].Captures[0].Value);
                        string boot = " / " + ver1 + "." + ver2;
                        m_unitInfo.Version1 += boot;
                    }
                    else
                        m_errFlag = true;
                }
                else
                    m_errFlag = true;
            }
            else { // based on Octoquod platform
                m_term.SendResponse(">0IB", true);
                if (m_term.WaitForString("<", true, 8) != null) {
                    string txt = m_term.InputToString();
                    Match match = Regex.Match(txt, @"\S+IB=(\S+)");
                    if (match.Success) {
                        Group group = match.Groups[1];
                        string boot = " / " + group.Captures[0].Value;
                        m_unitInfo.Version1 += boot;
                    }
                    else
                        m_errFlag = true;
                }
                else
                    m_errFlag = true;
            }

            // Get MAC address, which is needed in uninitialized tuners
            if(m_unitInfo.MacAddress == null) {
                // The MAC is only asked for when none is known. A timeout here doesn't set
                // m_errFlag, but an unmatched reply does. PhysicalAddress.Parse throws
                // FormatException on text it can't parse.
                m_term.ResetInput();
                m_term.SendResponse(">0IP", true);
                if (m_term.WaitForString("<", true, 8) != null) {
                    string txt = m_term.InputToString();
                    Match match = Regex.Match(txt, @"\S+MAC=(\S+)");
                    if (match.Success) {
                        string mac = match.Groups[1].Captures[0].Value;
                        m_unitInfo.MacAddress = PhysicalAddress.Parse(mac);
                    }
                    else
                        m_errFlag = true;
                }
            }

            if (m_errFlag == false)
                m_unitInfo.LookupDone = true;
        }
    }

    // Class for obtaining unit versions and other details using Telnet/FTP
    public class AppBlInfoThread : TermThread {
        /// <summary>
        /// Follows the tuner lookup steps but takes its TermSequence from the caller. It adds ID
        /// fallbacks, bootloader version mapping and QIPD and decoder queries.
        /// </summary>
        public AppBlInfoThread(IPAddress localAddr, UnitInfo unitInfo, TermSequence seq)
            : base(23, localAddr, unitInfo, seq) { }

        protected override void DoSequence() {
            string txt = null;
            m_unitInfo.LookupTries++;
            Application.DoEvents();
            // Pauses for one second after pumping form messages, before connecting.
            Thread.Sleep(1000);
            for (int i = 0; i < 1; i++) {
                if (m_cancelFlag || m_term.Connect())
                    break;
                else if (m_term != null)
                    m_term.CloseClient();
            }

            if (m_term.IsOpenConnection() == false || m_cancelFlag) {
                m_errFlag = true;
                return;
            }

            // Set unit information fields
            m_term.ResetInput();
            m_term.SendResponse(">0NM", true);
            // The returned string serves only as a timeout check; the reply is then read whole
            // with InputToString.
            txt = m_term.WaitForString("<", true, 8);
            if (txt != null) {
                txt = m_term.InputToString();
                Match match = Regex.Match(txt, @"\S+NM([\S|\u0020]+)");
                if (match.Success) {
                    string name = match.Groups[1].Captures[0].Value;
                    m_unitInfo.Name = name.Trim();
                }
                else
                    m_errFlag = true;
            }
            else
                m_errFlag = true;

            // Get serial number and firmware version (appl)
            m_term.ResetInput();
            m_term.SendResponse(">0ID", true);
            txt = m_term.WaitForString("<", true, 8);
            if (txt != null) {
                txt = m_term.InputToString();
                Match match = Regex.Match(txt, @"\S+ID[\S|\s]+V(\S+)");
                if (match.Success) {
                    string ver = match.Groups[1].Captures[0].Value;
                    m_unitInfo.Version1 = ver;
                }
                else {
                    // When the ID reply has no "V" version, a "DXL" token is used instead, with
                    // "0.98b" reported as "0.99".
                    match = Regex.Match(txt, @"\S+DXL (\S+)");
                    if (match.Success) {
                        string ver = match.Groups[1].Captures[0].Value;
                        if (ver.Contains("0.98b"))
                            ver = "0.99";
                        m_unitInfo.Version1 = ver;
                    }
                }
            }

            // This tests Version1 itself rather than the match, so a value left from an earlier
            // lookup counts as success. An ID timeout sets no flag on its own.
            if ( string.IsNullOrEmpty(m_unitInfo.Version1) )
                m_errFlag = true;

            // Get serial number and firmware version (bootl)
            m_term.ResetInput();
            m_term.SendResponse(">0IB", true);
            txt = m_term.WaitForString("<", true, 8);
            if (txt != null) {
                txt = m_term.InputToString();
                Match match = Regex.Match(txt, @"\S+IB=(\S+)");
                if (match.Success) {
                    string ver = match.Groups[1].Captures[0].Value;
                    // A leading V or v is dropped first, and the checks then run in order.
                    // "V0626a" becomes "0626a", then "0.627", and the next "0626" test no longer
                    // matches "0.627". Reversing the two checks would turn "0626a" into "0.626".
                    ver = ver.TrimStart(new char[] { 'V', 'v' });
                    if (ver.Contains("0626a"))
                        ver = "0.627";
                    if (ver.Contains("0626"))
                        ver = "0.626";
                    if (ver.Contains("0.09b"))
                        ver = "0.10";
                    m_unitInfo.Version2 = ver;
                }
                else
                    m_errFlag = true;
            }
            else
                m_errFlag = true;

            // QIPD units also report a device number. The \d+ capture means int.Parse sees digits
            // only.
            if (m_unitInfo.Device == DeviceType.QIPD) {
                // Firmware revision for QIPD performing general tasks
                m_term.ResetInput();
                m_term.SendResponse(">DN", true);
                txt = m_term.WaitForString("<", true, 8);
                if (txt != null) {
                    txt = m_term.InputToString();
                    Match match = Regex.Match(txt, @"\S+DN=(\d+)");
                    if (match.Success) {
                        Group group = match.Groups[1];
                        m_unitInfo.DeviceNumber = int.Parse(group.Captures[0].Value);
                    }
                    else
                        m_errFlag = true;
                }
                else
                    m_errFlag = true;
            }

            // These device and model kinds answer >DV, and the value is stored in version slot 5.
            if (m_unitInfo.Device == DeviceType.QIPD
             || m_unitInfo.Model == ModelType.ATSC_4K
             || m_unitInfo.Model == ModelType.ATSC_SDI_4I
             || m_unitInfo.Model == ModelType.ATSC_SDI_4I_ASI
             || m_unitInfo.Model == ModelType.IPSDI4I
             || m_unitInfo.Model == ModelType.ATSC_MINI ) {
                // Firmware revision for QIPD specialty tasks and 
                // all decoders that use DintFwVersion command.
                m_term.ResetInput();
                m_term.SendResponse(">DV", true);
                txt = m_term.WaitForString("<", true, 8);
                if (txt != null) {
                    txt = m_term.InputToString();
                    Match match = Regex.Match(txt, @"\S+DV=(\S+)");
                    if (match.Success) {
                        Group group = match.Groups[1];
                        m_unitInfo.SetVersion(5, group.Captures[0].Value);
                    }
                    else
                        m_errFlag = true;
                }
                else
                    m_errFlag = true;
            }

            // Get MAC address, which is needed in uninitialized tuners
            if(m_unitInfo.MacAddress == null) {
                m_term.ResetInput();
                m_term.SendResponse(">0IP", true);
                txt = m_term.WaitForString("<", true, 8);
                if (txt != null) {
                    txt = m_term.InputToString();
                    Match match = Regex.Match(txt, @"\S+MAC=(\S+)");
                    if (match.Success) {
                        string mac = match.Groups[1].Captures[0].Value;
                        m_unitInfo.MacAddress = PhysicalAddress.Parse(mac);
                    }
                    else
                        m_errFlag = true;
                }
            }

            // Mark the unit information lookup as done
            if (m_errFlag == false)
                m_unitInfo.LookupDone = true;
        }
    }


    // Class for obtaining unit versions and other details using Telnet/FTP
    public class DxInfoThread : TermThread {
        public DxInfoThread(IPAddress localAddr, UnitInfo unitInfo) 
            : base(2728, localAddr, unitInfo, TermSequence.GET_DX_INFO) { }

        protected override void DoSequence() {
            string txt = null;
            // Counts the attempt, then expects a "Welcome" banner within a timeout of 2 instead of
            // the "<" prompt.
            m_unitInfo.LookupTries++;
            for (int i = 0; i < 1; i++) {
                if (m_term.Connect()) {
                    // If cancelled after connecting, txt stays null and the check below reports an
                    // error.
                    if (!m_cancelFlag) {
                        txt = m_term.WaitForString("Welcome", true, 2);
                        if (txt != null)
                            break;
                        m_term.CloseClient();
                    }
                }
                else if (m_term != null)
                    m_term.CloseClient();
            }

            if (txt == null || m_cancelFlag) {
                m_errFlag = true;
                return;
            }

            m_term.ResetInput();
            m_term.SendResponse("]serverinfo", true);
            // After a fixed two-second wait, whatever has arrived is treated as the full reply.
            // "Unable" anywhere in it means failure.
            System.Threading.Thread.Sleep(2000);
            txt = m_term.InputToString();
            if (txt.IndexOf("Unable") >= 0)
                txt = null;
            if (txt == null || m_cancelFlag) {
                m_errFlag = true;
                return;
            }

            // The reply must split on "[" into exactly four parts. The text before the first "["
            // is ignored, and the rest are name, id and version in that order. For example,
            // "ok[Lobby\r\n[42\r\n[3.1" gives Name "Lobby", Id "42" and Version1 "3.1".
            string[] chunks = txt.Split(new string[] {"["}, StringSplitOptions.None);
            if (chunks.Length != 4) { // Might want to start defending the processing
                m_errFlag = true;
                return;
            }

            string save = chunks[1];
            save = save.Trim(new char[] { '[', '\r', '\n', ' ' });
            m_unitInfo.Name = save;

            save = chunks[2];
            save = save.Trim(new char[] { '[', '\r', '\n', ' ' });
            m_unitInfo.Id = save;

            save = chunks[3];
            save = save.Trim(new char[] { '[', '\r', '\n', ' ' });
            m_unitInfo.Version1 = save;

            // This line is reached only when every check above has passed, so no flag test is
            // needed.
            m_unitInfo.LookupDone = true;
        }
    }
}
