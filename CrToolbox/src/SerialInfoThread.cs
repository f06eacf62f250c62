/*
 * Finds the baud rate a unit answers at and fills its UnitInfo with type, model, bootloader state,
 * MAC-based identity, name and versions. DoSequence creates and opens the port at each rate from
 * BaudRates in turn, runs GetUnitInfo, closes the port, and stops at the first rate that leaves
 * the error flag clear. GetUnitInfo first probes for a bootloader banner with "id"; a banner fills
 * the bootloader fields and returns early. Otherwise it identifies the unit by MAC and then
 * queries its name, firmware versions and, for some types, device number and a further version.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NorteRex
{
    public class SerialInfoThread : SerialThread
    {
        private BaudRates m_baudRates;

        /// <summary>
        /// The baud rate starts at 0 because DoSequence sets m_baudRate before each port is
        /// created.
        /// </summary>
        public SerialInfoThread(string portName, UnitInfo unitInfo)
            : base(portName, 0, unitInfo, SerialSequence.GET_UNIT_INFO)
        {
            m_baudRates = new BaudRates();
        }

        // This method contains a neat little trick. It loops backs and forth through selected array
        // of baud rates to drastically reduce the amount of time it takes to find the baud rate that works.
        protected override void DoSequence()
        {
            // Counted once per lookup, not once per baud rate tried.
            m_unitInfo.LookupTries++;

            foreach (int br in m_baudRates.CurrentArray())
            {
                // The flag is cleared for each rate so that a failure at one rate does not spoil
                // the test at the next.
                m_errFlag = false;
                m_baudRate = br;

                CreatePort();
                if (OpenPort())
                {
                    // The UnitInfo takes the rate under test even if this attempt then fails; a
                    // later successful rate overwrites it.
                    m_unitInfo.BaudRate = m_baudRate;
                    GetUnitInfo();
                    ClosePort();

                    // This 250 ms pause comes on top of ClosePort's own 250 ms, before the next
                    // rate's port is created or the loop ends.
                    System.Threading.Thread.Sleep(250);

                    // Breaking here leaves m_baudRate at the working rate.
                    if (!m_errFlag)
                    {
                        break;
                    }
                }
            }
        }

        // This method gets the unit information from the field unit. 
        private void GetUnitInfo()
        {
            if (!m_port.IsOpen)
            {
                m_errFlag = true;
                return;
            }

            try
            {
                WriteLine("id");
                System.Threading.Thread.Sleep(100);
                string rxString = ReadExisting();

                // WriteLine clears the receive buffer, so the banner tests below see only what
                // arrived after this second "id" was sent.
                WriteLine("id");
                rxString = ReadExisting();

                // Bootloader banners are matched in this order, and the first match wins. Each
                // named branch sends "vers" and takes the first digits.digits run, such as "1.05",
                // as Version2. If no such run is found, Version2 is left unchanged but the
                // bootloader state is still recorded.
                if (rxString.Contains("ATSC 4K BL"))
                {
                    // Logic to poll version command and build version number.
                    WriteLine("vers");
                    rxString = ReadExisting();
                    if (!string.IsNullOrEmpty(rxString))
                    {
                        rxString = rxString.Trim();
                        Match mVersion = Regex.Match(rxString, @"(\d+\.\d+)");
                        if (mVersion.Success)
                        {
                            Group gVersion = mVersion.Groups[1];
                            m_unitInfo.Version2 = gVersion.Captures[0].Value.Trim();
                        }
                    }

                    // The banner alone decides device and model here, and the return skips the
                    // MAC, name and version queries below.
                    m_unitInfo.Device = DeviceType.TUNER;
                    m_unitInfo.Model = ModelType.ATSC_4K;
                    m_unitInfo.BootloaderMode = true;
                    m_unitInfo.ModelName = CrModel.ModelToStr(m_unitInfo.Model);
                    m_unitInfo.Name = "Bootloader Mode";
                    m_unitInfo.LookupDone = true;
                    return;
                }
                else if (rxString.Contains("QIP-D BL"))
                {
                    // Logic to poll version command and build version number.
                    WriteLine("vers");
                    rxString = ReadExisting();
                    if (!string.IsNullOrEmpty(rxString))
                    {
                        rxString = rxString.Trim();
                        Match mVersion = Regex.Match(rxString, @"(\d+\.\d+)");
                        if (mVersion.Success)
                        {
                            Group gVersion = mVersion.Groups[1];
                            m_unitInfo.Version2 = gVersion.Captures[0].Value.Trim();
                        }
                    }

                    m_unitInfo.Device = DeviceType.QIPD;
                    m_unitInfo.Model = ModelType.QIPD;
                    m_unitInfo.BootloaderMode = true;
                    m_unitInfo.ModelName = CrModel.ModelToStr(m_unitInfo.Model);
                    m_unitInfo.Name = "Bootloader Mode";
                    m_unitInfo.LookupDone = true;
                    return;
                }
                else if (rxString.Contains("IP-SDI 4i BL"))
                {
                    // Logic to poll version command and build version number.
                    WriteLine("vers");
                    rxString = ReadExisting();
                    if (!string.IsNullOrEmpty(rxString))
                    {
                        rxString = rxString.Trim();
                        Match mVersion = Regex.Match(rxString, @"(\d+\.\d+)");
                        if (mVersion.Success)
                        {
                            Group gVersion = mVersion.Groups[1];
                            m_unitInfo.Version2 = gVersion.Captures[0].Value.Trim();
                        }
                    }

                    m_unitInfo.Device = DeviceType.IPSDI4I;
                    m_unitInfo.Model = ModelType.IPSDI4I;
                    m_unitInfo.BootloaderMode = true;
                    m_unitInfo.ModelName = CrModel.ModelToStr(m_unitInfo.Model);
                    m_unitInfo.Name = "Bootloader Mode";
                    m_unitInfo.LookupDone = true;
                    return;
                }
                else if (rxString.Contains("ICC1-TC BL"))
                {
                    // Logic to poll version command and build version number.
                    WriteLine("vers");
                    rxString = ReadExisting();
                    if (!string.IsNullOrEmpty(rxString))
                    {
                        rxString = rxString.Trim();
                        Match mVersion = Regex.Match(rxString, @"(\d+\.\d+)");
                        if (mVersion.Success)
                        {
                            Group gVersion = mVersion.Groups[1];
                            m_unitInfo.Version2 = gVersion.Captures[0].Value.Trim();
                        }
                    }

                    m_unitInfo.Device = DeviceType.ICC1TC;
                    m_unitInfo.Model = ModelType.ICC1TC;
                    m_unitInfo.BootloaderMode = true;
                    m_unitInfo.ModelName = CrModel.ModelToStr(m_unitInfo.Model);
                    m_unitInfo.Name = "Bootloader Mode";
                    m_unitInfo.LookupDone = true;
                    return;
                }
                else if (rxString.Contains("ATSC-MINI BL"))
                {
                    // Logic to poll version command and build version number.
                    WriteLine("vers");
                    rxString = ReadExisting();
                    if (!string.IsNullOrEmpty(rxString))
                    {
                        rxString = rxString.Trim();
                        Match mVersion = Regex.Match(rxString, @"(\d+\.\d+)");
                        if (mVersion.Success)
                        {
                            Group gVersion = mVersion.Groups[1];
                            m_unitInfo.Version2 = gVersion.Captures[0].Value.Trim();
                        }
                    }

                    m_unitInfo.Device = DeviceType.TUNER;
                    m_unitInfo.Model = ModelType.ATSC_MINI;
                    m_unitInfo.BootloaderMode = true;
                    m_unitInfo.ModelName = CrModel.ModelToStr(m_unitInfo.Model);
                    m_unitInfo.Name = "Bootloader Mode";
                    m_unitInfo.LookupDone = true;
                    return;
                }
                else if (rxString.Contains("*** Failed"))
                {
                    // Logic to poll version command and build version number.
                    WriteLine("vers");
                    rxString = ReadExisting();

                    // Unlike the named banners, this branch records DXL bootloader mode only when
                    // "vers" yields a digits.digits value. An empty reply, or one without such a
                    // value, sets the error flag.
                    if (!string.IsNullOrEmpty(rxString))
                    {
                        rxString = rxString.Trim();
                        Match mVersion = Regex.Match(rxString, @"(\d+\.\d+)");

                        if (mVersion.Success)
                        {
                            string s = mVersion.Groups[1].Captures[0].Value;
                            // The "0626a" check runs first. It turns the value into "0.627", which
                            // no longer contains "0626", so the second check leaves it alone. In
                            // the reverse order, "0626a" would become "0.626".
                            if (s.Contains("0626a")) // Quick fix: bootloader "into" message reports this for 0.627.
                            {
                                s = "0.627";
                            }
                            if (s.Contains("0626")) // Quick fix: bootloader "into" message reports this for 0.626.
                            {
                                s = "0.626";
                            }

                            m_unitInfo.Version2 = s;
                            m_unitInfo.Device = DeviceType.DXL;
                            m_unitInfo.BootloaderMode = true;
                            m_unitInfo.Model = ModelType.DXL;
                            m_unitInfo.ModelName = CrModel.ModelToStr(m_unitInfo.Model);
                            m_unitInfo.Name = "Bootloader Mode";
                            m_unitInfo.LookupDone = true;
                        }
                        else
                        {
                            m_errFlag = true;
                        }
                    }
                    else
                    {
                        m_errFlag = true;
                    }
                    return;
                }

                // 1. Figure out what device we have and how to proceed by getting answer from either the Inet or Multi interface.
                WriteLine(">0EF"); // INET Single Digit String Command
                rxString = ReadExisting();
                WriteLine(">0IP"); // INET MAC address
                rxString = ReadExisting();

                if (!string.IsNullOrEmpty(rxString))
                {
                    // Check for INET style MAC.
                    Match mMac = Regex.Match(rxString, @"\S+MAC=(\S+) ");
                    // The pattern needs a space after the MAC. A MAC at the very end of the reply
                    // with no trailing space does not match, so the Multi check below runs
                    // instead.
                    if (mMac.Success)
                    {
                        string inetMac = mMac.Groups[1].Captures[0].Value;

                        // convert the mac to a parsable format
                        string inetMacPrep = string.Empty;
                        // Any length other than 12 sets the error flag. Twelve characters are
                        // split into pairs joined by '-', so "aabbccddeeff" becomes
                        // "AA-BB-CC-DD-EE-FF", the form PhysicalAddress.Parse accepts. Non-hex
                        // characters make Parse throw, and the catch below turns that into an
                        // error.
                        if (inetMac.Length == 12)
                        {
                            int i = 0;
                            while (i < 12)
                            {
                                inetMacPrep += inetMac[i++];
                                inetMacPrep += inetMac[i++];
                                if (i < 12)
                                {
                                    inetMacPrep += '-';
                                }
                            }
                            // Make sure the MAC is all upper case.
                            inetMacPrep = inetMacPrep.ToUpper();

                            m_unitInfo.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse(inetMacPrep);
                            string label = m_unitInfo.PortName + " / " + m_unitInfo.BaudRate.ToString();
                        }
                        else
                        {
                            m_errFlag = true;
                        }
                    }
                    else // Check for Multi style MAC.
                    {
                        // The code below runs if the the unit didn't give an INET MAC.
                        // Note that the Multi responds with "MAC=501 5119 0000" if there's no external RF sensor.
                        if (rxString.Contains("501-5119"))
                        {
                            // Only a reply containing "501-5119" counts as a Multi, and each such
                            // unit gets this same fixed address.
                            m_unitInfo.MacAddress = System.Net.NetworkInformation.PhysicalAddress.Parse("00-14-C8-FF-00-00");
                            string label = m_unitInfo.PortName + " / " + m_unitInfo.BaudRate.ToString();
                        }
                        else
                        {
                            m_errFlag = true;
                        }
                    }
                }
                else
                {
                    m_errFlag = true;
                }

                // Any MAC failure above ends the exchange here, before ConstructName needs the
                // address bytes.
                if (m_errFlag || m_unitInfo.MacAddress == null)
                {
                    // probably an expected failure, subsequent code won't work right
                    return;
                }

                // 2. Construct the unique identifier we'll use to track the unit from other instances (i.e. re-connects, lookups, etc.)
                m_unitInfo.BaudRate = m_baudRate;
                byte[] macBytes = m_unitInfo.MacAddress.GetAddressBytes();
                m_unitInfo.ConstructName(macBytes, false);

                // 3. Get friendly/pretty name.
                rxString = ReadExisting();
                WriteLine(">NM");
                rxString = ReadExisting();

                if (!string.IsNullOrEmpty(rxString))
                {
                    // [\S|\s] matches any character, so the capture runs from after "NM" to the
                    // last carriage return in the reply, and Trim removes the surrounding spaces.
                    // With no carriage return, Name keeps its earlier value.
                    Match mName = Regex.Match(rxString, @"\S+NM([\S|\s]+)\r");
                    if ( mName.Success)
                    {
                        string rxName = mName.Groups[1].Captures[0].Value;
                        m_unitInfo.Name = rxName.Trim();
                    }
                }

                // 4. Get version.
                WriteLine(">0ID");
                rxString = ReadExisting();
                if (!string.IsNullOrEmpty(rxString))
                {
                    // The greedy middle makes V match the last 'V' followed by a non-space, so a
                    // reply like "xID Unit V1.23\r" yields "1.23". Without such a V, the fallback
                    // takes the token after the first space, and "0.98b" is recorded as "0.99".
                    Match mMproc = Regex.Match(rxString, @"\S+ID[\S|\s]+V(\S+)");

                    if (mMproc.Success)
                    {
                        string s1 = mMproc.Groups[1].Captures[0].Value;
                        m_unitInfo.Version1 = s1;
                    }
                    else
                    {
                        mMproc = Regex.Match(rxString, @"\S+ (\S+)");
                        if (mMproc.Success)
                        {
                            string s1 = mMproc.Groups[1].Captures[0].Value;
                            if (s1.Contains("0.98b"))
                            {
                                s1 = "0.99";
                            }
                            m_unitInfo.Version1 = s1;
                        }
                    }
                }

                // This section executes to attach the internal's version to the external version
                // if dealing w/an old tuner.
                if (m_unitInfo.IsOldTuner())
                {
                    // Old tuners get the internal version from this reply appended as " /
                    // major.minor". int.Parse drops leading zeros, so "ver 2 07" appends " / 2.7",
                    // and non-numeric parts throw into the catch below.
                    WriteLine(">0U3ver fff");
                    rxString = ReadExisting();
                    if (!string.IsNullOrEmpty(rxString))
                    {
                        Match mV1Sub = Regex.Match(rxString, @"\S+ver (\S+) (\S+)");
                        if (mV1Sub.Success)
                        {
                            int v0_1_Maj = int.Parse(mV1Sub.Groups[1].Captures[0].Value);
                            int v0_1_Min = int.Parse(mV1Sub.Groups[2].Captures[0].Value);
                            string vSub = " / " + v0_1_Maj + "." + v0_1_Min;
                            m_unitInfo.Version1 += vSub;
                        }
                    }
                }
                else
                {
                    WriteLine(">0IB");
                    rxString = ReadExisting();

                    if (rxString != null)
                    {
                        Match mIB = Regex.Match(rxString, @"\S+IB=(\S+)");
                        if (mIB.Success)
                        {
                            string s = mIB.Groups[1].Captures[0].Value;
                            // TrimStart removes every leading V or v, so "V0.12" becomes "0.12".
                            s = s.TrimStart(new char[] { 'V', 'v' });

                            // For these device and model types, the ">0IB" value becomes Version2
                            // after the same "0626a"/"0626" normalisation used above plus "0.09b"
                            // to "0.10". ICC1-TC keeps it as reported, and any other unit has it
                            // appended to Version1 after " / ".
                            if (m_unitInfo.Device == DeviceType.DXL || m_unitInfo.Device == DeviceType.QIPD
                                || m_unitInfo.Model == ModelType.ATSC_4K || m_unitInfo.Model == ModelType.ATSC_SDI_4I
                                || m_unitInfo.Model == ModelType.ATSC_SDI_4I_ASI || m_unitInfo.Model == ModelType.IPSDI4I
                                || m_unitInfo.Model == ModelType.ATSC_MINI)
                            {
                                if (s.Contains("0626a")) // Quick fix: bootloader "into" message reports this for 0.627.
                                {
                                    s = "0.627";
                                }
                                if (s.Contains("0626")) // Quick fix: bootloader "into" message reports this for 0.626.
                                {
                                    s = "0.626";
                                }
                                // One-time fix to change 0.09b to 0.10 for these units.
                                if (s.Contains("0.09b"))
                                {
                                    s = "0.10";
                                }
                                m_unitInfo.Version2 = s;
                            }
                            else if (m_unitInfo.Model == ModelType.ICC1TC)
                            {
                                m_unitInfo.Version2 = s;
                            }
                            else
                            {
                                s = " / " + s;
                                m_unitInfo.Version1 += s;
                            }
                        }
                    }
                }

                // Only QIP-D and ICC1-TC units are asked for a device number. int.Parse of the
                // digit run still throws on a value too large for int, which ends the lookup
                // through the catch.
                if (m_unitInfo.Device == DeviceType.QIPD || m_unitInfo.Device == DeviceType.ICC1TC)
                {
                    WriteLine(">DN");
                    rxString = ReadExisting();
                    if (rxString != null)
                    {
                        Match mQipDN = Regex.Match(rxString, @"\S+DN=(\d+)");
                        if (mQipDN.Success)
                        {
                            Group gQipDN = mQipDN.Groups[1];
                            m_unitInfo.DeviceNumber = int.Parse(gQipDN.Captures[0].Value);
                        }
                    }
                }

                // This method sets neither Device nor Model on the non-bootloader path, so these
                // tests use whatever UnitInfo already holds. ">DV" is asked of QIP-D, IP-SDI 4i
                // and ICC1-TC devices, ATSC-MINI models, and tuners of the ATSC 4K and both SDI 4i
                // models. Its value is passed to SetVersion with index 5.
                if (m_unitInfo.Device == DeviceType.QIPD
                    || (m_unitInfo.Device == DeviceType.TUNER && m_unitInfo.Model == ModelType.ATSC_SDI_4I)
                    || (m_unitInfo.Device == DeviceType.TUNER && m_unitInfo.Model == ModelType.ATSC_SDI_4I_ASI)
                    || (m_unitInfo.Device == DeviceType.TUNER && m_unitInfo.Model == ModelType.ATSC_4K)
                    || m_unitInfo.Device == DeviceType.IPSDI4I || m_unitInfo.Device == DeviceType.ICC1TC
                    || (m_unitInfo.Model == ModelType.ATSC_MINI)
                    )
                {
                    WriteLine(">DV");
                    rxString = ReadExisting();
                    if (rxString != null)
                    {
                        Match mDV = Regex.Match(rxString, @"\S+DV=(\S+)");
                        if (mDV.Success)
                        {
                            Group gDV = mDV.Groups[1];
                            m_unitInfo.SetVersion(5, gDV.Captures[0].Value);
                        }
                    }
                }
            }
            catch
            {
                // Exceptions from parsing or port I/O anywhere above land here and mark this rate
                // as failed, so DoSequence moves on to the next rate.
                m_errFlag = true;
            }

            if (!m_errFlag)
            {
                // The bootloader branches set LookupDone themselves and return before reaching
                // this point.
                m_unitInfo.LookupDone = true;
            }
        }
    }
}
