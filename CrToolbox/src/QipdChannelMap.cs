/*
 * Keeps an ordered list of channel entries and moves it between text, a file and a six-column list
 * view. Read and ReadFromFile parse each line with ParseStandard, fall back to ParseVarious and
 * drop lines neither accepts; WriteToFile writes each entry back with ToChString, one per line.
 * FillListView and ExtractListView use the same column order, Channel first, then name, program,
 * mode, address and port, so a view filled by one can be read back by the other. Entries are
 * matched by Channel text alone, and AddQipdCh keeps the list sorted by the major-minor channel
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace NorteRex
{
    public class QipdChannelMap
    {
        private string m_filePath = string.Empty;
        private List<QipdChannel> m_channels;

        /* properties */
        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        public int Count
        {
            get
            {
                if (m_channels == null)
                    return 0;
                else
                    return m_channels.Count;
            }
        }

        /* methods */

        public QipdChannelMap()
        {
            m_channels = new List<QipdChannel>();
        }

        /// <summary>
        /// Returns null for an index at or past the end instead of throwing.
        /// </summary>
        public QipdChannel GetChannel(int index)
        {
            if (m_channels.Count > index)
                return m_channels[index];
            else
                return null;
        }

        /// <summary>
        /// Replaces the whole list. Lines are split only on CR LF, empty lines are skipped, and
        /// lines are parsed untrimmed, unlike ReadFromFile.
        /// </summary>
        public void Read(string mapStr)
        {
            m_channels.Clear();
            if (!string.IsNullOrEmpty(mapStr))
            {
                string[] lines = mapStr.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < lines.Length; ++i)
                {
                    QipdChannel ch = new QipdChannel();
                    // Entries keep their text order here; only AddQipdCh sorts.
                    if (ch.ParseStandard(lines[i]) || ch.ParseVarious(lines[i]))
                    {
                        m_channels.Add(ch);
                    }
                }
            }
        }

        public void FillListView(ListView listViewChMap)
        {
            listViewChMap.Items.Clear();

            if (m_channels.Count == 0) return;

            for (int i = 0; i < m_channels.Count; ++i )
            {
                QipdChannel ch = m_channels[i];
                // The item's image index is its position, and Tag holds a reference to the channel
                // object itself.
                ListViewItem lvi = new ListViewItem(ch.Channel, i);
                lvi.Tag = ch;
                lvi.SubItems.Add(ch.ChName);
                lvi.SubItems.Add(ch.Program);
                lvi.SubItems.Add(ch.TcpMode);
                lvi.SubItems.Add(ch.IpAddress);
                lvi.SubItems.Add(ch.Port);
                listViewChMap.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Rebuilds the list from the rows, reading sub-items 1 to 5 in the order FillListView
        /// added them, so each row needs all five. New channel objects are made; objects held in
        /// item tags are not reused.
        /// </summary>
        public void ExtractListView(ListView listViewChMap)
        {
            m_channels.Clear();

            for (int i = 0; i < listViewChMap.Items.Count; ++i )
            {
                QipdChannel ch = new QipdChannel();

                ListViewItem lvi = listViewChMap.Items[i];
                ch.Channel = lvi.Text;
                ch.ChName = lvi.SubItems[1].Text;
                ch.Program = lvi.SubItems[2].Text;
                ch.TcpMode = lvi.SubItems[3].Text;
                ch.IpAddress = lvi.SubItems[4].Text;
                ch.Port = lvi.SubItems[5].Text;

                m_channels.Add(ch);
            }
        }

        /// <summary>
        /// Overwrites the file at FilePath. Returns false with no path, with an empty list (the
        /// file is then left untouched), or when writing throws; the exception itself is discarded.
        /// </summary>
        public bool WriteToFile()
        {
            if (string.IsNullOrEmpty(m_filePath))
                return false;

            if (m_channels.Count == 0)
            {
                return false;
            }

            bool success = false;

            try
            {
                using (StreamWriter sw = new StreamWriter(m_filePath))
                {
                    foreach (QipdChannel ch in m_channels)
                    {
                        string line = ch.ToChString();
                        sw.WriteLine(line);
                    }
                    success = true;
                }
            }
            catch (Exception)
            {
            }

            return success;
        }

        /// <summary>
        /// Clears the list before checking the file, so a missing file leaves the map empty and
        /// returns false. True means the file was read to its end, even if no line parsed.
        /// </summary>
        public bool ReadFromFile()
        {
            if (string.IsNullOrEmpty(m_filePath))
                return false;

            m_channels.Clear();
            bool success = false;

            if (File.Exists(m_filePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(m_filePath))
                    {
                        string line = sr.ReadLine();
                        while (line != null)
                        {
                            line = line.Trim();
                            if (!string.IsNullOrEmpty(line))
                            {
                                QipdChannel ch = new QipdChannel();
                                if (ch.ParseStandard(line) || ch.ParseVarious(line))
                                {
                                    m_channels.Add(ch);
                                }
                            }
                            line = sr.ReadLine();
                        }
                        success = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return success;

        }

        /// <summary>
        /// Returns the first entry whose Channel text equals qCh.Channel; other fields are not
        /// compared, and the stored entry is returned rather than qCh.
        /// </summary>
        public QipdChannel FindQipdCh(QipdChannel qCh)
        {
            foreach(QipdChannel ch in m_channels)
            {
                if (ch.Channel == qCh.Channel)
                    return ch;
            }
            return null;
        }

        /// <summary>
        /// Adds without a duplicate check and re-sorts the whole list on every call.
        /// </summary>
        public void AddQipdCh(QipdChannel qCh)
        {
            m_channels.Add(qCh);

            // sort the list
            m_channels.Sort(SortAscending);
        }

        /// <summary>
        /// Removes only the first entry with the same Channel text and reports whether one was
        /// found.
        /// </summary>
        public bool DeleteQipdCh(QipdChannel qCh)
        {
            for (int i = 0; i < m_channels.Count; ++i)
            {
                if (m_channels[i].Channel == qCh.Channel)
                {
                    m_channels.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Orders major-minor channels numerically, so 5-2 comes before 5-10 and 4-9 before 5-1. If
        /// either Channel has no '-', the pair counts as equal; parts after a second '-' are
        /// ignored, and the first two parts must each parse as an int.
        /// </summary>
        public static int SortAscending(QipdChannel ch1, QipdChannel ch2)
        {
            string[] ss1 = ch1.Channel.Split(new string[] {"-"}, StringSplitOptions.None);
            string[] ss2 = ch2.Channel.Split(new string[] { "-" }, StringSplitOptions.None);
            if ((ss1.Length < 2) || (ss2.Length < 2))
                return 0;

            int[] int1 = new int[2]{int.Parse(ss1[0]), int.Parse(ss1[1])};
            int[] int2 = new int[2] { int.Parse(ss2[0]), int.Parse(ss2[1]) };

            if (int1[0] == int2[0])
            {
                if (int1[1] == int2[1])
                    return 0;
                else if (int1[1] > int2[1])
                    return 1;
                else
                    return -1;
            }
            else if (int1[0] > int2[0])
                return 1;
            else
                return -1;
        }
    }
}
