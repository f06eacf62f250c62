using System;
using System.Collections.Generic;
using System.IO;

namespace NorteRex
{
    /// <summary>
    /// The baud rates the serial search tries, one rate a line in APP_DATA\baudrates.txt. With no
    /// rate saved it starts from 9600 (the SerialThread default) and 115200 (the units' console
    /// rate, UpdateThread's bootargs).
    /// </summary>
    public class BaudRates
    {
        private List<int> m_rates = new List<int>();
        private string m_path;

        public BaudRates()
        {
            m_path = Path.Combine(TkDir.GetAppDataDirectory(), TkDir.BAUD_RATES_FILE);
            try
            {
                foreach (string line in File.ReadAllLines(m_path))
                {
                    int rate;
                    if (Int32.TryParse(line, out rate))
                        m_rates.Add(rate);
                }
            }
            catch (IOException)
            {
            }
            if (m_rates.Count == 0)
            {
                m_rates.AddRange(new int[] { 9600, 115200 });
            }
        }

        public int[] CurrentArray()
        {
            return m_rates.ToArray();
        }

        public void Add(int rate)
        {
            if (!m_rates.Contains(rate))
                m_rates.Add(rate);
        }

        public void Remove(int rate)
        {
            m_rates.Remove(rate);
        }

        public bool Write()
        {
            try
            {
                File.WriteAllLines(m_path, m_rates.ConvertAll(rate => rate.ToString()));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
