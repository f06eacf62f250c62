using System;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NorteRex
{
    /// <summary>
    /// A class representing a QMOD terminal response thread
    /// </summary>
    public class QmodInfoThread : TermThread
    {
        /// <summary>
        /// Initializes a QmodInfoThread object
        /// </summary>
        /// <param name="localAddr">Address of the local LAN interface</param>
        /// <param name="unitInfo">Information about the target unit</param>
        public QmodInfoThread(IPAddress localAddr, UnitInfo unitInfo) : 
            base(23, localAddr, unitInfo, 
            TermSequence.GET_QMOD_INFO) 
        {}

        /// <summary>
        /// Performs the QMOD terminal response sequence
        /// </summary>
        protected override void DoSequence()
        {
            // Counted before any network work, so cancelled and failed attempts are included.
            m_unitInfo.LookupTries++;

            // The USB link is recognised by comparing the address text with
            // LanInfo.USB_TARGET_ADDR. It gets an extra one-second pause before connecting.
            if (m_unitInfo.IpAddress.ToString() == LanInfo.USB_TARGET_ADDR) //crappy USB only
            {
                Application.DoEvents();
                Thread.Sleep(1000);                                         //give it a little time
            }

            CheckQmodTelnet();
            if (m_cancelFlag) { return; }

            // Any failure in the QMOD check falls back to a new session on the backdoor port.
            if (m_errFlag)              //assume unit connected in CR backdoor mode
            {
                // Captured before the flag is cleared. Inside this branch it is always true, so
                // CheckRegularTelnet always runs once the new session opens.
                bool prevErrFlag = m_errFlag;
                StopTerminal();             //close session
                Thread.Sleep(1000);         //give it a little time
                if (m_cancelFlag) { return; }

                // Cleared so that CreateTerminal's own result decides the next step.
                m_errFlag = false;          //reset the error flag
                m_termPort = TERMINAL_BACKDOOR_PORT;        //switch to the backdoor terminal port
                CreateTerminal();           //open a new session
                if (m_cancelFlag || m_errFlag) { return; }

                if (prevErrFlag)        //got error with the regular terminal
                {
                    CheckRegularTelnet();       //try check with the backdoor terminal
                }
            }
        }

        /// <summary>
        /// Responds to QMOD-specific terminal commands
        /// </summary>
        private void CheckQmodTelnet()
        {
            string response = null;
            // The loop body runs exactly once; break and CloseClient both just end that single
            // attempt.
            for (int ii = 0; ii < 1; ii++)
            {
                if (m_term.Connect())                       //socket connected
                {
                    if (!m_cancelFlag)
                    {
                        // The greeting must contain "Welcome", otherwise the socket is closed and
                        // the check fails.
                        response = m_term.WaitForString("Welcome", true, 2);
                        if (response != null)               //got welcome
                        {
                            break;
                        }
                        else                                //timed out trying again
                        {
                            m_term.CloseClient();               //close the socket
                        }
                    }
                }
                else if (m_term != null)                    //failed to connect
                {
                    m_term.CloseClient();                       //close the socket
                }
            }

            if (response == null || m_cancelFlag)           //wasn't a real terminal
            {
                m_errFlag = true;
                return;
            }

            // Input is cleared before each command, so InputToString sees only this command's
            // reply.
            m_term.ResetInput();                                        //reset connection response
            m_term.SendResponse(">id", true);                           //wait for response
            response = m_term.WaitForString("<", true, 2);              //get response string

            // A reply containing "Error" counts as a failure.
            if (response != null)                                   //didn't return error
            {
                response = m_term.InputToString();
                if (response.IndexOf("Error") >= 0)
                {
                    response = null;
                }
            }

            if (response == null || m_cancelFlag)           //wasn't a real terminal
            {
                m_errFlag = true;
                return;
            }

            response = m_term.InputToString();                      //turn input in string for checking

            if (response == null || m_cancelFlag)           //wasn't a real terminal
            {
                m_errFlag = true;
                return;
            }

            // The full reply text is stored as Id, not just the matched part.
            m_unitInfo.Id = response;                               //store the entire ID string

            // Captures the token after "QMOD" up to the next whitespace. For example, "QMOD 2.3.1
            // Model X" gives "2.3.1".
            Match matcher = Regex.Match(response, @"QMOD\s+(\S+)");     //QMOD may not have more than 1 space!!!

            if (matcher.Success)                                    //found the QMOD version string
            {
                GroupCollection groups = matcher.Groups;

                m_unitInfo.Version1 = groups[1].Captures[0].Value;  //save the version string
            }
            else
            {
                m_errFlag = true;
                return;
            }

            // The model is parsed only when it is not already known.
            if (m_unitInfo.Model == ModelType.INVALID)            //can't tell firmware model so use model
            {
                // The class matches non-whitespace, '|' or space, so the capture runs to the line
                // end. For example, "Model QIP HDMI2\r\n" gives "QIP HDMI2" after Trim.
                matcher = Regex.Match(response, @"Model\s+([\S|\u0020]+)");    //Model may have multiple spaces in it

                if (matcher.Success)                                //find the Model name
                {
                    string modelString = matcher.Groups[1].Captures[0].Value;           //get model string
                    m_unitInfo.Model = CrModel.StrToModel(modelString.Trim());          //store model
                }
                else
                {
                    m_errFlag = true;
                    return;
                }
            }

            //now read device name
            m_term.ResetInput();                                        //reset connection response
            m_term.SendResponse(">nm?", true);                          //wait for response
            response = m_term.WaitForString("<", true, 2);              //get response string
            if (response == null || m_cancelFlag)           //wasn't a real terminal
            {
                m_errFlag = true;
                return;
            }

            response = m_term.InputToString();                      //turn input in string for checking
            if (response == null || m_cancelFlag)           //wasn't a real terminal
            {
                m_errFlag = true;
                return;
            }

            // The name is the text after the first "< " up to the line end. For example, "< Studio
            // A\r\n" gives "Studio A".
            matcher = Regex.Match(response, @"< ([\S|\u0020]+)");
            if (matcher.Success)                                    //found the device name
            {
                GroupCollection groups = matcher.Groups;

                m_unitInfo.Name = groups[1].Captures[0].Value;
                m_unitInfo.Name = m_unitInfo.Name.Trim();           //remove leading and trailing whitespace
            }
            else                //didn't find the device name so backdoor must be used
            {
                m_errFlag = true;
                return;
            }

            //read MAC address only if in USB mode
            if (m_unitInfo.IpAddress.ToString() == LanInfo.USB_TARGET_ADDR || 
                m_unitInfo.MacAddress == null)
            {
                // Also runs when no MAC is known yet, not only over USB.
                m_term.ResetInput();                                        //reset connection response
                m_term.SendResponse(">ma?", true);                          //wait for response
                response = m_term.WaitForString("<", true, 2);              //get response string
                if (response == null || m_cancelFlag)           //wasn't a real terminal
                {
                    m_errFlag = true;
                    return;
                }

                response = m_term.InputToString();                      //turn input in string for checking
                if (response == null || m_cancelFlag)           //wasn't a real terminal
                {
                    // Here a failure marks the lookup done instead of setting the error flag.
                    m_unitInfo.LookupDone = true;               //we're done
                    return;
                }

                // Without a match, MacAddress stays as it was and the lookup is still marked done.
                matcher = Regex.Match(response, @"MAC Addr - (\S+)");
                if (matcher.Success)                                    //found the MAC address
                {
                    GroupCollection groups = matcher.Groups;
                    string mac = groups[1].Captures[0].Value;

                    //convert the colons to hyphens for parsing
                    mac = mac.Replace(':', '-');
                    // PhysicalAddress.Parse takes hyphen-separated or bare hex, hence the colon
                    // replacement. A badly formed address throws FormatException, which is not
                    // caught here.
                    m_unitInfo.MacAddress = PhysicalAddress.Parse(mac);
                }
            }
            m_unitInfo.LookupDone = true;
        }

        /// <summary>
        /// Responds to all non-QMOD unit commands (dumps into the Linux shell )
        /// </summary>
        private void CheckRegularTelnet()
        {
            string response = null;

            // Stops if opening the Linux shell set the error flag.
            ConnectToDevice(SessionType.STYPE_LINUX);       //dump into Linux shell
            if (m_errFlag) { return; }

            response = SendWaitForReply("cd /mnt/cr", "cr#", true, 3, 2);   //go to CR directory
            if (response == null || m_cancelFlag)           //wasn't a real terminal
            {
                m_errFlag = true;
                return;
            }

            response = SendWaitForReply("head /mnt/cr/qmod_version.txt", "cr#", true, 2, 2);    //read the version
            if (response == null || m_cancelFlag)           //wasn't a real terminal
            {
                m_errFlag = true;
                return;
            }

            response = m_term.InputToString();                      //turn input in string for checking
            // For example, "QMOD_v2.3.1" gives "2.3.1". A miss sets the error flag but still
            // continues to the model check.
            Match matcher = Regex.Match(response, @"QMOD_v(\S+)");     //QMOD may not have more than 1 space!!!
            if (matcher.Success)                                    //found the QMOD version string
            {
                GroupCollection groups = matcher.Groups;

                m_unitInfo.Version1 = groups[1].Captures[0].Value;  //save the version string
            }
            else
            {
                if (m_cancelFlag) { return; }

                m_errFlag = true;
            }

            //if talking to SL cable connected in regular mode then do this
            if (m_unitInfo.IpAddress.ToString() == LanInfo.USB_TARGET_ADDR &&
                m_unitInfo.Name == UnitInfo.USB_DEVICE_NAME)
            {
                // The model file is read only over USB when the name equals USB_DEVICE_NAME, and
                // the prompt waited for is just "#".
                response = SendWaitForReply("cat /dev/shm/model.txt", "#", true, 3, 2);    //read the model

                if (response == null) { m_errFlag = true; return; }

                response = m_term.InputToString();                      //turn input in string for checking

                string name = string.Empty;
                ModelType modelType = ModelType.INVALID;
                // Order matters because IndexOf matches substrings. "QIP HDMI2" contains "HDMI2"
                // and "QIP YPB2" contains "YPB2", so the more specific strings must be tested
                // first.
                if (response.IndexOf("QIP HDMI2") >= 0) 
                {
                    modelType = ModelType.QIP_HDMI2;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("QIP SDI2") >= 0) 
                {
                    modelType = ModelType.QIP_SDI2;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("QIP SDI HDMI") >= 0) 
                { 
                    modelType = ModelType.QIP_SDI_HDMI;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("QIP YPB2") >= 0) 
                {
                    modelType = ModelType.QIP_YPB2;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("YPB2") >= 0) 
                {
                    modelType = ModelType.YPB2;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("HDMI1.5") >= 0) 
                {
                    modelType = ModelType.HDMI1_5;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("SDI1.5") >= 0) 
                {
                    modelType = ModelType.SDI1_5;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("HDMI2") >= 0) 
                {
                    modelType = ModelType.HDMI2;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("SDI2") >= 0) 
                {
                    modelType = ModelType.SDI2;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("SDI HDMI") >= 0) 
                {
                    modelType = ModelType.SDI_HDMI;  name = CrModel.ModelToStr(modelType);
                }
                else if (response.IndexOf("HDMI RGB") >= 0) 
                {
                    modelType = ModelType.HDMI_RGB;  name = CrModel.ModelToStr(modelType);
                }

                // An unrecognised model string leaves Name and Model unchanged.
                if (name != string.Empty)       //yes model string was recognized
                {
                    m_unitInfo.Name = name;
                    m_unitInfo.Model = modelType;
                    m_unitInfo.ModelName = name;
                }
            }

            // A failed version read leaves the lookup unfinished even if the model was read.
            if (!m_errFlag)                                         //done if no errors
            {
                m_unitInfo.LookupDone = true;
            }

        }
    }
}
