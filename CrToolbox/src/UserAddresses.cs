/*
 * Keeps the user's list of device addresses, each an IP address paired with a model name. The list
 * is loaded from and saved to a text file in the app data directory, one "address model" line per
 * entry. The constructor loads the file before building PingTool, and the ping and unit queries
 * are passed straight through to that tool. Add and Remove change the list and rewrite the file.
 * The combo-box helpers keep a ComboBox's items in the same order as the list, so a list index can
 * serve as a combo index. Entries are identified by IP address alone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace NorteRex
{
    /**********************************************************
    * UserAddresses
    **********************************************************/
    public class UserAddresses
    {
        /// <summary>
        /// Entries are unique by IpAddressStr, because Read, Add and AddToComboBox each look for an
        /// existing address before adding one.
        /// </summary>
        private List<UserAddress> m_userList;
    
        /// <summary>
        /// Returns the list object itself, so callers see changes from Add, Remove and Read.
        /// </summary>
        public List<UserAddress> UserList
        {
            get { return m_userList; }
        }

        private PingTool m_pingTool;


        /**********************************************************
        * Constructor 
        **********************************************************/ 
        public UserAddresses()
		{
            m_userList = new List<UserAddress>();
            // Read runs before PingTool is built so the tool is given the loaded entries. Its
            // return value is ignored, so a missing or unreadable file just gives an empty list.
            Read();
            m_pingTool = new PingTool(m_userList);
		}

        /*-----------------------------------------
         * Method: PingAddresses
         *-----------------------------------------*/
        public bool PingAddresses()
        {
            // The ping work and its result are handled by PingTool; PingFinished and UnitList read
            // that tool's state afterwards.
            return (m_pingTool.PingUserAddresses());
        }    


        /*-----------------------------------------
         * Method: UnitList
         *-----------------------------------------*/
        public List<UnitInfo> UnitList()
        {
            return m_pingTool.UnitList;
        }    

        /*-----------------------------------------
         * Method: GetUnitInfo
         *-----------------------------------------*/
        public List<UnitInfo> GetUnitInfo()
        {
            return m_pingTool.GetUnitInfo();
        }    

        /*-----------------------------------------
         * Method: PingFinished
         *-----------------------------------------*/
        public bool PingFinished()
        {
            return m_pingTool.PingFinished;
        }
		

        /*-----------------------------------------
         * Method: GetPath
         * Description: Get path to user address list file
         *-----------------------------------------*/
        private string GetPath()
        {
            return Path.Combine(TkDir.GetAppDataDirectory(), TkDir.USER_ADDRESSES);
        }

        
        /*--------------------------------------------------
         * Read:
         * Description:
         * Read address list from file
         *--------------------------------------------------*/       
        public bool Read()
        {
            // Clearing first makes Read a full reload rather than a merge with the current
            // entries.
            m_userList.Clear();
            bool success = true;
            StreamReader sr = null;
            bool write = false;

            try
            {
                string path = GetPath();
                // Opening a file that does not exist throws FileNotFoundException, which is an
                // IOException, so that case ends in the catch below with false and an empty list.
                sr = new StreamReader(path);

                if (!File.Exists(path))
                {
                    success = false;
                }
                else
                {
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string ipAddr = string.Empty;  
                        string device = string.Empty;

                        ParseOtherLine(line, out ipAddr, out device);
                        if (ipAddr == "IPAddress")     // QMOD-DL list resource is named "IPAddress"
                        {
                            ipAddr = device;
                            device = string.Empty;
                        }

                        // An address with no model is stored as a QIP-D entry and marks the file
                        // for rewriting. On the next read that line arrives in "address model"
                        // form and takes the branch below.
                        if (!string.IsNullOrEmpty(ipAddr) && string.IsNullOrEmpty(device))
                        {
                            // Try to fix 04, etc, to get 4
                            ipAddr = CheckIpAddress(ipAddr);
                            if (!string.IsNullOrEmpty(ipAddr))
                            {
                                // Check for duplicate, only IP Address is checked 
                                if (!m_userList.Exists(delegate(UserAddress x) { return (x.IpAddressStr.CompareTo(ipAddr) == 0); }))
                                {
                                    UserAddress userAddr = new UserAddress(ipAddr, CrModel.ModelToStr(ModelType.QIPD));
                                    m_userList.Add(userAddr);
                                    write = true;
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(ipAddr))
                        {
                            if (!string.IsNullOrEmpty(device))
                            {
                                // Try to fix 04, etc, to get 4
                                ipAddr = CheckIpAddress(ipAddr);

                                // Check for duplicate, only IP Address is checked
                                if (CrModel.StrToModel(device) != ModelType.INVALID || device == "DX")
                                {
                                    if (!string.IsNullOrEmpty(ipAddr))
                                    {
                                        // When two lines share an address the earlier line wins.
                                        // Entries keep file order, because Read does not sort.
                                        if (!m_userList.Exists(delegate(UserAddress x) { return (x.IpAddressStr.CompareTo(ipAddr) == 0); }))
                                        {
                                            UserAddress userAddr = new UserAddress(ipAddr, device);
                                            m_userList.Add(userAddr);
                                        }
                                    }
                                }
                            }
                        }
                    } // while ((line = sr.ReadLine()) != null)

                    sr.Close();
                    sr = null;
                }
            }
            catch (IOException)
            {
                success = false;
                if (sr != null)
                {
                    sr.Close();
                }
            }

            // Write reopens the same file, so it runs only after the reader has been closed on
            // either path.
            if (write)
            {
                Write();
            }
            
            return success;
        }

        
        /*--------------------------------------------------
         * Write
         * Write address list to file
         *--------------------------------------------------*/
        public bool Write()
        {
            bool success = true;
            StreamWriter sw = null;

            try
            {
                string path = GetPath();
                // A StreamWriter built from a path alone overwrites the file, so every Write saves
                // the whole list. The line format is the one ParseOtherLine and Read expect.
                sw = new StreamWriter(path);

                // The do-while(false) body runs exactly once.
                do
                {
                    foreach (UserAddress userAddr in m_userList)
                    {
                        sw.WriteLine(userAddr.IpAddressStr + " " + userAddr.ModelName);
                    }
                }
                while (false);

                sw.Close();
                sw = null;
            }
            catch (IOException)
            {
                success = false;
                if (sw != null)
                {
                    sw.Close();
                }
            }

            return success;
        }


        /*--------------------------------------------------
         * Add 
         * Add a new address
         * 
         *--------------------------------------------------*/
        public void Add(string line)
        {
            string ipAddr = string.Empty;
            string device = string.Empty;

            ParseOtherLine(line, out ipAddr, out device);

            // A new address is appended, the list is re-sorted by address and the file is
            // rewritten. For an address already present only its model is replaced in memory, and
            // Write is not called on that path.
            int index = FindIpAddressIndex(ipAddr);
            if (index < 0)
            {
                UserAddress userAddr = new UserAddress(ipAddr, device);
                m_userList.Add(userAddr);
                m_userList.Sort(SortAscending);
                Write();
            }
            else
            {
                m_userList[index].SetModelInfo(device);
            }
        }


        /*--------------------------------------------------
         * SortAscending
         * 
         *--------------------------------------------------*/
        private static int SortAscending(UserAddress uAddr1, UserAddress uAddr2)
        {
            // An entry with an empty address compares equal to any other entry, so its place after
            // sorting is not fixed.
            if (string.IsNullOrEmpty(uAddr1.IpAddressStr) || string.IsNullOrEmpty(uAddr2.IpAddressStr))
            {
                return 0;
            }

            return IpUtilities.CompareAddresses(uAddr1.IpAddressStr, uAddr2.IpAddressStr);
        }


        /*--------------------------------------------------
         * Remove
         * Remove an address
         *--------------------------------------------------*/
        public bool Remove(string ipAddr)
        {
            // Only the first entry with the address is removed, and the file is rewritten only
            // when something was removed.
            int index = FindIpAddressIndex(ipAddr);
            if (index >= 0)
            {
                m_userList.RemoveAt(index);
                Write();
                return true;
            }

            return false;
        }


        /*--------------------------------------------------
         * FindIpAddressIndex 
         * Find IP Address index
         *--------------------------------------------------*/
        private int FindIpAddressIndex(string ipAddr)
        {
            return m_userList.FindIndex(delegate(UserAddress x) { return (x.IpAddressStr.CompareTo(ipAddr) == 0); });
        }


        /*--------------------------------------------------
         * FillComboBox
         * Fill ComboBox item from address list
         *--------------------------------------------------*/
        public void FillComboBox(ComboBox cb)
        {
            // Items use the same "address model" text and order as the list, which lets
            // AddToComboBox and RemoveFromComboBox use list indexes as combo indexes.
            cb.Items.Clear();

            for (int i = 0; i < m_userList.Count; i++)
            {
                cb.Items.Add(m_userList[i].IpAddressStr + " " + m_userList[i].ModelName);
            }

            if (cb.Items.Count > 0)
            {
                // The first entry is selected whenever the list is not empty; an empty list leaves
                // nothing selected.
                cb.SelectedIndex = 0;
            }
        }


        /*--------------------------------------------------
         * AddToComboBox
         * 
         *--------------------------------------------------*/
        public void AddToComboBox(ComboBox cb, string otherLine)
        {
            try
            {
                string ipAddr = string.Empty;
                string device = string.Empty;

                ParseOtherLine(otherLine, out ipAddr, out device);

                // Both an address and a model are required here; unlike Read, a bare address is
                // not accepted.
                if (string.IsNullOrEmpty(ipAddr) || string.IsNullOrEmpty(device))
                {
                    return;
                }

                ipAddr = CheckIpAddress(ipAddr.Trim());
                if (CrModel.StrToModel(device) != ModelType.INVALID || device == "DX")
                {
                    if (!string.IsNullOrEmpty(ipAddr))
                    {
                        // Add receives the checked address rather than the raw text, so its
                        // duplicate lookup uses the same form as the stored entries.
                        Add(ipAddr + " " + device);
                        FillComboBox(cb);
                        int index = FindIpAddressIndex(ipAddr);
                        if (index > -1)
                        {
                            // The combo was just refilled from the list, so the list index of the
                            // address is also its combo index.
                            cb.SelectedIndex = index;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /*--------------------------------------------------
         * RemoveFromCombobBox
         * Removed selected IP Address from ComboBox list
         *--------------------------------------------------*/
        public void RemoveFromComboBox(ComboBox cb)
        {
            if (cb.SelectedIndex < 0)
            {
                return;
            }

            try
            {
                // The selected text is parsed back into address and model, and the address alone
                // identifies the entry.
                string otherLine = (string)cb.Items[cb.SelectedIndex];
                string ipAddr = string.Empty;
                string device = string.Empty;

                ParseOtherLine(otherLine, out ipAddr, out device);

                // The position is taken before removal so the selection can stay in the same
                // place. For example, removing item 2 of 3 leaves 2 items and the index is clamped
                // to 1. When the list becomes empty the index becomes -1, which clears the
                // selection.
                int index = FindIpAddressIndex(ipAddr);
                if (Remove(ipAddr))
                {
                    FillComboBox(cb);

                    if (index >= cb.Items.Count)
                    {
                        index = cb.Items.Count - 1;
                    }

                    cb.SelectedIndex = index;
                }
            }
            catch
            {
            }
        }


        /*--------------------------------------------------
         * CheckIpAddress
         * Return valid ip address
         *--------------------------------------------------*/
        private string CheckIpAddress(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return string.Empty;
            }

            string ipAddr = string.Empty;
            line = line.Trim();

            int space = line.IndexOf(" ");
            if (space >= 0)
            {
                line = line.Substring(0, space);
            }

            // Fix ip address format to resemble 123.456.7.8
            line = IpUtilities.AddressFixZeros(line, false);
            // An address that fails validation yields an empty string, which every caller treats
            // as a rejection.
            if (IpUtilities.IsValidAddress(line))
            {
                ipAddr = line;
            }

            return ipAddr;
        }
        

        /*--------------------------------------------------
         * ParseOtherLine
         * Input line format: "IP Address" + SPACE + "Key"(Model/Text)
         * Return: IP Address, Key
         *--------------------------------------------------*/
        public static void ParseOtherLine(string otherLine, out string ipAddr, out string device)
        {
            ipAddr = string.Empty;
            device = string.Empty;

            if (!string.IsNullOrEmpty(otherLine))
            {
                string trimmedLine = otherLine.Trim();
                int index = trimmedLine.IndexOf(' ');
                if (index > -1)
                {
                    ipAddr = trimmedLine.Substring(0, index);
                    device = trimmedLine.Substring(index + 1);
                }
                else
                {
                    ipAddr = trimmedLine;
                }
            }
        }
    } // class UserAddresses 


    /**********************************************************
    * UserAddress
    **********************************************************/
    public class UserAddress
    {
        /// <summary>
        /// Model, ModelName and Device are kept in step by SetModelInfo; setting one through its
        /// property does not update the others.
        /// </summary>
        private string m_ipAddressStr = string.Empty;
        private ModelType m_model;
        private string m_modelName = string.Empty;
        private DeviceType m_device;

        public string IpAddressStr
        {
            get { return m_ipAddressStr; }
            set { m_ipAddressStr = value; }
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

        /*-------------------------------------------------
         * Constructor
         *-------------------------------------------------*/
        public UserAddress(string ipAddr, string modelName)
        {
            m_ipAddressStr = ipAddr;
            SetModelInfo(modelName);
        }

        /*-------------------------------------------------
         * SetModelInfo 
         *-------------------------------------------------*/
        public void SetModelInfo(string modelName)
        {
            m_modelName = modelName;
            m_model = CrModel.StrToModel(modelName);

            // DX is checked by name before the model lookup, so it gets DeviceType.DX whatever
            // StrToModel returns for it.
            if (modelName == "DX")
            {
                m_device = DeviceType.DX;
            }
            else if (m_model != ModelType.INVALID)
            {
                switch (m_model)
                {
                    case ModelType.DXL:
                    case ModelType.IP_DXL:
                       m_device = DeviceType.DXL;
                       break;

                    case ModelType.ATSC_4:            
                    case ModelType.ATSC_SDI_4:    
                    case ModelType.ATSCPLUS1:         
                    case ModelType.ATSCPLUSSDI:       
                    case ModelType.ATSC_SDI_4I:
                    case ModelType.ATSC_4K:
                    case ModelType.ATSC_SDI_4I_ASI:
                    case ModelType.ATSC_MINI:
                        m_device = DeviceType.TUNER;
                        break;
                
                    case ModelType.QIPD:
                    case ModelType.QIPDVX: 
                        m_device = DeviceType.QIPD;
                        break;

                    case ModelType.IPSDI4I:
                        m_device = DeviceType.IPSDI4I;
                        break;

                    // Every other recognized model maps to QMOD.
                    default:
                        m_device = DeviceType.QMOD;
                        break;
                }
            }
            else
            {
                // An unrecognized name is still kept in ModelName, with Model set to INVALID.
                m_device = DeviceType.INVALID;
            }
        }
    }
}
