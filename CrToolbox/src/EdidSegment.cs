/*
 * Runs the VGA EDID update on an encoder through its shell. UpdateNeeded decides whether the
 * update applies. TftpFiles pulls vga_edid.out into /dev/shm from the host at LocalAddr.
 * CopyToNand runs that program and checks its output. Each step sends a command through
 * m_updateTh, waits for a prompt and logs to m_updateLog; when a command fails, the step sets
 * m_updateTh.ErrFlag and returns false. CopyToNand runs the file that TftpFiles made executable,
 * so TftpFiles has to succeed first.
 */
namespace NorteRex
{
	#region EDID Update Segment
	/// <summary>
	/// Update Segment for VGA EDID operations.
	/// </summary>
	public class EdidSegment : UpdateSegment
	{
		public EdidSegment(UpdateThread updateThread, UpdateLog log)
			: base(SegmentType.UPDATE_EDID, updateThread, "VGA EDID", log)
		{
		}

		/// <summary>
		/// Finds  out if the edid is needed for VGA models.
		/// </summary>
		public override bool UpdateNeeded()
		{
			m_updateLog.Add("EdidSegment.UpdateNeeded(), starting.");

			// Only HDMI1_5 and HDMI_RGB units go on; any other model returns false without setting
			// ErrFlag or moving the progress bar.
			if(m_updateTh.CurrentUnitInfo.Model != ModelType.HDMI1_5 &&
				m_updateTh.CurrentUnitInfo.Model != ModelType.HDMI_RGB)
			{
				m_updateLog.Add("EdidSegment.UpdateNeeded(), ending.");
				return false;
			}

			if(m_updateTh.SendWaitForReply("cd /mnt/cr", "cr#", true, 2, TermComm.RETRY_CT) == null)
			{
				m_updateLog.Add("EdidSegment.UpdateNeeded(), Error changing directory.");
				m_updateTh.ErrFlag = true;
				// A false return here signals an error only through ErrFlag, so a caller tells it
				// apart from "no update needed" by that flag.
				return false;
			}

			// The dot form sources export_path.sh into the current shell, so anything it exports
			// stays set for functest.out in the next step.
			if(m_updateTh.SendWaitForReply(". ./export_path.sh", "cr#", true, 1, TermComm.RETRY_CT) == null)
			{
				m_updateTh.ErrFlag = true;
				m_updateLog.Add("EdidSegment.UpdateNeeded(), error exporting path.");
				return false;
			}

			// A null reply is taken as functest.out missing, which marks an update. Otherwise the
			// terminal output is searched for VersionEDID, and a miss also marks an update.
			if(m_updateTh.SendVerifyReply("./functest.out -x 1", "not found",
				true, 3, TermComm.RETRY_CT) == null)
			{
				m_updateLog.Add("EdidSegment.UpdateNeeded(), VGA EDID update needed.");
				m_needsUpdate = true;
			}
			else
			{
				// We have a file, check its version
				m_updateTh.Term.SearchInput(TkForm.QmodConfig.VersionEDID, true);
				if(m_updateTh.Term.SearchInput(TkForm.QmodConfig.VersionEDID, true) == null)
				{
					m_updateLog.Add("EdidSegment.UpdateNeeded(), VGA EDID update needed.");
					m_needsUpdate = true;
				}
				else
				{
					m_updateLog.Add("EdidSegment.UpdateNeeded(), VGA EDID verified.");
				}
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("EdidSegment.UpdateNeeded(), ending.");
			return m_needsUpdate;
		}

        /// <summary>
        /// Copies file to encoder memory.
        /// </summary>
        public override bool TftpFiles()
		{
			m_updateLog.Add("EdidSegment.TftpFiles(), started.");

			if(m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT) == null)
			{
				m_updateLog.Add("EdidSegment.TftpFiles(), error changing directory.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			if(m_updateTh.SendWaitForReply("tftp -g -r "
				+ "vga_edid.out " + m_updateTh.LocalAddr.ToString(),
				"shm#", true, 25, TermComm.RETRY_CT) == null)
			{
				m_updateLog.Add("EdidSegment.TftpFiles(), Error doing tftp transfer.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			TkForm.IncProgressBarUpdate(1);

			// chmod 755 makes the file executable for CopyToNand, which runs ./vga_edid.out from
			// this same directory; output containing "chmod:" counts as failure.
			if(m_updateTh.SendVerifyReply("chmod 755 vga_edid.out", "chmod:",
				true, 2, TermComm.RETRY_CT) == null)
			{
				m_updateLog.Add("EdidSegment.TftpFiles(), Error doing chmod.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			m_updateLog.Add("EdidSegment.TftpFiles(), vga_edid.out transferred. Ending.");
			return true;
		}

        /// <summary>
        /// Updates EDID on the encoder.
        /// </summary>
        public override bool CopyToNand()
		{
			m_updateLog.Add("EdidSegment.CopyToNand(), starting.");

			if(m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT) == null)
			{
				m_updateLog.Add("EdidSegment.CopyToNand(), error changing directory.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			if(m_updateTh.SendWaitForReply("./vga_edid.out", "shm#", true, 30, TermComm.RETRY_CT) == null)
			{
				m_updateLog.Add("EdidSegment.CopyToNand(), Error running vga_edid.out.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			TkForm.IncProgressBarUpdate(1);

			// Either "success" or "verified" in the program's output counts as a pass; the update
			// fails only when both are absent.
			if(m_updateTh.Term.SearchInput("success", true) == null)
			{
				if(m_updateTh.Term.SearchInput("verified", true) == null)
				{
					m_updateLog.Add("EdidSegment.CopyToNand(), EDID update failed.");
					m_updateTh.ErrFlag = true;
					return false;
				}
				else
				{
					m_updateLog.Add("EdidSegment.CopyToNand(), EDID verified successfully. Ending.");
				}
			}
			else
			{
				m_updateLog.Add("EdidSegment.CopyToNand(), EDID updated successfully. Ending.");
			}

			return true;
		}
	}
	#endregion
}
