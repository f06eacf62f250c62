using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace NorteRex
{
    public class QipdChannel
    {
        /// <summary>
        /// Positions 0 to 5 of the fields in the order ToChString writes them; MAX is the field
        /// count, six.
        /// </summary>
        public const int TCP_MODE = 0;
        public const int IP_ADDRESS = 1;
        public const int PORT = 2;
        public const int PROGRAM = 3;
        public const int CHANNEL = 4;
        public const int CH_NAME = 5;
        public const int MAX = 6;

        private string m_tcpMode = string.Empty;
        private string m_ipAddress = string.Empty;
        private string m_port = string.Empty;
        private string m_program = string.Empty;
        private string m_channel = string.Empty;
        private string m_chName = string.Empty;

        /* properties */

        public string TcpMode
        {
            get { return m_tcpMode; }
            set { m_tcpMode = value; }
        }

        public string IpAddress
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }

        public string Port
        {
            get { return m_port; }
            set { m_port = value; }
        }

        public string Program
        {
            get { return m_program; }
            set { m_program = value; }
        }

        public string Channel
        {
            get { return m_channel; }
            set { m_channel = value; }
        }

        public string ChName
        {
            get { return m_chName; }
            set { m_chName = value; }
        }

        public QipdChannel()
        {}

        public void Clear()
        {
            m_tcpMode   = string.Empty;
            m_ipAddress = string.Empty;
            m_port = string.Empty;
            m_program = string.Empty;
            m_channel = string.Empty;
            m_chName  = string.Empty;
        }

        /// <summary>
        /// Fills the fields from a standard line and returns true; a line starting with '#' or not
        /// matching the pattern returns false. For a line with mode udp, port 1234, program 1,
        /// channel 2.1 and name News, the fields become UDP, 1234, 1, 2-1 and News. The line must
        /// not be empty, since its first character is read.
        /// </summary>
        public bool ParseStandard(string line)
        {
            Clear();

            if (line[0] == '#')
                return false;

            // Every field after the port is introduced by a space and a colon, and the name group
            // also takes spaces, so a name with spaces is kept whole.
            Match m = Regex.Match(line, @"(\S+)://@([\d|\u002E]+):(\d+) :(\d+) :([\d|\u002E]+) :([\S|\u0020]+)");
            if (m.Success)
            {
                Group g;

                g = m.Groups[1];
                // Upper case matches the UDP and RTP values ParseVarious sets; ToChString lowers
                // it again.
                m_tcpMode = g.Captures[0].Value.ToUpper();
                g = m.Groups[2];
                m_ipAddress = IpUtilities.AddressFixZeros(g.Captures[0].Value, false);
                g = m.Groups[3];
                m_port = g.Captures[0].Value;
                g = m.Groups[4];
                m_program = g.Captures[0].Value;
                g = m.Groups[5];
                // The '-' form is what the map's SortAscending splits into major and minor
                // numbers.
                m_channel = g.Captures[0].Value.Replace('.', '-');
                g = m.Groups[6];
                m_chName = g.Captures[0].Value;

                return true;
            }
            else
                return false;
        }

        /* no ://, address first */
        public bool ParseVarious(string line)
        {
            Clear();

            if (line[0] == '#')
                return false;

            // A name that contains ':' keeps only its part before the first ':'. Anything after
            // the fifth field is ignored, and a line with fewer fields is not a channel.
            string[] items = line.Split(new string[] { ":" }, StringSplitOptions.None);
            if (items.Length < 5)
                return false;

            // Item 0 must name the mode: UDP if it contains a u in either case, otherwise RTP if
            // it contains an r, and any other item rejects the line.
            int itemIndex = 0;

            // Peek first item.
            { 
                // get item
                string item = items[itemIndex].Trim();
                // check for empty
                if (string.IsNullOrEmpty(item))
                    return false;
                // check for TCP Mode ('u' = UDP or 'r' = RTP)
                if (item.Contains("U") || item.Contains("u"))
                    m_tcpMode = "UDP";
                else if (item.Contains("R") || item.Contains("r"))
                    m_tcpMode = "RTP";
                else
                    return false;
                // remove everything before IP address. 
                for (int j = 0; j < item.Length; ++j)
                {
                    // Cuts the item at its first digit, so u@ followed by the address leaves just
                    // the address; an item with no digit stays whole and then fails the address
                    // check.
                    if (char.IsNumber(item[j]))
                    {
                        item = item.Substring(j);
                        break;
                    }
                }

                // check for address
                if (!string.IsNullOrEmpty(item) && IpUtilities.IsValidAddress(item))
                {
                    m_ipAddress = IpUtilities.AddressFixZeros(item, false);
                }
                else
                {
                    // Try next item; the fields then run one further.
                    itemIndex++;
                    // With the address in the second item the name sits in the sixth, so at least
                    // six items are needed.
                    if (items.Length < 6)
                        return false;
                    item = items[itemIndex].Trim();
                    item = item.TrimStart(new char[] { '/', '@' });

                    // check for address
                    if (!string.IsNullOrEmpty(item) && IpUtilities.IsValidAddress(item))
                    {
                        m_ipAddress = IpUtilities.AddressFixZeros(item, false);
                    }
                    else
                    {
                        return false;
                    }
                }

            }

            // itemIndex now points at the address item, so the next four items are port, program,
            // channel and name; port and program are kept as text with no numeric check.
            itemIndex++;
            {
                // Port
                string item = items[itemIndex].Trim();
                m_port = item;
            }

            itemIndex++;
            {
                // Program
                string item = items[itemIndex].Trim();
                m_program = item;
            }

            itemIndex++;
            {
                // Channel
                string item = items[itemIndex].Trim();
                m_channel = item.Replace(".", "-");
            }

            itemIndex++;
            {
                // Channel Name
                string item = items[itemIndex].Trim();
                m_chName = item;
            }

            return true;
        }

        /// <summary>
        /// Writes the standard shape that ParseStandard reads, with the mode in lower case and '.'
        /// back in the channel number.
        /// </summary>
        public string ToChString()
        {
            return string.Format("{0}://@{1}:{2} :{3} :{4} :{5}",
                m_tcpMode.ToLower(),
                IpUtilities.AddressFixZeros(m_ipAddress, true),
                m_port,
                m_program,
                m_channel.Replace('-', '.'),
                m_chName);
        }
    }
}
