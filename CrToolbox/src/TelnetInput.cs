using System;
using System.Text;

namespace NorteRex
{
    /// <summary>
    /// A class used for receiving and using input from a telnet session
    /// </summary>
    public class TelnetInput
    {
        /// <summary>
        /// Private constant value for the size of the input buffer
        /// used in receiving input from a telnet session
        /// </summary>
        private const int INBUF_SIZE = 51200;       //50KB

        /// <summary>
        /// Byte array that contains the input received from a telnet session
        /// </summary>
        private byte[] m_inputBuf;

        /// <summary>
        /// The length of the populated portion of the input array
        /// </summary>
        private int m_bufPtr;

        /// <summary>
        /// Initializes a TelnetInput object
        /// </summary>
        public TelnetInput()
        {
            // The buffer is allocated once at a fixed 51200 bytes and never grows.
            m_inputBuf = new byte[INBUF_SIZE];
        }

        /// <summary>
        /// Removes all data from the input buffer
        /// </summary>
        public void ResetInput()
        {
            // Only the length is rewound. Old bytes stay in the array but are ignored, since
            // readers copy just the first m_bufPtr bytes.
            m_bufPtr = 0;
        }

        /// <summary>
        /// Writes a single byte into the input buffer
        /// </summary>
        /// <param name="writeByte">Byte to add to the input</param>
        /// <returns>True if the write was successful</returns>
        public bool WriteByte(byte writeByte)
        {
            // When the buffer is full, the write position wraps to zero and everything received so
            // far is discarded. For example, after 51201 bytes the buffer holds only the last
            // byte.
            if (m_bufPtr == INBUF_SIZE)         //reset the buffer if about to overwrite
            {
                m_bufPtr = 0;
            }

            // Stores at the current length, then grows the length by one.
            m_inputBuf[m_bufPtr++] = writeByte;

            // Always succeeds, so the failure branch in WriteBytes is never taken because of this
            // call.
            return true;
        }

        /// <summary>
        /// Find the last carriage return at or before the current buffer position
        /// </summary>
        /// <returns>The index of the last CR character</returns>
        private int FindPreviousCr()
        {
            // The scan starts at m_bufPtr itself, the slot just past the written data, and walks
            // back to index 0.
            for (int ii = m_bufPtr; ii >= 0; ii--)
            {
                if (m_inputBuf[ii] == 0x0d)     //CR
                {
                    return ii;
                }
            }
            // Returns -1 when no CR (0x0d) is present in that range.
            return -1;                          //didn't find any CR
        }

        /// <summary>
        /// Writes a byte array into the input buffer
        /// </summary>
        /// <param name="writeBytes">Byte array to add to the input</param>
        /// <returns>True if the write was successful</returns>
        public bool WriteBytes(byte[] writeBytes)
        {
            // A null or empty array writes nothing and reports failure.
            if (writeBytes == null || writeBytes.Length < 1)
            {
                return false;
            }

            // Bytes go in one at a time, so a wrap can happen partway through an array and drop
            // its first part.
            for (int ii = 0; ii < writeBytes.Length; ii++)
            {
                if (!this.WriteByte(writeBytes[ii]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a string followed by a carriage return and newline to the input buffer
        /// </summary>
        /// <param name="s">The string to add to the buffer</param>
        /// <returns>True if writing was successful</returns>
        public bool WriteLine(string s)
        {
            if (s == null)
            {
                return false;
            }

            // Appends CR LF as the line terminator.
            return this.Write(s + "\r\n");
        }

        /// <summary>
        /// Adds a string to the input buffer
        /// </summary>
        /// <param name="s">The string to add to the buffer</param>
        /// <returns>True if writing was successful</returns>
        public bool Write(string s)
        {
            if (s == null)
            {
                return false;
            }

            // Encoding.ASCII turns any character outside 0-127 into '?'.
            return WriteBytes(Encoding.ASCII.GetBytes(s));
        }

        /// <summary>
        /// Adds a character to the input buffer
        /// </summary>
        /// <param name="c">The character to add to the buffer</param>
        /// <returns>True if writing was successful</returns>
        public bool Write(char c)
        {
            // A single character goes through the same string path, so it is ASCII-encoded as
            // well.
            return Write(new string(c, 1));
        }

        /// <summary>
        /// Converts the current contents of the input buffer into a string
        /// </summary>
        /// <returns>The string containing the buffer contents</returns>
        public string InputToString()
        {
            return this.InputToString(false);
        }

        /// <summary>
        /// Converts the current contents of the input buffer into a string
        /// </summary>
        /// <param name="lowercase">True if the returned string should be lowercase</param>
        /// <returns>The string containing the buffer contents</returns>
        public string InputToString(bool lowercase)
        {
            // Copies only the populated part of the buffer, so stale bytes after a reset are never
            // decoded.
            byte[] temp = new byte[m_bufPtr];
            Array.Copy(m_inputBuf, 0, temp, 0, m_bufPtr);

            // Bytes are decoded as UTF-8. ASCII written here round-trips unchanged, while invalid
            // sequences become replacement characters.
            string s = Encoding.UTF8.GetString(temp);
            if (lowercase)                      //make it lowercase if defined
            {
                // ToLower uses the current culture.
                s = s.ToLower();
            }

            return s;
        }

        /// <summary>
        /// Searches in the input buffer for a target string
        /// </summary>
        /// <param name="findString">String to find in the input</param>
        /// <param name="caseSensitive">True if case is significant in the search</param>
        /// <returns>The found string</returns>
        public string SearchInput(string findString, bool caseSensitive)
        {
            // Null or empty targets return null without looking at the buffer.
            if (findString == null || findString.Length < 1)
            {
                return null;        //not a valid string to search for
            }

            try
            {
                // When case-insensitive, both the input and the target are lowered. The returned
                // value is then the lowered target, not the text as it appeared; for example,
                // "Welcome" comes back as "welcome".
                string input = caseSensitive ? this.InputToString() :
                    this.InputToString(true);

                //if target string not found then return null
                if (caseSensitive ? input.IndexOf(findString) < 0 :
                    input.IndexOf(findString.ToLower()) < 0)
                {
                    return null;
                }

                //return the actual target string found
                if (caseSensitive)
                {
                    return findString;
                }
                else
                {
                    return findString.ToLower();
                }
            }
            catch
            {
                // Any exception during the search is reported the same as "not found".
                return null;
            }
        }

        /// <summary>
        /// A testing function used for viewing input buffer
        /// </summary>
        public void DebugInput()
        {
            for (int ii = 0; ii < m_bufPtr; ii++)
            {
                if (m_inputBuf[ii] >= 0x20)     //printable character
                {
                    char c = (char)m_inputBuf[ii];
                }
            }
        }
    }
}
