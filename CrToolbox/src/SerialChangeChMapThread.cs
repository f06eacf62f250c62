/*
 * Applies one add, modify or delete of a channel to a unit's channel map over the serial port,
 * then tells the unit to store the map. Delete and modify first send ">DC=" with a channel number.
 * Modify and add then send ">AC=" with the channel's string form. Every path that gets past these
 * steps ends with ">WC". Each step writes, waits and reads whatever has arrived; an empty reply or
 * one containing "Fail" sets the error flag, closes the port and stops. The in-memory ChannelMap
 * changes only after the unit accepts the matching command.
 */
using System;
using System.Linq;

namespace NorteRex
{
    public class SerialChangeChMapThread : SerialThread
    {
        private string m_cmd = string.Empty;
        private string m_op = string.Empty;
        private string m_response = string.Empty;
        /// <summary>
        /// The channel carrying the requested values. For modify, it is added after the map entry
        /// that FindQipdCh matches to it has been deleted; for delete, its own Channel number is
        /// sent and it is removed from the map.
        /// </summary>
        private QipdChannel m_qCh;

        public SerialChangeChMapThread(UnitInfo unitInfo, QipdChannel qCh, string op)
            : base(unitInfo.PortName, unitInfo.BaudRate, unitInfo, SerialSequence.CHANGE_CH_MAP)
        {
            m_qCh = qCh;
            m_op = op;
        }

        // Essentially same as sending ch map, but with >DC and >AC commands with single channels.
        protected override void DoSequence()
        {
            if (!CreatePort())
            {
                m_errFlag = true;
            }
            else if (OpenPort())
            {
                QipdChannelMap qMap = m_unitInfo.ChannelMap;
                // qCh is the existing map entry found for m_qCh, or null. Only the modify path
                // depends on it, since delete sends and removes m_qCh directly.
                QipdChannel qCh = qMap.FindQipdCh(m_qCh);

                if (m_op != "add")
                {
                    if (qCh != null && m_op == "modify")
                    {
                        // Delete and then add updated channel.
                        m_cmd = ">DC=" + qCh.Channel;
                    }
                    else if (m_op == "delete")
                    {
                        // Delete original QIP-D channel.
                        m_cmd = ">DC=" + m_qCh.Channel;
                    }
                    else
                    {
                        // An unknown op, or "modify" of a channel not in the map, fails before
                        // anything is written.
                        m_errFlag = true;
                        ClosePort();
                        return;
                    }
                    WriteLine(m_cmd);
                    // WriteLine already waits 100 ms, so each reply gets about 150 ms to arrive
                    // before ReadExisting takes whatever is buffered.
                    System.Threading.Thread.Sleep(50);
                    m_response = ReadExisting();

                    if (string.IsNullOrEmpty(m_response) || m_response.Contains("Fail"))
                    {
                        m_errFlag = true;
                        ClosePort();
                        return;
                    }
                    else
                    {
                        if (m_op == "modify")
                        {
                            qMap.DeleteQipdCh(qCh);
                        }
                        else if (m_op == "delete")
                        {
                            qMap.DeleteQipdCh(m_qCh);
                        }
                    }
                }

                // Add skips the block above. Modify reaches here only after its delete succeeded,
                // so the old entry is gone from the map before the new one is added.
                if (m_op == "add" || m_op == "modify")
                {
                    m_cmd = ">AC=" + m_qCh.ToChString();
                    WriteLine(m_cmd);
                    System.Threading.Thread.Sleep(50);
                    m_response = ReadExisting();

                    if (string.IsNullOrEmpty(m_response) || m_response.Contains("Fail"))
                    {
                        m_errFlag = true;
                        ClosePort();
                        return;
                    }
                    else
                    {
                        qMap.AddQipdCh(m_qCh);
                    }
                }

                m_cmd = ">WC";
                WriteLine(m_cmd);
                System.Threading.Thread.Sleep(50);
                m_response = ReadExisting();
                // Writing the map is checked like the other steps. A failure here comes after the
                // local map is already changed.
                if (string.IsNullOrEmpty(m_response) || m_response.Contains("Fail"))
                {
                    m_errFlag = true;
                    ClosePort();
                    return;
                }
                ClosePort();
            }
            else
            {
                m_errFlag = true;
            }
        }
    }
}
