using System;

namespace NorteRex
{
    /// <summary>
    /// Holds the definition of <see cref="System.EventArgs"/> used by the <see cref="System.ComponentModel.BackgroundWorker"/> for progress changed notification
    /// </summary>
    public class ThreadResult
    {
        #region private data
        /// <summary>
        /// Store the current sequence of terminal commands that has been executed
        /// </summary>
        private TermSequence m_termSeq;

        /// <summary>
        /// Store the current sequence of commands executed on a serial port
        /// </summary>
        private SerialSequence m_serialSeq;

        /// <summary>
        /// Store the current sequenec of commands executed through UDP
        /// </summary>
        private UdpSequence m_udpSeq;

        /// <summary>
        /// Indicates whether errors were encountered while executing the sequence of commands
        /// </summary>
        private bool m_errFlag;

        /// <summary>
        /// Stores information about current UUT
        /// </summary>
        private UnitInfo m_unitInfo;
        #endregion private data

        #region public accessor properties

        /// <summary>
        /// Read only property reflecting the current sequence of terminal commands that has been executed
        /// </summary>
        public TermSequence TermSequence
        {
            get { return m_termSeq; }
        }

        /// <summary>
        /// Read only property reflecting the current sequence of commands executed on a serial port
        /// </summary>
        public SerialSequence SerialSequence
        {
            get { return m_serialSeq; }
        }

        /// <summary>
        /// Read only property reflecting the current sequence of commands executed through UDP
        /// </summary>
        public UdpSequence UdpSequence
        {
            get { return m_udpSeq; }
        }

        /// <summary>
        /// Input accessor and mutator for pass/fail flag
        /// </summary>
        public bool ErrFlag
        {
            // This flag is writable after construction so that a UDP result, which has no errFlag
            // parameter, can still report failure.
            get { return m_errFlag; }
            set { m_errFlag = value; }
        }

        /// <summary>
        /// Input accessor and mutator for UUT information
        /// </summary>
        public UnitInfo CurrentUnitInfo
        {
            // This is settable because the UDP constructor takes no unit info.
            get { return m_unitInfo; }
            set { m_unitInfo = value; }
        }
        #endregion public accessor properties


        #region public accessor methods
        /// <summary>
        /// Constructor that initializes private members for //**TELNET**\\ Sequences//
        /// </summary>
        /// <param name="seq">Sequence of //**TELNET**\\ commands executed</param>
        /// <param name="uInfo">Populated unit info instance with current UUT information</param>
        /// <param name="errFlag">Flag to indicate whether errors were encountered</param>
        public ThreadResult(
            TermSequence seq,
            UnitInfo uInfo, 
            bool errFlag)
        {
            // Only the terminal sequence is set here, so SerialSequence and UdpSequence stay null
            // for this result and readers must check which one is populated.
            this.m_termSeq = seq;
            this.m_errFlag = errFlag;
            this.m_unitInfo = uInfo;
        } // End ThreadResult Constructor

        /// <summary>
        /// Constructor that initializes private members for //**SERIAL**\\ Sequences//
        /// </summary>
        /// <param name="seq">Sequence of //**SERIAL**\\ commands executed</param>
        /// <param name="uInfo">Populated unit info instance with current UUT information</param>
        /// <param name="errFlag">Flag to indicate whether errors were encountered</param>
        public ThreadResult(
            SerialSequence seq,
            UnitInfo uInfo, 
            bool errFlag)
        {
            // Only the serial sequence is set here, so TermSequence and UdpSequence stay null for
            // this result.
            this.m_serialSeq = seq;
            this.m_errFlag = errFlag;
            this.m_unitInfo = uInfo;
        } // End ThreadResult Constructor

        /// <summary>
        /// Constructor that initializes private members for //**UDP**\\ Sequences//
        /// </summary>
        /// <param name="seq">Sequence of //**UDP**\\ commands executed</param>
        public ThreadResult(UdpSequence seq)
        {
            // This constructor sets only the UDP sequence. ErrFlag stays false and CurrentUnitInfo
            // stays null until the setters assign them, and the terminal and serial sequences stay
            // null.
            this.m_udpSeq = seq;
        } // End ThreadResult Constructor

        #endregion public accessor methods
    }
}
