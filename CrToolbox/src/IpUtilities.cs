/*
 * Validates, reformats and orders dotted IPv4 address strings; each method turns any parse failure
 * into a neutral result (false, an empty string or 0) instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;

namespace NorteRex
{
    public static class IpUtilities
    {
        public static bool IsValidAddress(string ipAddr)
        {
            try
            {
                if (string.IsNullOrEmpty(ipAddr))
                    return false;
                
                // Exactly four parts are required, so "1.2.3" fails; int.Parse throws on empty or
                // non-numeric parts, and the catch turns that into false.
                string[] octets = ipAddr.Split(new string[] { "." }, StringSplitOptions.None);
                if (octets.Length != 4)
                    return false;

                if (ipAddr.EndsWith("."))
                    return false;

                foreach (string octet in octets)
                {
                    int tmp = int.Parse(octet);
                    if (tmp < 0 || tmp > 255)
                        return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string AddressFixZeros(string ipAddr, bool addZeros)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                if (string.IsNullOrEmpty(ipAddr))
                    return string.Empty;

                // Same four-part check as IsValidAddress, but octets are not range-checked here.
                string[] octets = ipAddr.Split(new string[] { "." }, StringSplitOptions.None);
                if ((octets.Length != 4) || (ipAddr.EndsWith(".")))
                    return string.Empty;

                for (int i = 0; i < octets.Length; i++)
                {
                    int tmp = int.Parse(octets[i]);

                    if ((tmp < 100) && (addZeros))
                        sb.Append(tmp.ToString("D3"));
                    else
                        sb.Append(tmp.ToString());

                    if (i < (octets.Length - 1))
                        sb.Append(".");
                }
            }
            catch (Exception)
            {
                // Discards any partially built text so a failure returns an empty string.
                sb.Clear();
            }
            return sb.ToString();
        }

        public static int CompareAddresses(string ip1, string ip2)
        {
            int result = 0;
            try
            {
                IPAddress addr1 = IPAddress.Parse(ip1);
                IPAddress addr2 = IPAddress.Parse(ip2);
                byte[] bytes1 = addr1.GetAddressBytes();
                byte[] bytes2 = addr2.GetAddressBytes();

                for (int i = 0; i < bytes1.Length; i++)
                {
                    if (bytes1[i] < bytes2[i])
                    {
                        result = -1;
                        break;
                    }
                    else if (bytes1[i] > bytes2[i])
                    {
                        result = 1;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return result;
        }
    }
}
