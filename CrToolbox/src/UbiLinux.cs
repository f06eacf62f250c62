/*
 * Updates the encoder's two UBI areas through its shell. UbiAuxSegment sets up the aux UBI on
 * /dev/mtd5 when /mnt/aux is not mounted from ubi1_0. UbiSegment rewrites one root UBI volume with
 * the image named by FilenameUbiFS. Each segment follows the UpdateNeeded, TftpFiles, CopyToNand
 * order and stages files in /dev/shm before writing them to flash. The root image is fetched by a
 * background tftp whose growing size is polled, and a failed transfer is retried once. Failures
 * are logged, set m_updateTh.ErrFlag and return false.
 */
using System;
using System.IO;

using System.Text.RegularExpressions;

namespace NorteRex
{
	#region UBI Segements
	/// <summary>
	/// UbiAuxSegment - Update Segment for UBI Aux operations.
	/// </summary>
	public class UbiAuxSegment : UpdateSegment
	{
		public UbiAuxSegment(UpdateThread updateThread, UpdateLog log)
			: base(SegmentType.UPDATE_UBI_AUX, updateThread, "UBI Aux Image", log)
		{
		}

		/// <summary>
		/// Determines if the ubi aux file system needs updated.
		/// </summary>
		public override bool UpdateNeeded()
		{
			m_updateLog.Add("UbiAuxSegment.UpdateNeeded(), starting.");
            // grep shows the mount line for /mnt/aux. If "ubi1_0" is not seen within 3 retries (3
            // here, not RETRY_CT), the aux volume is treated as not set up.
            if (m_updateTh.SendWaitForReply("mount|grep /mnt/aux", "ubi1_0", true, 2, 3) == null)
            {
				m_needsUpdate = true;
				m_updateLog.Add("UbiAuxSegment.UpdateNeeded(), Must setup aux_ubi.");
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("UbiAuxSegment.UpdateNeeded(), ending.");
			return m_needsUpdate;
		}

        /// <summary>
        /// Copy update files to encoder's RAM
        /// </summary>
        public override bool TftpFiles()
		{
			m_updateLog.Add("UbiAuxSegment.TftpFiles(), starting.");
			string reply = string.Empty;
			reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("UbiAuxSegment.TftpFiles(), error changing directory.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			// reply is reused to hold the command text before it is sent.
			reply = "tftp -g -r aux_ubi.img " + m_updateTh.LocalAddr.ToString();
            // A null result is treated as a failed transfer; the progress bar advances before the
            // check, so it moves on failure too.
            var file = m_updateTh.SendVerifyReply(reply, "tftp:", true, 20, TermComm.RETRY_CT);
            
            TkForm.IncProgressBarUpdate(1);
			if(file == null)
			{
				m_updateLog.Add("UbiAuxSegment.TftpFiles(), Error in aux_ubi transfer.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			m_updateLog.Add("UbiAuxSegment.TftpFiles(), ending.");
			return true;
		}

        /// <summary>
        /// Write image into nand.
        /// </summary>
        public override bool CopyToNand()
		{
			m_updateLog.Add("UbiAuxSegment.CopyToNand(), starting.");
			string reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("UbiAuxSegment.CopyToNand(), error changing directory.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			// Detaches UBI device 1, the one behind ubi1_0, so /dev/mtd5 is free to be erased and
			// reformatted.
			reply = m_updateTh.SendWaitForReply("ubidetach -d 1", "shm#", true, 10, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("UbiAuxSegment.CopyToNand(), Error in ubidetach.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			// Start offset 0 and count 0 make flash_erase clear the whole of /dev/mtd5.
			reply = m_updateTh.SendWaitForReply("flash_erase /dev/mtd5 0 0", "shm#", true, 10, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("UbiAuxSegment.CopyToNand(), Error in flash_erase.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			// -y skips ubiformat's confirmation prompt, -f writes aux_ubi.img from /dev/shm and -s
			// 2048 sets the sub-page size; output containing "error" counts as failure.
			reply = m_updateTh.SendVerifyReply("ubiformat -y /dev/mtd5 -f aux_ubi.img -s 2048",
				"error", true, 10, TermComm.RETRY_CT);
			m_updateTh.Term.InputToString();
			TkForm.IncProgressBarUpdate(1);
			if(reply == null)
			{
				m_updateLog.Add("UbiAuxSegment.CopyToNand(), Error in ubiformat.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			m_updateLog.Add("UbiAuxSegment.CopyToNand(), ending.");
			return true;
		}
	}
	
	
	/// <summary>
	/// UbiSegment - Update Segment for UBI operations.
	/// </summary>
	public class UbiSegment : UpdateSegment
	{
		public UbiSegment(UpdateThread updateThread, UpdateLog log)
			: base(SegmentType.UPDATE_UBI, updateThread, "UBI Image", log)
		{
		}

		/// <summary>
		/// Determines if UBI img update is needed.
		/// </summary>
		public override bool UpdateNeeded()
		{
			m_updateLog.Add("UbiSegment.UpdateNeeded(), starting.");

			// "none" means no image is configured, and this is reported as an error rather than as
			// "no update needed".
			if(TkForm.QmodConfig.FilenameUbiFS == "none")
			{
				m_updateLog.Add("UbiSegment.UpdateNeeded(), UBI file system not specified.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			// head -1 prints the first line of the encoder's version file. If VersionUbiFS is not
			// seen in the reply, the image is rewritten.
			if(m_updateTh.SendWaitForReply("head -1 /mnt/cr/qmod_version.txt",
				TkForm.QmodConfig.VersionUbiFS, true, 2, TermComm.RETRY_CT) == null)
			{
				m_needsUpdate = true;
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("UbiSegment.UpdateNeeded(), ending.");
			return m_needsUpdate;
		}

        /// <summary>
        /// Copies UBI image to encoder ram.
        /// </summary>
        public override bool TftpFiles()
		{
			m_updateLog.Add("UbiSegment.TftpFiles(), starting.");

			string reply = string.Empty;

			reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT);
			if (reply == null)
			{
				m_updateLog.Add("UbiSegment.TftpFiles(), error changing directory.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			TkForm.IncProgressBarUpdate(1);

			bool rv = false;
			// Makes at most two attempts. After a first failure that was not a cancel, ErrFlag is
			// cleared, because TftpUbiTransfer quits as soon as it sees the flag set, and the
			// transfer restarts after one second. A success or a cancel breaks out early, and the
			// last attempt's result is returned.
			for (int loop = 0; loop < 2; loop++)
			{
				rv = TftpUbiTransfer();
				if ((loop == 0) && (rv == false) && (!m_updateTh.CancelFlag))
				{
					//Try this once more in case there's a lag on encoder while setting up the aux.
					m_updateTh.ErrFlag = false;
					m_updateLog.Add("UbiSegment.TftpFiles(), error transferring UBI image. Trying again.");
					TkForm.AppendTextBox(TkCtrlId.TB_STATUS,
						"Error transferring UBI image. Trying again.\r\n");
					System.Threading.Thread.Sleep(1000);
					continue;
				}
				else if ((rv == true) || (m_updateTh.CancelFlag))
				{
					break;
				}
			}

			return rv;
		}

		/// <summary>
		/// Transfer the ubi files from laptop to encoder's ram
		/// </summary>
		private bool TftpUbiTransfer()
		{
			// The trailing "&" runs tftp in the background so the prompt comes back at once and
			// the file's growth can be polled below; nice -n -10 raises its priority.
			string replyStr = "nice -n -10 tftp -g -r " + TkForm.QmodConfig.FilenameUbiFS +
                " " + m_updateTh.LocalAddr.ToString() + " &\r\n";
            string reply = m_updateTh.SendWaitForReply(replyStr, "shm#", true, 10, TermComm.RETRY_CT);
            if(reply == null)
			{
				m_updateLog.Add("UbiSegment.TftpFiles()(), error starting TFTP");
				m_updateTh.ErrFlag = true;
				return false;
			}

            // dwSize is the byte length of the local copy in the QMOD_PACK directory, the size the
            // remote file must reach.
            FileInfo fi = new FileInfo(Path.Combine(TkForm.GetDir(DirType.QMOD_PACK),
				TkForm.QmodConfig.FilenameUbiFS));
			long dwSize = fi.Length;

			float nCurrSize = 0; 
			float nPrevSize = 0;
			bool transferring = true;
			int digitCt = 0;
            int staleTime = 0;
			int checkCt = 0;
			string sizeStr = string.Format("size of file {0}", dwSize);
            m_updateLog.Add("UbiSegment.TftpFiles(), Transferring UBI image file, " + sizeStr);

            // Each pass runs du on the partial file. A failed reply raises staleTime, and more
            // than 10 failures in a row, 100 ms apart, end the loop with ErrFlag set. A good reply
            // resets staleTime, parses the size and waits 5 s before the next poll.
            while(transferring)
            {
            	if(m_updateTh.ErrFlag)
            	{
            		return false;
            	}

            	checkCt++;
            	reply = m_updateTh.SendWaitForReply("du " + TkForm.QmodConfig.FilenameUbiFS,
            		"shm#", true, 5, TermComm.RETRY_CT);
            	if(reply == null)
            	{
            		staleTime++;
            		m_updateLog.Add("UbiSegment.TftpFiles(), UBI file check failed, checkCt " + staleTime.ToString());
            		if (staleTime > 10)
            		{
            			m_updateTh.ErrFlag = true;
            			break;
            		}
            		System.Threading.Thread.Sleep(100);
            	}
            	else
            	{
            		staleTime = 0;
            		try
            		{
            			// The reply begins with the echoed command line, so the size is the first
            			// run of digits after the first line break. With no line break, the loop
            			// polls again at once without sleeping.
            			int selectIdx = reply.IndexOf("\r\n");
            			if(selectIdx == -1)
            			{
            				continue;
            			}

            			reply = reply.Substring(selectIdx + 2);
            			Match selectMat = Regex.Match(reply, @"\d+");
            			if(selectMat.Success)
            			{
            				nCurrSize = int.Parse(selectMat.Value);
            				// "du" reports 1 KiB blocks. Example: a 10,240,000-byte file is done
            				// at 10,000 blocks, since 10,000 × 1024 = 10,240,000. The exact byte
            				// count is checked afterwards with "ls -l".
            				if(100.0f * (nCurrSize * 1024.0f / dwSize) >= 100.0f)
            				{
            					transferring = false;
            				}
            				sizeStr = "UBI file size " + ((int)(nCurrSize * 1024.0f)).ToString();
            				m_updateLog.Add("UbiSegment.TftpFiles(), " + sizeStr);
            			}
            			else
            			{
            				System.Threading.Thread.Sleep(1000);
            				continue;
            			}
            		}
            		catch(Exception)
            		{
            			System.Threading.Thread.Sleep(500);
            			continue;
            		}

            		// digitCt counts consecutive polls whose size has not changed while the
            		// transfer is unfinished. Example: readings 4000, 4000, 4000, 4000, 4000 take
            		// digitCt to 1, 2, 3, 4. The fourth repeat, about 20 s without growth at 5 s
            		// per poll, ends the loop with ErrFlag set.
            		if(transferring && nPrevSize == nCurrSize)
            		{
            			digitCt++;
            			if (digitCt > 3)
            			{
            				// If the same ubi file size is obtained over 3 times, quit.
            				m_updateLog.Add("UbiSegment.TftpFiles(), File transfer problem. Check firewall settings.");
            				m_updateTh.ErrFlag = true;
            				break;
            			}
            		}
            		else
            		{
            			digitCt = 0;
            		}

            		TkForm.IncProgressBarUpdate(10);
            		nPrevSize = nCurrSize;
            		System.Threading.Thread.Sleep(5000);
            	}
            }

            if(m_updateTh.ErrFlag)
            {
            	return false;
            }

            // Once du reaches the size, ls -l confirms the file exists, with "ls:" in the output
            // counting as failure. SearchInput then looks for the exact byte count, for example
            // "10240000", in that listing.
            reply = m_updateTh.SendVerifyReply("ls -l " + TkForm.QmodConfig.FilenameUbiFS,
                "ls:", true, 2, TermComm.RETRY_CT);
			if(reply == null)
			{
				m_updateLog.Add("UbiSegment.TftpFiles(), UBI image file missing.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			reply = m_updateTh.Term.SearchInput(dwSize.ToString(), true);
			if(reply == null)
			{
				m_updateLog.Add("UbiSegment.TftpFiles(), UBI image filesize error.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			m_updateLog.Add("UbiSegment.TftpFiles(), UBI image verified.");

			return true;
		}

        /// <summary>
        /// Write image into nand.
        /// <Remarks>ubiupdatevol truncates the original volume then writes the ubi file.</Remarks>
        /// </summary>
        public override bool CopyToNand()
		{
			m_updateLog.Add("UbiSegment.CopyToNand(), starting.");
			string reply = string.Empty;

			reply = m_updateTh.SendWaitForReply("cd /dev/shm", "shm#", true, 2, TermComm.RETRY_CT);
			if (reply == null)
			{
				m_updateLog.Add("UbiSegment.CopyToNand(), error changing directory.");
				m_updateTh.ErrFlag = true;
				return false;
			}

			// OrigUbiLoc picks the volume: HI works on /dev/ubi0_1 (CRFS1), anything else on
			// /dev/ubi0_0 (CRFS0). Both this truncate and the write below follow the same choice.
			if(m_updateTh.OrigUbiLoc == MemoryLoc.HI)
			{
				reply = m_updateTh.SendVerifyReply("ubiupdatevol -t /dev/ubi0_1", "error",
					true, 10, TermComm.RETRY_CT);
				if(reply != null)
				{
					m_updateLog.Add("UbiSegment.CopyToNand(), CRFS1 erased.");
				}
				else
				{
					m_updateLog.Add("UbiSegment.CopyToNand(), error with erasing CRFS1.");
					m_updateTh.ErrFlag = true;
					return false;
				}
			}
			else
			{
				reply = m_updateTh.SendVerifyReply("ubiupdatevol -t /dev/ubi0_0", "error",
					true, 10, TermComm.RETRY_CT);
				if(reply != null)
				{
					m_updateLog.Add("UbiSegment.CopyToNand(), CRFS0 erased.");				
				}
				else
				{
					m_updateLog.Add("UbiSegment.CopyToNand(), error with erasing CRFS0.");
					m_updateTh.ErrFlag = true;
					return false;
				}
			}

			TkForm.IncProgressBarUpdate(1);

            string replyStr;
			if(m_updateTh.OrigUbiLoc == MemoryLoc.HI)
			{
                // The write is given a timeout of 100, against 10 for the truncate; output
                // containing "error" counts as failure.
                replyStr = "ubiupdatevol /dev/ubi0_1 " + "/dev/shm/" + TkForm.QmodConfig.FilenameUbiFS;
                reply = m_updateTh.SendVerifyReply(replyStr, "error",
                true, 100, TermComm.RETRY_CT);
				if(reply != null)
				{
					m_updateLog.Add("UbiSegment.CopyToNand(), ubiupdatevol for CRFS1 done.");
				}
				else
				{
					m_updateLog.Add("UbiSegment.CopyToNand(), error with ubiupdatevol, CRFS1.");
					m_updateTh.ErrFlag = true;
					return false;
				}
			}
			else
			{
                replyStr = "ubiupdatevol /dev/ubi0_0 " + "/dev/shm/" + TkForm.QmodConfig.FilenameUbiFS;
                reply = m_updateTh.SendVerifyReply(replyStr, "error",
                true, 100, TermComm.RETRY_CT);
				if(reply != null)
				{
					m_updateLog.Add("UbiSegment.CopyToNand(), ubiupdatevol for CRFS0 done.");
				}
				else
				{
					m_updateLog.Add("UbiSegment.CopyToNand(), error with ubiupdatevol, CRFS0.");
					m_updateTh.ErrFlag = true;
					return false;
				}
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("UbiSegment.CopyToNand(), ending.");
			return true;
		}
	}
	#endregion
}
