/*
 * Runs the audio FPGA step of a unit update as three shell stages driven through the shared update
 * thread. Every command goes through m_updateTh.SendWaitForReply or SendVerifyReply, and a null
 * reply counts as failure. On failure, a method logs, sets m_updateTh.ErrFlag and returns false,
 * so the error state lives on the thread object rather than here. CopyToNand writes /dev/shm/file1
 * and /dev/shm/file2, which TftpFiles fills, so on a given unit it has to follow TftpFiles.
 * Progress goes to TkForm.IncProgressBarUpdate: up to two steps in UpdateNeeded, two in TftpFiles
 * and one in CopyToNand.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace NorteRex
{
    /// <summary>
    /// Updates the audio FPGA. Picks an SDI, HDMI or YPB matrix from the unit model, compares the
    /// version reported by functest -x 5, then flashes the matrix and a flasher image into mtd6.
    /// m_fpgaType set in UpdateNeeded is read by TftpFiles, so UpdateNeeded must run first on the
    /// same instance.
    /// </summary>
    public class FpgaSegment : UpdateSegment
    {

        #region Private Variables

        /// <summary>
        /// TftpFiles compares this by exact text. Any value other than "SDI" or "YPB", including
        /// the empty string, makes it fetch the HDMI matrix.
        /// </summary>
        private string m_fpgaType = string.Empty;

        #endregion // Private Variables

        #region Constructors

        /// <summary>
        /// The base receives the segment kind, the shared update thread, the label "Audio FPGA" and
        /// the log. This class adds no setup of its own.
        /// </summary>
        public FpgaSegment(UpdateThread updateThread, UpdateLog log)
            : base(SegmentType.UPDATE_FPGA, updateThread, "Audio FPGA", log)
        {
        }

        #endregion // Constructors

        #region Public Methods

        public override bool UpdateNeeded()
        {
            m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", starting.");
            string qmodDir = TkForm.GetDir(DirType.QMOD_PACK);
            // Each local file name is a prefix, the configured version and .dat; with
            // VersionAFPGAsdi set to 12 this gives SDI_MATRIX_12.dat in the QMOD pack directory.
            // TftpFiles has the unit request the same names over TFTP, so both places must build
            // them the same way.
            string fileSdi = Path.Combine(qmodDir, "SDI_MATRIX_" + TkForm.QmodConfig.VersionAFPGAsdi + ".dat");
            string fileHdmi = Path.Combine(qmodDir, "HDMI_MATRIX_" + TkForm.QmodConfig.VersionAFPGAhdmi + ".dat");
            string fileYpb = Path.Combine(qmodDir, "YPB_MATRIX_" + TkForm.QmodConfig.VersionAFPGAypb + ".dat");
            // All three matrix files must be present locally, whatever the model, or the segment
            // fails before touching the unit.
            if (!File.Exists(fileSdi) || !File.Exists(fileHdmi) || !File.Exists(fileYpb))
            {
                m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", Matrix files not found.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            // Any model not listed here, such as the tuners, DXL or QIPD, is an error for this
            // segment.
            switch (m_updateTh.CurrentUnitInfo.Model)
            {
                case ModelType.SDI1_5:
                case ModelType.SDI2:
                case ModelType.SDI_HDMI:
                case ModelType.QIP_SDI2:
                case ModelType.QIP_SDI_HDMI:
                    m_fpgaType = "SDI";
                    break;
                case ModelType.HDMI1_5:
                case ModelType.HDMI2:
                case ModelType.HDMI_RGB:
                // QIP_HDMI_RGB uses the HDMI matrix, the same as the other HDMI models in this
                // group.
                case ModelType.QIP_HDMI_RGB:
                case ModelType.QIP_HDMI2:
                    m_fpgaType = "HDMI";
                    break;
                case ModelType.YPB2:
                case ModelType.QIP_YPB2:
                    m_fpgaType = "YPB";
                    break;
                default:
                    m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", Unable to find model.");
                    m_updateTh.ErrFlag = true;
                    return false;
            }
            // These three commands must run in this order in one shell. cd moves the shell to
            // /mnt/cr, sourcing export_path.sh with the dot command keeps its settings in that
            // shell, and functest.out is then started by a path relative to /mnt/cr. Each command
            // waits for the cr# prompt, and a null reply stops the segment before the next command
            // is sent.
            string reply = m_updateTh.SendWaitForReply("cd /mnt/cr", "cr#", true, 1, 2);
            if (reply == null)
            {
                m_updateTh.ErrFlag = true;
                m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", Error changing directory.");
                return false;
            }
            reply = m_updateTh.SendWaitForReply(". ./export_path.sh", "cr#", true, 1, 2);
            if (reply == null)
            {
                m_updateTh.ErrFlag = true;
                m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", Error exporting path.");
                return false;
            }
            // The reply string itself is not inspected. The checks below search the terminal's
            // received text with Term.SearchInput instead, where a null result means the text was
            // not found.
            reply = m_updateTh.SendWaitForReply("./functest.out -x 5", "cr#", true, 5, 2);
            if (reply == null)
            {
                m_updateTh.ErrFlag = true;
                m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", Error calling functest.out.");
                return false;
            }
            TkForm.IncProgressBarUpdate(1);
            if (m_fpgaType == "HDMI")
            {
                // The expected text is the configured version, a space and the family tag, so
                // version 12 must appear as "12 HDMI2". If that text is absent, an update is
                // flagged rather than an error.
                if (m_updateTh.Term.SearchInput(
                    TkForm.QmodConfig.VersionAFPGAhdmi + " HDMI2", true) == null)
                {
                    m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", " +
                        "Audio FPGA update required, HDMI2.");
                    m_needsUpdate = true;
                }
                else
                {
                    m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", " +
                        "Audio FPGA version verified, HDMI2.");
                }
            }
            else if (m_fpgaType == "YPB")
            {
                if (m_updateTh.Term.SearchInput(
                    TkForm.QmodConfig.VersionAFPGAypb + " YPB2", true) == null)
                {
                    m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", " +
                        "Audio FPGA update required, YPB2.");
                    m_needsUpdate = true;
                }
                else
                {
                    m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", " +
                        "Audio FPGA version verified, YPB2.");
                }
            }
            else if (m_fpgaType == "SDI")
            {
                // An SDI version is compared only when the output contains "SDI2". If that text is
                // absent, no update is flagged and no error is raised.
                if (m_updateTh.Term.SearchInput("SDI2", true) != null)
                {
                    // The search text is the SDI version plus " SDI2", so a unit that reports SDI2
                    // with any other version is flagged for update.
                    if (m_updateTh.Term.SearchInput(
                        TkForm.QmodConfig.VersionAFPGAsdi + " SDI2", true) == null)
                    {
                        m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", " +
                            "Audio FPGA update required, SDI2.");
                        m_needsUpdate = true;
                    }
                    else
                    {
                        m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", " +
                            "Audio FPGA version verified, SDI2.");
                    }
                }
            }
            else
            {
                m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", " +
                    "Unknown audio FPGA error detected.");
                m_updateTh.ErrFlag = true;
            }
            TkForm.IncProgressBarUpdate(1);
            m_updateLog.Add("FpgaSegment.UpdateNeeded()" + ", ending.");
            // True means an update is flagged. False comes both from an up-to-date unit and from
            // the early error returns, so ErrFlag is what tells them apart.
            return m_needsUpdate;
        }

        /// <summary>
        /// Fetches the flasher image to /dev/shm/file2 and the matrix for m_fpgaType to
        /// /dev/shm/file1. CopyToNand expects exactly these two paths.
        /// </summary>
        public override bool TftpFiles()
        {
            m_updateLog.Add("FpgaSegment.TftpFiles()" + ", starting.");
            // The unit runs the tftp client: -g fetches, -r names the file on the server at
            // LocalAddr, and -l names where it is stored on the unit. The flasher name is fixed
            // and carries no configured version, unlike the matrix names. The prompt awaited here
            // is # rather than cr#.
            string reply = m_updateTh.SendWaitForReply(
                "tftp -g -r AFFlasherHCID_8118df88.bin -l /dev/shm/file2 " +
                m_updateTh.LocalAddr.ToString(), "#", true, 5, 2);
            // This progress step is counted even when the transfer failed, because it comes before
            // the null check.
            TkForm.IncProgressBarUpdate(1);
            if (reply == null)
            {
                m_updateLog.Add("FpgaSegment.TftpFiles()" + ", error transferring flasher file.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            // Whichever branch runs, the matrix lands at /dev/shm/file1, so CopyToNand can use one
            // fixed path.
            if (m_fpgaType == "SDI")
            {
                reply = m_updateTh.SendWaitForReply(
                    "tftp -g -r SDI_MATRIX_" + TkForm.QmodConfig.VersionAFPGAsdi + ".dat" +
                    " -l /dev/shm/file1 " + m_updateTh.LocalAddr.ToString(), 
                    "#", true, 5, 2);
            }
            else if (m_fpgaType == "YPB")
            {
                reply = m_updateTh.SendWaitForReply(
                    "tftp -g -r YPB_MATRIX_" + TkForm.QmodConfig.VersionAFPGAypb + ".dat" +
                    " -l /dev/shm/file1 " + m_updateTh.LocalAddr.ToString(), 
                    "#", true, 5, 2);
            }
            else
            {
                reply = m_updateTh.SendWaitForReply(
                    "tftp -g -r HDMI_MATRIX_" + TkForm.QmodConfig.VersionAFPGAhdmi + ".dat" +
                    " -l /dev/shm/file1 " + m_updateTh.LocalAddr.ToString(), 
                    "#", true, 5, 2);
            }
            TkForm.IncProgressBarUpdate(1);
            if (reply == null)
            {
                m_updateLog.Add("FpgaSegment.TftpFiles()" + ", error transferring matrix file.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            m_updateLog.Add("FpgaSegment.TftpFiles()" +
                ", flasher and matrix transferred successfully. Ending.");
            return true;
        }

        /// <summary>
        /// Erases 3 blocks of mtd6 starting at 0, then writes the matrix at offset 0 and the
        /// flasher at 0x40000. The erase must come first, because NAND only writes to erased
        /// blocks.
        /// </summary>
        public override bool CopyToNand()
        {
            m_updateLog.Add("FpgaSegment.CopyToNand()" + ", starting.");
            // If the erase reply is null, no nandwrite is attempted.
            string reply = m_updateTh.SendWaitForReply(
                "flash_erase /dev/mtd6 0 3", "#", true, 5, 2);
            if (reply == null)
            {
                m_updateLog.Add("FpgaSegment.CopyToNand()" + ", flash_erase of mtd6 failed.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            // SendVerifyReply is given "error" as its check text. A reply that contains "denied"
            // is also treated as a failure.
            reply = m_updateTh.SendVerifyReply(
                "nandwrite -p -s 0 /dev/mtd6 /dev/shm/file1", "error", true, 5, 2);
            if ((reply != null) && (reply.IndexOf("denied") >= 0))
            {
                reply = null;
            }
            if (reply == null)
            {
                m_updateLog.Add("FpgaSegment.CopyToNand()" + ", nandwrite of matrix error.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            // 0x40000 is 262144 bytes, so a matrix written at 0 must be shorter than 256 KiB, or
            // this write would land over its tail. The flasher is written only after the matrix
            // write passed its check.
            reply = m_updateTh.SendVerifyReply(
                "nandwrite -p -s 0x40000 /dev/mtd6 /dev/shm/file2", "error", true, 5, 2);
            if ((reply != null) && (reply.IndexOf("denied") >= 0))
            {
                reply = null;
            }
            // A single progress step covers the erase and both writes, and it is counted before
            // the flasher result is checked.
            TkForm.IncProgressBarUpdate(1);
            if (reply == null)
            {
                m_updateLog.Add("FpgaSegment.CopyToNand()" + ", nandwrite of flasher file error.");
                m_updateTh.ErrFlag = true;
                return false;
            }
            m_updateLog.Add("FpgaSegment.CopyToNand()" +
                ", copying of flasher and matrix successful. Ending.");
            return true;
        }

        #endregion // Public Methods

    }
}
