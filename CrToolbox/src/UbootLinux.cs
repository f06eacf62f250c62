/*
 * Updates the encoder's U-Boot and kernel images through its shell, each in the UpdateNeeded,
 * TftpFiles, CopyToNand order. UbootSegment.UpdateNeeded reads HW_REV to class the encoder as
 * "enc", "g", "m" or "???" and keeps that in a static field, which selects the version strings and
 * file names taken from QmodConfig. KernelSegment reads the same value through EncoderModel, so
 * the U-Boot check has to run first. Files are fetched into /dev/shm by tftp, checked against the
 * local file's size, and then written with flash_erase and nandwrite to fixed offsets on /dev/mtd6
 * or /dev/mtd3.
 */
using System;
using System.IO;
using System.Drawing;

namespace NorteRex
{
	#region UBoot U-Boot Segments
	/// <summary>
	/// Update Segment for Uboot operations.
	/// </summary>
	public class UbootSegment : UpdateSegment
	{
		/// <summary>
		/// Being static, this value is shared by every UbootSegment instance and by KernelSegment;
		/// it stays empty until UpdateNeeded first runs, and later calls overwrite it.
		/// </summary>
		static string m_encoderModel = string.Empty;
		public static string EncoderModel
		{
			get { return m_encoderModel; }
		}

		public UbootSegment(UpdateThread updateThread, UpdateLog log)
			: base(SegmentType.UPDATE_UBOOT, updateThread, "U-Boot Image", log)
		{
		}

		/// <summary>
		/// Determines if new uboot img is needed.
		/// </summary>
		public override bool UpdateNeeded()
		{
			m_updateLog.Add("UbootSegment.UpdateNeeded(), starting.");

			string reply = null;

			// "m" is the fallback for a defined HW_REV that matches none of the codes below; an
			// undefined HW_REV gives "???".
			m_encoderModel = "m";
			reply = m_updateTh.SendVerifyReply("fw_printenv HW_REV", "not defined",
				true, 2, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_encoderModel = "???";
				// With "???" none of the version queries below runs and reply keeps "invalid",
				// which is non-null, so no U-Boot update is marked.
				reply = "invalid";
				m_updateLog.Add("UbootSegment.UpdateNeeded(), HW_REV u-boot var not defined.");
			}
			else
			{
				// InputToString returns the whole fw_printenv output, which is flattened to one
				// line for the log and for the substring tests.
				reply = m_updateTh.Term.InputToString();
				reply = reply.Replace("\r\n", " ");
				m_updateLog.Add("UbootSegment.UpdateNeeded(), " + reply + "\r\n");
				if(reply.Contains("E0") || reply.Contains("E1") || reply.Contains("F0"))
				{
					m_encoderModel = "enc";
				}
				else if(reply.Contains("G0") || 
						reply.Contains("G1"))
				{
					m_encoderModel = "g";
				}
			}

			if(m_encoderModel == "g")
			{
				// The version is read after the first "v". For "v2.5.4" this gives 2.5.4, which
				// 2.5.6 exceeds, so a "g" unit returns without an update. With no "v", IndexOf
				// gives -1 and the whole string is parsed.
				int vIdx = TkForm.QmodConfig.VersionUbiFS.IndexOf("v");
				TriPartVersion qmodAppVersion =
					new TriPartVersion(TkForm.QmodConfig.VersionUbiFS.Substring(vIdx + 1));
				TriPartVersion appVersionReqd =
					new TriPartVersion("2.5.6");
				if(appVersionReqd.GreaterThan(qmodAppVersion))
				{
					m_updateLog.Add("UbootSegment.UpdateNeeded(), encoder model 'G' cannot use u-boot "
						+ "from this QMOD version. Update using " 
						+ "2.5.6 or above.\r\n");
					TkForm.IncProgressBarUpdate(1);
					return m_needsUpdate;
				}
			}

			// Each model waits, with 2 retries, for its own expected version in the output of
			// fw_printenv ver; a null reply means that version was not seen.
			if(m_encoderModel == "m")
			{
				reply = m_updateTh.SendWaitForReply("fw_printenv ver", TkForm.QmodConfig.VersionUbootM,
					true, 2, 2);
			}
			else if(m_encoderModel == "enc")
			{
				reply = m_updateTh.SendWaitForReply("fw_printenv ver", TkForm.QmodConfig.VersionUboot,
					true, 2, 2);
			}
			else if(m_encoderModel =="g")
			{
				reply = m_updateTh.SendWaitForReply("fw_printenv ver",
					TkForm.QmodConfig.VersionUbootMG, true, 2, 2);
			}

			m_updateLog.Add("UbootSegment.UpdateNeeded(), m_encoderModel=" + m_encoderModel);

			// A file name of "none" blocks the update whatever the version reply was.
			if(TkForm.QmodConfig.FilenameUboot != "none")
			{
				if(reply == null)
				{
					m_needsUpdate = true;
				}
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("UbootSegment.UpdateNeeded(), ending.");
			return m_needsUpdate;
		}

        /// <summary>
        /// Copy update files to encoder's RAM
        /// </summary>
        public override bool TftpFiles()
		{
			m_updateLog.Add("UbootSegment.TftpFiles(), starting.");
			// Skips the transfer when UpdateNeeded found nothing to do.
			if(!m_needsUpdate)
			{
				return true;
			}

			string reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT);
            if (reply == null)
            {
				m_updateLog.Add("UbootSegment.TftpFiles(), Error changing folders.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			m_updateLog.Add("UbootSegment.TftpFiles(), Updating u-boot image.");
			// enc takes FilenameUboot, g takes FilenameUbootMG, and any other model takes
			// FilenameUbootM.
			if (m_encoderModel == "enc")
			{
				reply = m_updateTh.SendWaitForReply("tftp -g -r " + TkForm.QmodConfig.FilenameUboot + " "
					+ m_updateTh.LocalAddr.ToString(), "shm#", true, 20, TermComm.RETRY_CT);
			}
			else if (m_encoderModel == "g")
			{
				reply = m_updateTh.SendWaitForReply("tftp -g -r " + TkForm.QmodConfig.FilenameUbootMG + " "
					+ m_updateTh.LocalAddr.ToString(), "shm#", true, 20, TermComm.RETRY_CT);
			}
			else
			{
				reply = m_updateTh.SendWaitForReply("tftp -g -r " + TkForm.QmodConfig.FilenameUbootM + " "
					+ m_updateTh.LocalAddr.ToString(), "shm#", true, 20, TermComm.RETRY_CT);
			}

			if (reply == null)
			{
				m_updateTh.ErrFlag = true;
				m_updateLog.Add("UbootSegment.TftpFiles(), Error transferring files.");
				return false;
			}

            TkForm.IncProgressBarUpdate(1);

            m_updateLog.Add("UbootSegment.TftpFiles(), U-boot image copied.");

            // ls -l must list the transferred file name; the same listing is then searched for the
            // local file's byte length.
            if (m_encoderModel == "enc")
            {
                reply = m_updateTh.SendWaitForReply("ls -l", TkForm.QmodConfig.FilenameUboot,
					true, 1, TermComm.RETRY_CT);
            }
            else if (m_encoderModel == "g")
            {
                reply = m_updateTh.SendWaitForReply("ls -l", TkForm.QmodConfig.FilenameUbootMG,
					true, 1, TermComm.RETRY_CT);
            }
            else
            {
                reply = m_updateTh.SendWaitForReply("ls -l", TkForm.QmodConfig.FilenameUbootM,
					true, 1, TermComm.RETRY_CT);
            }
            if (reply == null)
			{
				m_updateLog.Add("UbootSegment.TftpFiles(), U-boot file missing.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			FileInfo fi = null;
			if (m_encoderModel == "m")
			{
				fi = new FileInfo(Path.Combine(TkForm.GetDir(DirType.QMOD_PACK),
					TkForm.QmodConfig.FilenameUbootM));
			}
			else if (m_encoderModel == "g")
			{
				fi = new FileInfo(Path.Combine(TkForm.GetDir(DirType.QMOD_PACK),
					TkForm.QmodConfig.FilenameUbootMG));
			}
			else
			{
				fi = new FileInfo(Path.Combine(TkForm.GetDir(DirType.QMOD_PACK),
					TkForm.QmodConfig.FilenameUboot));
			}
			long dwSize = fi.Length;

            reply = m_updateTh.Term.SearchInput(dwSize.ToString(), true);
			if(reply == null)
			{
				m_updateLog.Add("UbootSegment.TftpFiles(), File not found.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("UbootSegment.TftpFiles(), U-boot image verified.");
			return true;
		}

        /// <summary>
        /// Write image into nand.
        /// </summary>
        public override bool CopyToNand()
		{
			m_updateLog.Add("UbootSegment.CopyToNand(), starting.");
			string reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("UbootSegment.CopyToNand(), Error changing folders.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			// Erases 2 eraseblocks of /dev/mtd6 from offset 0x60000, the offset that nandwrite
			// writes to below.
			reply = m_updateTh.SendWaitForReply("flash_erase /dev/mtd6 0x60000 2",
				"shm#", true, 5, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("UbootSegment.CopyToNand(), flash_erase error.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			string fname = "/dev/shm/";
			if (m_encoderModel == "enc")
			{
				fname += TkForm.QmodConfig.FilenameUboot;
			}
			else if(m_encoderModel == "g")
			{
				fname += TkForm.QmodConfig.FilenameUbootMG;
			}
			else
			{
				fname += TkForm.QmodConfig.FilenameUbootM;
			}

			TkForm.IncProgressBarUpdate(1);

			// -p pads the image to whole pages, and -s 0x60000 starts the write at the erased
			// region.
			string replyStr = string.Format("nandwrite -p -s 0x60000 /dev/mtd6 {0}", fname);
            reply = m_updateTh.SendVerifyReply(replyStr, "error", true, 5, TermComm.RETRY_CT);
			// Output containing "denied" also counts as failure, on top of the "error" text passed
			// to SendVerifyReply.
			if(reply != null)
			{
				if(reply.IndexOf("denied") >= 0)
				{
					reply = null;
				}
			}
			m_updateLog.Add("UbootSegment.CopyToNand(), ending.");

			if(reply == null)
			{
				m_updateLog.Add("UbootSegment.CopyToNand(), nandwrite error.");
				m_updateTh.ErrFlag = true;
				return false;
			}
			return true;
		}
	}
	#endregion

	#region Kernel Segments
	/// <summary>
	/// KernelSegment - Update Segment for kernel operations.
	/// </summary>
	public class KernelSegment : UpdateSegment
	{
		public KernelSegment(UpdateThread updateThread, UpdateLog log)
			: base(SegmentType.UPDATE_KERNEL, updateThread, "Kernel Image", log)
		{
		}

		/// <summary>
		/// Determines if kernel img update is needed.
		/// </summary>
		public override bool UpdateNeeded()
		{
			m_updateLog.Add("KernelSegment.UpdateNeeded(), starting.");
			string reply = null;
			// Uses the same 2.5.6 minimum as UbootSegment, and relies on EncoderModel already
			// being set by UbootSegment.UpdateNeeded.
			if(UbootSegment.EncoderModel == "g")
			{
				int vIdx = TkForm.QmodConfig.VersionUbiFS.IndexOf("v");
				TriPartVersion qmodAppVersion =
					new TriPartVersion(TkForm.QmodConfig.VersionUbiFS.Substring(vIdx + 1));
				TriPartVersion appVersionReqd =
					new TriPartVersion("2.5.6");
				if(appVersionReqd.GreaterThan(qmodAppVersion))
				{
					m_updateLog.Add("KernelSegment.UpdateNeeded(), encoder model 'G' cannot use kernel "
						+ "from this QMOD version. Update using " 
						+ "2.5.6 or above.\r\n");
					TkForm.IncProgressBarUpdate(1);
					return m_needsUpdate;
				}
			}

			// The wait result is replaced; the decision uses the whole terminal output from
			// InputToString.
			reply = m_updateTh.SendWaitForReply("uname -r", "#", true, 2, TermComm.RETRY_CT);
			reply = m_updateTh.Term.InputToString();
			reply = reply.Replace("\r\n", " ");
			m_updateLog.Add("KernelSegment.UpdateNeeded(), uname -r " + reply + "\r\n");

			// "g" units need VersionKernel in the uname output; other models also accept "160210k"
			// as current.
			if (UbootSegment.EncoderModel == "g" && !reply.Contains(TkForm.QmodConfig.VersionKernel))
			{
				m_needsUpdate = true;
			}
			else if (UbootSegment.EncoderModel != "g" && !reply.Contains("160210k") && !reply.Contains(TkForm.QmodConfig.VersionKernel))
			{
				m_needsUpdate = true;
			}
			else
			{
				m_updateLog.Add("KernelSegment.UpdateNeeded(), Kernel OK.");
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("KernelSegment.UpdateNeeded(), ending.");
			return m_needsUpdate;
		}

        /// <summary>
        /// Copies kernel image into encoder ram.
        /// </summary>
        public override bool TftpFiles()
		{
			m_updateLog.Add("KernelSegment.TftpFiles(), starting.");

			string reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("KernelSegment.TftpFiles(), Error changing folders.");
				m_updateTh.ErrFlag = true;
				return false;
			}

            string replyStr = "tftp -g -r " + TkForm.QmodConfig.FilenameKernel + " " + m_updateTh.LocalAddr.ToString();
            // Output containing "tftp:" is treated as a failed transfer.
            reply = m_updateTh.SendVerifyReply(replyStr, "tftp:", true, 30, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("KernelSegment.TftpFiles(), Error transferring file.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("KernelSegment.TftpFiles(), Kernel image copied.");
            reply = m_updateTh.SendVerifyReply("ls -l " + TkForm.QmodConfig.FilenameKernel, "ls:", true, 2, TermComm.RETRY_CT);
            if (reply == null)
			{
				m_updateLog.Add("KernelSegment.TftpFiles(), File missing.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			FileInfo fi = new FileInfo(Path.Combine(TkForm.GetDir(DirType.QMOD_PACK),
				TkForm.QmodConfig.FilenameKernel));
			long dwSize = fi.Length;

            // The ls -l output must contain the local file's byte length; a 2,500,000-byte kernel
            // file needs "2500000" in the listing.
            reply = m_updateTh.Term.SearchInput(dwSize.ToString(), true);

			TkForm.IncProgressBarUpdate(1);

			if(reply == null)
			{
				m_updateLog.Add("KernelSegment.TftpFiles(), error in size check for kernel file.");
                m_updateTh.ErrFlag = true;
				return false;
			}

			m_updateLog.Add("KernelSegment.TftpFiles(), Kernel image verfied.");
			m_updateLog.Add("KernelSegment.TftpFiles(), ending.");

			return true;
		}

        /// <summary>
        /// Write image into nand.
        /// </summary>
        public override bool CopyToNand()
		{
			m_updateLog.Add("KernelSegment.CopyToNand(), starting.");
			string reply = null;
			// OrigKernelLoc selects the region of /dev/mtd3: HI erases 17 eraseblocks from
			// 0x220000, anything else erases 17 from 0. nandwrite below starts at the same offset.
			if(m_updateTh.OrigKernelLoc == MemoryLoc.HI)
			{
				reply = m_updateTh.SendWaitForReply("flash_erase /dev/mtd3 0x220000 17",
					"#", true, 5, TermComm.RETRY_CT);
				m_updateLog.Add("KernelSegment.CopyToNand(), High mem erased.");
			}
			else
			{
				reply = m_updateTh.SendWaitForReply("flash_erase /dev/mtd3 0x000000 17",
					"#", true, 5, TermComm.RETRY_CT);
				m_updateLog.Add("KernelSegment.CopyToNand(), Low mem erased.");
			}

			if(reply == null)
			{
				m_updateLog.Add("KernelSegment.CopyToNand(), flash_erase error.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			TkForm.IncProgressBarUpdate(1);

			if(m_updateTh.OrigKernelLoc == MemoryLoc.HI)
			{
				// FilenameKernel is a relative path, so this relies on the shell still being in
				// /dev/shm, where TftpFiles left it; CopyToNand never changes directory itself.
				reply = m_updateTh.SendVerifyReply("nandwrite -p -s 0x220000 "
					+ "/dev/mtd3 " + TkForm.QmodConfig.FilenameKernel, "error", true, 5, TermComm.RETRY_CT);
				if(reply != null)
				{
					if(reply.IndexOf("denied") >= 0)
					{
						m_updateLog.Add("KernelSegment.CopyToNand(), nandwrite access denied.");
						reply = null;
					}
				}

				if(reply != null)
				{
					m_updateLog.Add("KernelSegment.CopyToNand(), High mem written.");
				}
			}
			else
			{
				reply = m_updateTh.SendVerifyReply("nandwrite -p -s 0x000000 "
					+ "/dev/mtd3 " + TkForm.QmodConfig.FilenameKernel, "error", true, 5, TermComm.RETRY_CT);
				if(reply != null)
				{
					if(reply.IndexOf("denied") >= 0)
					{
						m_updateLog.Add("KernelSegment.CopyToNand(), nandwrite access denied.");
						reply = null;
					}
				}

				if(reply != null)
				{
					m_updateLog.Add("KernelSegment.CopyToNand, Low mem written.");
				}
			}

			TkForm.IncProgressBarUpdate(1);

			if(reply == null)
			{
				m_updateLog.Add("KernelSegment.CopyToNand(), nandwrite error.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			m_updateLog.Add("KernelSegment.CopyToNand(), ending.");
			return true;
		}
	}
	#endregion
}
