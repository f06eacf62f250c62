/*
 * Holds what the tool knows about one unit, created from an IP and MAC pair or from a serial port
 * name. ConstructName reads a model code from byte 3 of a MAC, sets the model, its display string
 * from CrModel.ModelToStr and a device class, then builds a name from that string and the last two
 * MAC bytes. Version strings sit in a fixed array of MAX_VERSIONS slots, reachable through
 * Version1, Version2 or the range-checked GetVersion and SetVersion. AllLookupsDone checks a whole
 * list for LookupDone. IsOldTuner picks out the tuner models that ConstructName does not name from
 * their MAC.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;

namespace NorteRex
{
    #region UnitInfo Class

    /// <summary>
    /// Describes one discovered unit: its network or serial identity, model, device class, up to
    /// MAX_VERSIONS version strings, and lookup state.
    /// </summary>
    public class UnitInfo
    {
        #region Private Variables

        private string m_name = string.Empty;
        /// <summary>
        /// Every constructor allocates this with MAX_VERSIONS slots, so it is never null. Each slot
        /// stays null until it is set.
        /// </summary>
        private string[] m_versions;
        private string m_modelName = string.Empty;
        private string m_portName = string.Empty;
        private IPAddress m_ipAddress;
        private PhysicalAddress m_macAddress;
        private int m_index;
        /// <summary>
        /// If ConstructName finds no match, this keeps its earlier value, which in a fresh object
        /// is the enum default.
        /// </summary>
        private ModelType m_model;
        private DeviceType m_device;
        private bool m_lookupDone;
        private int m_lookupTries = 0;
        private int m_baudRate;
        private bool m_bootloaderMode;
        private bool m_qmodBackwardUpdate;
        /// <summary>
        /// Starts at -1 rather than 0. Nothing in this class changes it except the DeviceNumber
        /// setter.
        /// </summary>
        private int m_deviceNumber = -1;
        private string m_id = string.Empty;
        private QipdChannelMap m_channelMap = null;
        private bool m_checked;

        /// <summary>
        /// This public static field is shared by all instances. ConstructName assigns it as the
        /// name of a USB unit it cannot name from the MAC.
        /// </summary>
        public static string USB_DEVICE_NAME = "Device on USB";
        /// <summary>
        /// Fixes the version array at 8 slots, indexes 0 to 7, which is the range GetVersion and
        /// SetVersion accept.
        /// </summary>
        private static int MAX_VERSIONS = 8;

        #endregion // Private Variables

        #region Public Properties

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Version1 and Version2 index the array directly, with no bounds check; GetVersion and
        /// SetVersion add that check.
        /// </summary>
        public string Version1
        {
            // Reads slot 0, the same slot as GetVersion(0). With MAX_VERSIONS at 8, indexes 0 and
            // 1 are always in range.
            get { return m_versions[0]; }
            set { m_versions[0] = value; }
        }

        public string Version2
        {
            get { return m_versions[1]; }
            set { m_versions[1] = value; }
        }

        public IPAddress IpAddress
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }

        public PhysicalAddress MacAddress
        {
            get { return m_macAddress; }
            set { m_macAddress = value; }
        }

        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }

        public ModelType Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        public string ModelName
        {
            get { return m_modelName; }
            set { m_modelName = value; }
        }

        public DeviceType Device
        {
            get { return m_device; }
            set { m_device = value; }
        }

        public bool LookupDone
        {
            get { return m_lookupDone; }
            set { m_lookupDone = value; }
        }

        public int LookupTries
        {
            get { return m_lookupTries; }
            set { m_lookupTries = value; }
        }

        public string PortName
        {
            get { return m_portName; }
            set { m_portName = value; }
        }

        public int BaudRate
        {
            get { return m_baudRate; }
            set { m_baudRate = value; }
        }

        public bool BootloaderMode
        {
            get { return m_bootloaderMode; }
            set { m_bootloaderMode = value; }
        }

        public bool QmodBackwardUpdate
        {
            get { return m_qmodBackwardUpdate; }
            set { m_qmodBackwardUpdate = value; }
        }

        
        public int DeviceNumber
        {
            get { return m_deviceNumber; }
            set { m_deviceNumber = value; }
        }

        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public QipdChannelMap ChannelMap
        {
            get { return m_channelMap; }
            set { m_channelMap = value; }
        }

        public bool Checked
        {
            get { return m_checked; }
            set { m_checked = value; }
        }

        #endregion // Public Properties

        #region Constructors

        /// <summary>
        /// Leaves the IP, MAC and port unset; only the version array is created.
        /// </summary>
        public UnitInfo()
        {
            m_versions = new string[MAX_VERSIONS];
        }

        /// <summary>
        /// The MAC string is upper-cased before PhysicalAddress.Parse. A null or empty MAC leaves
        /// MacAddress null. IPAddress.Parse throws if ipAddr is not a valid address.
        /// </summary>
        public UnitInfo(string ipAddr, string macAddr)
        {
            m_versions = new string[MAX_VERSIONS];
            // The IP is parsed before the MAC, so a bad IP throws before the MAC is examined. A
            // MAC in a format that PhysicalAddress.Parse rejects also throws, with a
            // FormatException.
            m_ipAddress = IPAddress.Parse(ipAddr);
            if (!string.IsNullOrEmpty(macAddr))
            {
                // Upper-casing makes a lowercase MAC such as 00-1a-2b-3c-4d-5e reach Parse in the
                // same form as its uppercase spelling.
                macAddr = macAddr.ToUpper();
                m_macAddress = PhysicalAddress.Parse(macAddr);
            }
        }

        public UnitInfo(string portName)
        {
            // Serial units get no IP or MAC here, so IpAddress and MacAddress stay null until set.
            m_versions = new string[MAX_VERSIONS];
            m_portName = portName;
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Out-of-range indexes return an empty string instead of throwing. A slot that was never
        /// set returns null.
        /// </summary>
        public string GetVersion(int verNum)
        {
            if ((verNum >= 0) && (verNum < MAX_VERSIONS))
            {
                // For example, GetVersion(8) and GetVersion(-1) return the empty string, while
                // GetVersion(7) returns slot 7 even if that slot is null.
                return m_versions[verNum];
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes to out-of-range indexes are silently ignored.
        /// </summary>
        public void SetVersion(int verNum, string value)
        {
            if ((verNum >= 0) && (verNum < MAX_VERSIONS))
            {
                // SetVersion(8, x) changes nothing and gives no sign that it did nothing.
                m_versions[verNum] = value;
            }
        }

        /// <summary>
        /// Formats the MAC as hyphen-separated hex pairs, e.g. 00-1A-2B-3C-4D-5E. Returns an empty
        /// string if no MAC is set.
        /// </summary>
        public string MacString()
        {
            if (m_macAddress != null)
            {
                return BitConverter.ToString(m_macAddress.GetAddressBytes());
            }
            return string.Empty;
        }

        /// <summary>
        /// Byte 3 of the MAC gives the model. For HDMI1_5, byte 4 also separates out the HDMI RGB
        /// variant. macBytes needs at least 6 entries. An unknown byte 3 leaves model, name and
        /// device unchanged.
        /// </summary>
        public string ConstructName(byte[] macBytes, bool isUsb)
        {
            // The case labels are enum values cast to byte, so each model's enum number also
            // serves as its byte-3 code. Two models sharing a low byte would be duplicate case
            // labels and would not compile. Reading macBytes[3] needs at least 4 entries, and the
            // HDMI and naming paths also read bytes 4 and 5.
            switch (macBytes[3])
            {
                case (byte)ModelType.ATSCPLUS1:
                    m_model = ModelType.ATSCPLUS1;
                    // Every recognised case sets all three fields together, so model, model string
                    // and device class always come from the same branch.
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.ATSCPLUSSDI:
                    m_model = ModelType.ATSCPLUSSDI;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.HDMI1_5:
                    // Byte 4 is compared with a DeviceType value cast to byte. HDMI1_5 and
                    // HDMI_RGB units share the same byte 3 and are told apart only by this test.
                    if (macBytes[4] == (byte)DeviceType.QMOD_HDMI_RGB)
                    {
                        m_model = ModelType.HDMI_RGB;
                        m_modelName = CrModel.ModelToStr(m_model);
                        m_device = DeviceType.QMOD;
                    }
                    else
                    {
                        m_model = ModelType.HDMI1_5;
                        m_modelName = CrModel.ModelToStr(m_model);
                        m_device = DeviceType.QMOD;
                    }
                    break;
                case (byte)ModelType.SDI1_5:
                    m_model = ModelType.SDI1_5;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.YPB2:
                    m_model = ModelType.YPB2;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.HDMI2:
                    m_model = ModelType.HDMI2;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.SDI2:
                    m_model = ModelType.SDI2;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.ATSC_4:
                    m_model = ModelType.ATSC_4;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.ATSC_SDI_4_ASI:
                    m_model = ModelType.ATSC_SDI_4_ASI;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.SDI_HDMI:
                    m_model = ModelType.SDI_HDMI;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.QIP_HDMI2:
                    m_model = ModelType.QIP_HDMI2;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.QIP_SDI2:
                    m_model = ModelType.QIP_SDI2;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.QIP_SDI_HDMI:
                    m_model = ModelType.QIP_SDI_HDMI;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.ATSC_SDI_4:
                    m_model = ModelType.ATSC_SDI_4;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.DXL:
                    m_model = ModelType.DXL;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.DXL;
                    break;
                case (byte)ModelType.QIPD:
                    m_model = ModelType.QIPD;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QIPD;
                    break;
                case (byte)ModelType.QIP_YPB2:
                    m_model = ModelType.QIP_YPB2;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.QMOD;
                    break;
                case (byte)ModelType.ATSC_4K:
                    m_model = ModelType.ATSC_4K;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.IP_DXL:
                    m_model = ModelType.IP_DXL;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.DXL;
                    break;
                case (byte)ModelType.ATSC_SDI_4I:
                    m_model = ModelType.ATSC_SDI_4I;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.ATSC_SDI_4I_ASI:
                    m_model = ModelType.ATSC_SDI_4I_ASI;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.QIPDVX:
                    m_model = ModelType.QIPDVX;
                    m_modelName = CrModel.ModelToStr(m_model);
                    // QIPDVX gets the QIPD device class, so the naming test below accepts it
                    // through its device class, the same way as QIPD.
                    m_device = DeviceType.QIPD;
                    break;
                case (byte)ModelType.IPSDI4I:
                    m_model = ModelType.IPSDI4I;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.IPSDI4I;
                    break;
                case (byte)ModelType.ATSC_MINI:
                    m_model = ModelType.ATSC_MINI;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.TUNER;
                    break;
                case (byte)ModelType.ICC1TC:
                    m_model = ModelType.ICC1TC;
                    m_modelName = CrModel.ModelToStr(m_model);
                    m_device = DeviceType.ICC1TC;
                    break;
				// An unrecognised byte 3 leaves any state from an earlier call in place, so the
				// naming below works on that earlier model.
				default:
                    break;
            }

			// Listed devices are named model plus the last two MAC bytes in hex, e.g. QMOD-HDMI2
			// with bytes 0x4D, 0x5E gives "QMOD-HDMI2-4D5E". Other tuners keep their current name
			// unless isUsb is true.
			if ((m_device == DeviceType.QMOD || m_device == DeviceType.DXL || m_device == DeviceType.QIPD || 
			    m_model == ModelType.ATSC_4K || m_model == ModelType.ATSC_SDI_4I || 
			    m_model == ModelType.ATSC_SDI_4I_ASI || m_model == ModelType.IPSDI4I ||
			    m_model == ModelType.ICC1TC || m_model == ModelType.ATSC_MINI) &&
                (m_modelName != string.Empty))
            {
                // X2 prints each byte as two uppercase hex digits with a leading zero, so bytes
                // 0x04 and 0x0A give "040A".
                m_name = string.Format("{0}-{1:X2}{2:X2}", m_modelName,
                    macBytes[4], macBytes[5]);
            }
            else
            {
                // A USB unit whose model is not named above gets the fixed USB name and is treated
                // as a QMOD.
                if (isUsb == true)
                {   // Hard code USB device name. 
                    m_name = USB_DEVICE_NAME;
                    // m_modelName is not touched on this path, so a USB unit whose byte 3 is
                    // unknown still returns an empty model string while taking the USB name.
                    m_device = DeviceType.QMOD;
                }
            }
            // Only the model string is returned; the generated name is read through Name. An empty
            // result means no model has been recognised on this object, unless ModelName was set
            // directly.
            return m_modelName;
        }

        /// <summary>
        /// True only for the five older tuner models listed, and only when the device class is
        /// TUNER.
        /// </summary>
        public bool IsOldTuner()
        {
            // Both checks are needed. An old tuner model that arrived over USB has its device
            // class changed to QMOD by ConstructName, so this returns false for it.
            return (m_device == DeviceType.TUNER &&
                ((m_model == ModelType.ATSC_4) ||
                (m_model == ModelType.ATSC_SDI_4) ||
                (m_model == ModelType.ATSCPLUS1) ||
                (m_model == ModelType.ATSCPLUSSDI) ||
                (m_model == ModelType.ATSC_SDI_4_ASI)));
        }

        /// <summary>
        /// Returns true for an empty list.
        /// </summary>
        public static bool AllLookupsDone(List<UnitInfo> unitList)
        {
            // A null list throws NullReferenceException from the foreach. The loop stops at the
            // first unit still waiting, so later units are not read.
            foreach (UnitInfo ui in unitList)
            {
                if (ui.LookupDone == false)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion // Public Methods
    }

    #endregion // UnitInfo Class

}
