/*
 * Updates the firmware of one networked unit by running shell and u-boot environment commands over
 * a terminal session, as a TermThread whose DoSequence carries out a fixed chain of steps. It
 * connects to the unit, installs the u-boot environment tools if they are absent, and saves the
 * current bootcmd and bootargs along with the kernel and UBI regions they point at. It then asks
 * each UpdateSegment whether it needs updating. If one does, it makes bootargs read-write,
 * reboots, transfers and writes each segment's files, and programs u-boot variables so the next
 * boot picks up the new images. It then stops the watchdog, reboots, checks the encoder version,
 * sets bootargs back to read-only and reboots again. Every step reports failure through the shared
 * m_errFlag, which the next step checks, and on failure Restore writes the saved variables back
 * and reboots.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading;
using System.Reflection;
using System.Drawing;

namespace NorteRex
{
	public class UpdateThread: TermThread
	{
		/// <summary>
		/// Top of the progress range used while segments are checked, and the bottom of the range
		/// used by the first reboot.
		/// </summary>
		private const int CHECK_PROGRESS_END = 20;
		/// <summary>
		/// When true, the constructor creates a fresh static log and DoSequence replaces the status
		/// text instead of appending to it.
		/// </summary>
		public bool	InitUpdateLog
		{
			get { return m_initUpdateLog; }
			set { m_initUpdateLog = value; }
		}
		/// <summary>
		/// These four properties expose values that BackupUbootVars captures during DoSequence.
		/// Before that they hold their field initialisers: empty strings, or the default enum
		/// value.
		/// </summary>
		public string OrigBootcmd
		{
			get { return m_origBootcmd; }
		}
		public string OrigBootargs
		{
			get { return m_origBootargs; }
		}
		public MemoryLoc OrigKernelLoc
		{
			get { return m_origKernelLoc; }
		}
		public MemoryLoc OrigUbiLoc
		{
			get { return m_origUbiLoc; }
		}
		//constructors and destructor
		public UpdateThread(IPAddress localAddr, UnitInfo unitInfo, bool initUpdateLog)
			: base(TERMINAL_BACKDOOR_PORT, localAddr, unitInfo, TermSequence.DO_UPDATE)
		{
			// m_updateLog is static, so when initUpdateLog is false this instance keeps using the
			// log created by an earlier instance. If no earlier instance created one, the log is
			// null and DoSequence exits at once.
			m_initUpdateLog = initUpdateLog;
			if (m_initUpdateLog)
			{
				m_updateLog = new UpdateLog();
				m_updateLog.Initialize();
			}

			//create update segments
			m_segArray = new UpdateSegment[(int)SegmentType.MAX];
			// Each segment receives this thread and the log reference current at construction. The
			// array is indexed by SegmentType, so the loops in DoSequence visit segments in
			// SegmentType value order.
			m_segArray[(int)SegmentType.UPDATE_UBOOT]		= new UbootSegment(this, m_updateLog);
			m_segArray[(int)SegmentType.UPDATE_KERNEL]		= new KernelSegment(this, m_updateLog);
			m_segArray[(int)SegmentType.UPDATE_UBI_AUX]		= new UbiAuxSegment(this, m_updateLog);
			m_segArray[(int)SegmentType.UPDATE_UBI]			= new UbiSegment(this, m_updateLog);
			m_segArray[(int)SegmentType.UPDATE_EDID]		= new EdidSegment(this, m_updateLog);
			m_segArray[(int)SegmentType.UPDATE_FPGA]		= new FpgaSegment(this, m_updateLog);
			m_segArray[(int)SegmentType.UPDATE_LCD]			= new LcdSegment(this, m_updateLog);
		}

		/// <summary>
		/// Runs the whole update on this thread. Each step is attempted only while m_errFlag is
		/// still clear, and the outcome is judged from m_errFlag and m_cancelFlag at the end.
		/// </summary>
		protected override void DoSequence()
		{
			// Without a log, or later without an update configuration, the method returns before
			// any unit status or progress bar is touched.
			if (m_updateLog == null)
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "No logfile set up.\r\n");
				return;
			}
			if (TkForm.QmodConfig == null)
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "No update configuration found.\r\n");
				m_updateLog.Add("DoSequence(), No update configuration found.");
				return;
			}

			TkForm.SetUnitStatus(m_unitInfo, UnitStatus.RUNNING);
			TkForm.SetLabel(TkCtrlId.LBL_UPDATE_STATUS, "Updating "+m_unitInfo.Name+" -- Running");
			
			m_updateLog.Add("DoSequence(), starting.");
			m_updateLog.Add(
				"Updating "+m_unitInfo.Name+
				", "+m_unitInfo.IpAddress.ToString()+
				", Backward Update "+m_unitInfo.QmodBackwardUpdate.ToString()+
				", Toolbox Version "+Assembly.GetExecutingAssembly().GetName().Version.ToString());

			// Clears the error flag so that only failures from this run decide the outcome.
			m_errFlag = false;
			string	msg = string.Empty;
			m_elapsedTimerCt = 0;
			// The timer first fires after one second and then every second, so m_elapsedTimerCt
			// counts whole seconds for PrintElapsedTime and for the log summary at the end.
			TimerCallback elapsedTimerDelegate = new TimerCallback(PrintElapsedTime);
			m_elapsedTimer = new System.Threading.Timer(elapsedTimerDelegate, this, 1000, 1000);
			
			if (m_initUpdateLog)
			{
				TkForm.SetTextBox(TkCtrlId.TB_STATUS, 
					"Updating "+m_unitInfo.Name+"\r\n"+
					"Please be patient.  This process takes several minutes.\r\n");
			}
			else
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, 
					"Updating "+m_unitInfo.Name+"\r\n"+
					"Please be patient.  This process takes several minutes.\r\n");
			}

			// Resets the bar to the first stage, 0 to 10, and advances it within that stage before
			// the connection attempt.
			TkForm.ClearProgressBar(TkCtrlId.PB_QMOD_UPDATE);
			TkForm.SetProgressBarStyle(TkCtrlId.PB_QMOD_UPDATE, ProgressBarStyle.Blocks);
			TkForm.SetProgressBarColor(TkCtrlId.PB_QMOD_UPDATE, Color.Yellow);
			TkForm.SetProgressBarUpdateLimits(0, 10);
			TkForm.IncProgressBarUpdate(2);
			TkForm.SetProgressBarColor(TkCtrlId.PB_QMOD_UPDATE, Color.Yellow);

			if (!ConnectToDevice(2))
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Could not connect to device.\r\n");
				m_updateLog.Add("DoSequence(), Could not connect to device.");
				m_errFlag = true;
			}

			else
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Connected to device.\r\n");
				m_updateLog.Add("DoSequence(), Connected to device.");
				// CopyPrograms and BackupUbootVars report failure only through m_errFlag, so the
				// flag is checked right after each call.
				CopyPrograms();

				if (m_errFlag)
				{
					TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error copying required programs.\r\n");
					m_updateLog.Add("DoSequence(), Error copying required programs.");
				}
				else
				{
					BackupUbootVars();
					if (m_errFlag)
					{
						TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error backing up u-boot vars.\r\n");
						m_updateLog.Add("DoSequence(), Error backing up u-boot vars.");
					}

					else
					{
						//check each segment
						TkForm.SetProgressBarUpdateLimits(10, CHECK_PROGRESS_END);
						bool needUpdate = false;
						UpdateSegment	seg = null;
						// Segments that report an update are still counted while m_errFlag is
						// checked. An error is noticed only on a segment that reports no update,
						// and the loop then stops, leaving later segments unchecked.
						for (int segType=0; segType<(int)SegmentType.MAX; segType++)
						{
							seg = m_segArray[segType];
							if (seg.UpdateNeeded())
							{
								needUpdate = true;
								msg = string.Format("{0} needs updating.", seg.Description);
								TkForm.AppendTextBox(TkCtrlId.TB_STATUS, msg+"\r\n");
								m_updateLog.Add("DoSequence(), "+msg);
							}
							else if (m_errFlag)
							{
								msg = string.Format("Error checking for needed updates for {0}.", seg.Description);
								TkForm.AppendTextBox(TkCtrlId.TB_STATUS, msg+"\r\n");
								m_updateLog.Add("DoSequence(), "+msg);
								break;
							}
						}

						// Once the check is done, the skip button is disabled because the update
						// path is about to change u-boot state.
						TkForm.DisableButtonSkipUpdate();

						// When nothing needs updating but the saved bootargs were read-write,
						// Restore writes back the read-only replacement that BackupUbootVars chose
						// and reboots the unit so it takes effect.
						if (!needUpdate || m_errFlag)
						{
							if (!needUpdate)
							{
								TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "No updates needed.\r\n");
								m_updateLog.Add("DoSequence(), no updates needed.");
								if (!m_origBootargsRo)
								{
									m_updateLog.Add("Changing u-boot bootargs to read-only.");
									TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Changing u-boot bootargs to read-only.\r\n");
									Restore();
								}
							}
						}

						//if an update is needed set the u-boot vars
						//and reboot into downloader
						else
						{
							// Bootargs are made read-write at the unit's current UBI location
							// before the first reboot, so the files can be written after it. If
							// that fails, read-only is put back and Restore is not called.
							SetBootArgs(m_origUbiLoc, true); //set bootargs rw in anticipation of update
							if (m_errFlag)
							{
								SetBootArgs(m_origUbiLoc, false);
							}
							else
							{
								// The first reboot brings the unit up with the read-write root
								// file system. A failure here rolls back through Restore.
								TkForm.SetProgressBarUpdateLimits(CHECK_PROGRESS_END, 40);
								Reboot();
								if (m_errFlag)
								{
									Restore();
								}
								else
								{
									TkForm.SetProgressBarUpdateLimits(40, 70);

									//transfer all needed files
									for (int segType=0; segType<(int)SegmentType.MAX; segType++)
									{
										seg = m_segArray[segType];
										if (seg.NeedsUpdate)
										{
											msg = "Transfering files for "+seg.Description;
											if (seg.SegType == SegmentType.UPDATE_UBI)
											{
												msg += " This takes a couple of minutes.";
											}
											TkForm.AppendTextBox(TkCtrlId.TB_STATUS, msg+"\r\n");
											m_updateLog.Add("DoSequence(), "+msg);
											if (!seg.TftpFiles())
											{
												m_errFlag = true;
												TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error transfering files for "+seg.Description+" \r\n");
												m_updateLog.Add("DoSequence(), Error transfering files for "+seg.Description);
												break;
											}
											if (seg.SegType != SegmentType.UPDATE_UBOOT)
											{
												msg = "Copying files for "+seg.Description;
												TkForm.AppendTextBox(TkCtrlId.TB_STATUS, msg+"\r\n");
												m_updateLog.Add("DoSequence(), "+msg);
												if (!seg.CopyToNand())
												{
													m_errFlag = true;
													TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error copying files for "+seg.Description+" \r\n");
													m_updateLog.Add("DoSequence(), Error copying files for "+seg.Description);
													break;
												}
											}
										}
									}

									if (m_errFlag)
									{
										Restore();
									}
									else
									{
										//copy u-boot images to flash
										seg = m_segArray[(int)SegmentType.UPDATE_UBOOT];
										// Failure of the u-boot NAND write is detected through
										// m_errFlag here rather than through the return value.
										if (seg.NeedsUpdate)
										{
											TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Copying files for "+seg.Description+" \r\n");
											m_updateLog.Add("DoSequence(), Copying files for "+seg.Description);
											seg.CopyToNand();
											if (m_errFlag)
											{
												TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error copying files for "+seg.Description+" \r\n");
												m_updateLog.Add("DoSequence(), Error copying files for "+seg.Description);
												Restore();
											}
										}

										if (!m_errFlag)
										{
											TkForm.SetProgressBarUpdateLimits(70, 85);
											// SetUBootVars programs the variables that the next
											// boot runs, such as dbootcmd, bootcmd and any u-boot
											// or FPGA update scripts. It needs NeedsUpdate on each
											// segment and the saved kernel location.
											SetUBootVars();
											if (m_errFlag)
											{
												TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error setting new u-boot vars.\r\n");
												m_updateLog.Add("DoSequence(), Error setting new u-boot vars.");
												Restore();
											}
											else
											{
												//update bootargs based on UBI location
												UpdateBootArgs(true); //set new bootargs rw to allow encoder to run an update
												// UpdateBootArgs points bootargs at the UBI region
												// that will be used after this update, still
												// read-write.
												if (m_errFlag)
												{
													Restore();
												}
												else
												{
													//if this is  an encoder update we have to prevent encoder from rebooting
													StopWatchdog();
													if (m_errFlag)
													{
														TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error stopping watchdog.\r\n");
														m_updateLog.Add("DoSequence(), Error stopping watchdog");
														Restore();
													}

													else
													{
														//reboot and let new u-boot do the rest
														Reboot();
														if (m_errFlag)
														{
															Restore();
														}
														else
														{
															TkForm.SetProgressBarUpdateLimits(85, 100);

															//check update of encoder and u-boot env vars
															TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Checking update.\r\n");
															m_updateLog.Add("DoSequence(), Checking update.");
															// CheckEncoderUpdate confirms that the encoder is
															// running the configured version and records the new
															// u-boot version, then the final steps make bootargs
															// read-only.
															CheckEncoderUpdate();
															if (m_errFlag)
															{
																Restore();
															}

															else
															{
																//Read MAC and board revision data
																ReadMAC();

																//change bootargs back to RO to prevent accidental corruption
																UpdateBootArgs(false);
																if (m_errFlag)
																{
																	Restore();
																}

																//reboot to clear threads started for updation
																else
																{
																	// A failure in this last reboot leaves m_errFlag set
																	// without calling Restore, so the run is reported as
																	// failed.
																	Reboot();
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			
			// The outcome comes from the two flags: no error means success. An error without
			// cancel means failure. An error with cancel means the user stopped the run.
			if (!m_errFlag) //Success
			{
				TkForm.SetProgressBarUpdateLimits(0, 100);
				TkForm.SetProgressBar(TkCtrlId.PB_QMOD_UPDATE, 100);
				TkForm.SetProgressBarColor(TkCtrlId.PB_QMOD_UPDATE, Color.Green);
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Success!\r\n");
				m_updateLog.Add("DoSequence(), Success.");
				TkForm.SetUnitStatus(m_unitInfo, UnitStatus.SUCCESS);
				// The configured image version becomes the unit's Version1, both in the unit list
				// and in the UnitInfo object.
				TkForm.SetUnitField(m_unitInfo, UnitFieldId.VERSION1, TkForm.QmodConfig.ImageVersion());
				m_unitInfo.Version1 = TkForm.QmodConfig.ImageVersion();
				TkForm.SetLabel(TkCtrlId.LBL_UPDATE_STATUS, "Updating "+m_unitInfo.Name+" -- Success");
			}

			else if (!m_cancelFlag) //Failure
			{
				TkForm.SetProgressBar(TkCtrlId.PB_QMOD_UPDATE, 100);
				TkForm.SetProgressBarColor(TkCtrlId.PB_QMOD_UPDATE, Color.Red);
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Update failed.\r\nPlease try again.\r\n");
				m_updateLog.Add("DoSequence(), Update failed.");
				TkForm.SetUnitStatus(m_unitInfo, UnitStatus.FAILED);
				TkForm.SetLabel(TkCtrlId.LBL_UPDATE_STATUS, "Updating "+m_unitInfo.Name+" -- Failed");
			}

			else //Cancel
			{
				TkForm.SetProgressBarUpdateLimits(0, 100);
				TkForm.SetProgressBar(TkCtrlId.PB_QMOD_UPDATE, 100);
				TkForm.ClearProgressBar(TkCtrlId.PB_QMOD_UPDATE);
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Update stopped.\r\n");
				m_updateLog.Add("DoSequence(), Update stopped.");
				TkForm.SetUnitStatus(m_unitInfo, UnitStatus.STOPPED);
				TkForm.SetLabel(TkCtrlId.LBL_UPDATE_STATUS, "Updating "+m_unitInfo.Name+" -- Stopped");
			}

			Thread.Sleep(2000); //leave time to read display

			m_updateLog.Add("DoSequence(), Encoder Model="+UbootSegment.EncoderModel);
			// Formats the seconds count as minutes and seconds. For example, 125 seconds gives
			// 125/60 = 2 and 125%60 = 5, which prints as "02:05".
			msg = string.Format("{0:00}:{1:00}", m_elapsedTimerCt/60, m_elapsedTimerCt%60);
			m_updateLog.Add("DoSequence() ending, Elapsed Time "+msg);
			m_elapsedTimer.Dispose();
			m_elapsedTimer = null;
			
			m_updateLog.Add("");
			// The original unit ID is logged only when one is set, and it is followed by the full
			// configuration text.
			if (!string.IsNullOrEmpty(m_unitInfo.Id))
			{
				m_updateLog.Add("Original Unit ID:\r\n"+m_unitInfo.Id);
				m_updateLog.Add("");
			}
			m_updateLog.Add(TkForm.QmodConfig.WriteToString ());
			m_updateLog.Add("");
			
			TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "\r\n");
		}

		/// <summary>
		/// Writes the saved bootcmd and bootargs back to the unit and reboots. Nothing is sent when
		/// the terminal connection is closed, and in that case m_errFlag is left as the caller set
		/// it.
		/// </summary>
		private void Restore()
		{
			m_updateLog.Add("Restore(), starting.");
			TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Restoring original u-boot vars.\r\n");
			if (m_term.IsOpenConnection())
			{
				bool tempErrFlag = m_errFlag;
				bool tempCancelFlag = m_cancelFlag;
				// The error and cancel flags are cleared around the reboot because Reboot exits
				// early while m_errFlag is set. The caller's flags are put back afterwards so the
				// overall result still reads as a failure or cancel. A failed restore or reboot
				// reads as a failure too.
				if (RestoreUbootVars())
				{
					m_errFlag = false; m_cancelFlag = false;
					Reboot();
					// Combining the flags with OR keeps the caller's failure even when the reboot
					// itself succeeds, and also reports a failed reboot.
					m_errFlag = tempErrFlag || m_errFlag;
					m_cancelFlag = tempCancelFlag;
				}
				else
				{
					// A failed restore always counts as a failure, even if the caller had none.
					m_errFlag = true;
				}
			}
			else
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Restore() not done, no Terminal connection.\r\n");
				m_updateLog.Add("Restore() not done, no Terminal connection.");
			}

			m_updateLog.Add("Restore(), ending.");
		}

		/// <summary>
		/// Makes sure fw_printenv and fw_setenv exist in /usr/sbin and that functest.out exists in
		/// /mnt/cr. The unit pulls fw_printenv by TFTP from this machine's local address when it is
		/// missing.
		/// </summary>
		private void CopyPrograms()
		{
			m_updateLog.Add("CopyPrograms(), starting.");

			//if the required programs are not present copy them from the unit
			if (SendVerifyReply("ls /usr/sbin/fw_print*", "ls:", true, 1, 3) == null)
			{			
				//cd to sbin
				if (SendWaitForReply("cd /usr/sbin", "sbin#", true, 1, 2) == null)
				{
					m_updateLog.Add("CopyPrograms(), Error changing to /usr/sbin folder.");
					m_errFlag = true;
					return;
				}

				//copy u-boot handling programs
				//download fw_printenv
				if (SendWaitForReply("tftp -g -r fw_printenv "+m_localAddr.ToString(), "sbin#", true, 5, 3) == null)
				{
					m_updateLog.Add("CopyPrograms(), Error transferring fw_printenv.");
					m_errFlag = true;
					return;
				}
				TkForm.IncProgressBarUpdate(1);

				//set permission for fw_printenv to execute
				if (SendWaitForReply("chmod 755 fw_printenv", "sbin#", true, 2, 3) == null)
				{
					m_updateLog.Add("CopyPrograms(), Error setting permission for fw_printenv.");
					m_errFlag = true;
					return;
				}

				//link fw_setenv to fw_printenv
				if (SendWaitForReply("ln -s fw_printenv fw_setenv", "sbin#", true, 1, 3) == null)
				{
					m_updateLog.Add("CopyPrograms(), Error creating link to fw_setenv.");
					m_errFlag = true;
					return;
				}
			}
			TkForm.IncProgressBarUpdate(1);

			//check for functest
			if (SendVerifyReply("ls /mnt/cr/functest.out", "ls:", true, 2, 2) == null)
			{
				m_updateLog.Add("CopyPrograms(), functest.out not found.");
				m_errFlag = true;
				return;
			}

			m_updateLog.Add("CopyPrograms(), ending.");
		}

		/// <summary>
		/// Get current bootcmd
		/// Database FPGA, image in high memory: nand read 0x81000000 0x004A0000 0x220000; bootm
		/// Database FPGA, image in low memory: nand read 0x81000000 0x00280000 0x220000; bootm
		/// </summary>
		private void BackupUbootVars()
		{
			// Saves bootcmd and bootargs and derives from them the kernel region, the UBI region
			// and whether bootargs are read-only. Any missing or unmatched value sets m_errFlag
			// and returns.
			m_updateLog.Add("BackupUbootVars(), starting.");

			//check for bootcmd entry
			string output = SendVerifyReply("fw_printenv bootcmd", "Error:", true, 2, 2);
			if (output == null)
			{
				//C4 system has dbootcmd b/c it is contipued from boot up
				output = SendVerifyReply("fw_printenv dbootcmd", "Error:", true, 2, 2);
				if (output == null)
				{
					m_updateLog.Add("BackupUbootVars(), Missing bootcmd.");
					m_errFlag = true;
					return;
				}
			}
			TkForm.IncProgressBarUpdate(1);

			//save bootcmd
			Match m = Regex.Match(output, "[\\S|\\s]+bootcmd=([\\S|\\s]+;fi)");
			if (m.Success)
			{
				Group g = m.Groups[1];
				m_origBootcmd = g.Captures[0].Value;
				m_updateLog.Add("BackupUbootVars(), original bootcmd "+m_origBootcmd);
			}
			else
			{
				m_updateLog.Add("BackupUbootVars(), Match for bootcmd failed.");
				m_errFlag = true;
				return;
			}

			//check for bootargs entry
			output = SendVerifyReply("fw_printenv bootargs", "Error:", true, 2, 2);
			if (output == null)
			{
				m_updateLog.Add("BackupUbootVars(), Missing bootargs.");
				m_errFlag = true;
				return;
			}

			//save bootargs
			m = Regex.Match(output, "[\\S|\\s]+bootargs=([\\S|\\s]+ip=\\S+)\\s");
			if (m.Success)
			{
				Group g = m.Groups[1];
				m_origBootargs = g.Captures[0].Value;
				m_updateLog.Add("BackupUbootVars(), original bootargs "+m_origBootargs);
			}
			else
			{
				m_updateLog.Add("BackupUbootVars(), Match for bootargs failed.");
				m_errFlag = true;
				return;
			}

			// Only the text before the first "if" is searched, so addresses after the if/else
			// fallback in a dbootcmd-style value do not affect the result.
			int index = m_origBootcmd.IndexOf("if");
			string critStr = m_origBootcmd.Substring(0, index);
			TkForm.IncProgressBarUpdate(1);
			// determine high or low mem from kernel load location
			if (critStr.IndexOf("0x280000") >= 0)
			{
				m_origKernelLoc = MemoryLoc.LO;
				m_updateLog.Add("BackupUbootVars(), Kernel image found low.");
			}
			else if (critStr.IndexOf("0x4A0000") >= 0)
			{
				m_origKernelLoc = MemoryLoc.HI;
				m_updateLog.Add("BackupUbootVars(), Kernel image found high.");
			}
			else if (critStr.IndexOf("280000") >= 0)
			{
				m_origKernelLoc = MemoryLoc.LO;
				m_updateLog.Add("BackupUbootVars(), Kernel image assumed low.");
			}
			else
			{
				m_origKernelLoc = MemoryLoc.HI;
				m_updateLog.Add("BackupUbootVars(), Kernel image assumed high.");
			}

			// crfs0 and crfs1 are the root volumes used by the LO and HI bootargs constants.
			if (m_origBootargs.IndexOf("crfs0") >= 0)
			{
				m_origUbiLoc = MemoryLoc.LO;
				m_updateLog.Add("BackupUbootVars, UBI found low.");
			}
			else if (m_origBootargs.IndexOf("crfs1") >= 0)
			{
				m_origUbiLoc = MemoryLoc.HI;
				m_updateLog.Add("BackupUbootVars, UBI found high.");
			}
			else
			{
				m_updateLog.Add("BackupUbootVars, Missing file system index in bootargs.");
				m_errFlag = true;
				return;
			}

			// These are the two markers that only the _RO constants contain. If either is missing,
			// the saved value is replaced by the read-only constant for the same UBI region, with
			// the constant's enclosing single quotes removed, because RestoreUbootVars adds its
			// own quotes.
			if ((m_origBootargs.Contains("(File_System)ro")) && (m_origBootargs.Contains("ro rootfstype")))
			{
				m_origBootargsRo = true;
			}
			else
			{
				if (m_origUbiLoc == MemoryLoc.LO)
				{
					m_updateLog.Add("BackupUbootVars, original bootargs are LO R/W, changing to LO R/O.");
					m_origBootargs = BOOTARGS_LO_RO.Trim(new char[] { '\'' });
				}
				else
				{
					m_updateLog.Add("BackupUbootVars, original bootargs are HI R/W, changing to HI R/O.");
					m_origBootargs = BOOTARGS_HI_RO.Trim(new char[] { '\'' });
				}
				m_origBootargsRo = false;
			}

			m_updateLog.Add("BackupUbootVars(), ending.");
			TkForm.IncProgressBarUpdate(1);
		}

		//returns false if restore fails
		private bool RestoreUbootVars()
		{
			m_updateLog.Add("RestoreUbootVars(), starting.");
			string output = null;
			string sendStr = string.Empty;

			//restore bootcmd
			if (m_origBootcmd != string.Empty)
			{
				sendStr = string.Format("fw_setenv bootcmd '{0}'", m_origBootcmd);
				output = SendWaitForReply(sendStr, "#", true, 2, 2);
			}
			if (output == null)
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error restoring bootcmd.\r\n");
				m_updateLog.Add("RestoreUbootVars(), Error restoring bootcmd.");
				return false;
			}
			m_updateLog.Add("RestoreUbootVars(), bootcmd restored to original.");

			//restore bootargs
			if (m_origBootargs != string.Empty)
			{
				sendStr = string.Format("fw_setenv bootargs '{0}'", m_origBootargs);
				output = SendWaitForReply(sendStr, "#", true, 2, 2);
			}
			if (output == null)
			{
				m_updateLog.Add("RestoreUbootVars(), Error restoring bootargs.");
				return false;
			}
			m_updateLog.Add("RestoreUbootVars(), bootargs restored to original.");
			TkForm.IncProgressBarUpdate(1);

			m_updateLog.Add("RestoreUbootVars(), ending.");
			return true;
		}
		
		/// <summary>
		/// Programs the u-boot environment for the coming reboot. It sets the network and board
		/// scripts that dbootcmd runs, dbootcmd itself, optional u-boot and FPGA update variables,
		/// and finally a bootcmd that chains them. The first failed write sets m_errFlag and stops.
		/// </summary>
		private void SetUBootVars()
		{
			m_updateLog.Add("SetUBootVars(), starting.");
			
			string output = null;
			//set server ip
			output = SendWaitForReply("fw_setenv serverip "+m_localAddr.ToString(), "#", true, 2, 2);
			if (output == null)
			{
				m_errFlag = true;
				m_updateLog.Add("SetUBootVars(), error setting serverip.");
				return;
			}

            //set qmod ip to target
            output = SendWaitForReply("fw_setenv ipaddr " + m_targetAddr.ToString(), "#", true, 2, 2);
            if (output == null)
            {
                m_errFlag = true;
                m_updateLog.Add("SetUBootVars(), error setting ipaddr.");
                return;
            }

			//set setmii
			output = SendWaitForReply("fw_setenv setmii 'mii write 01 1c 73ff'", "#", true, 2, 3);
			if (output == null)
			{
				m_updateLog.Add("SetUBootVars(), Error setting mii.");
				m_errFlag = true;
				return;
			}

			//update fan
			output = SendWaitForReply("fw_setenv fan 'mw.l 48181400 A13E902;mw.l 48181428 102;mw.l 48181588 2; mw.l 481803A8 2;mw.l 4804A038 1862;mw.l 4804A040 fffffEAE;mw.l 4804A04C ffffffD5;mw.l 4804A03C fffffEAE;mw.l 4804A038 18E3'", "#", true, 2, 3);
			if (output == null)
			{
				m_updateLog.Add("SetUBootVars(), Error setting fan.");
				m_errFlag = true;
				return;
			}

			//update sclk3
			output = SendWaitForReply("fw_setenv sclk3_600 'mw.l 48140418 9B851EB8 1;mw.l 4814041c 102 1'", "#", true, 2, 3);
			if (output == null)
			{
				m_updateLog.Add("SetUBootVars(), Error setting sclk3.");
				m_errFlag = true;
				return;
			}
			TkForm.IncProgressBarUpdate(1);

			//set dbootcmd
			//high memory: nand read 0x81000000 0x004A0000 0x220000; bootm
			//low memory: nand read 0x81000000 0x00280000 0x220000; bootm
			//if the kernel is updated, boot from the alternate location
			//if no kernel update, use the current location of the kernel
			string sendStr = string.Empty;
			UpdateSegment seg = m_segArray[(int)SegmentType.UPDATE_KERNEL];
			// If the kernel is updated, dbootcmd loads from the region opposite the saved one
			// first; otherwise it loads from the saved region. For example, a saved LO kernel with
			// a kernel update selects DBOOTCMD_HI, which tries 0x004A0000 first and falls back to
			// 0x00280000 when iminfo fails.
			if (seg.NeedsUpdate)
			{
				if (m_origKernelLoc == MemoryLoc.LO)
				{
					output = SendWaitForReply("fw_setenv dbootcmd "+DBOOTCMD_HI, "#", true, 2, 2);
					m_updateLog.Add("SetUBootVars(), Boot set for high mem.");
				}
				else
				{
					output = SendWaitForReply("fw_setenv dbootcmd "+DBOOTCMD_LO, "#", true, 2, 2);
					m_updateLog.Add("SetUBootVars(), Boot set for low mem.");
				}
			}
			else
			{
				if (m_origKernelLoc == MemoryLoc.LO)
				{
					output = SendWaitForReply("fw_setenv dbootcmd "+DBOOTCMD_LO, "#", true, 2, 2);
					m_updateLog.Add("SetUBootVars(), Boot set for low mem.");
				}
				else
				{
					output = SendWaitForReply("fw_setenv dbootcmd "+DBOOTCMD_HI, "#", true, 2, 2);
					m_updateLog.Add("SetUBootVars(), Boot set for high mem.");
				}
			}
			if (output == null)
			{
				m_updateLog.Add("SetUBootVars(), Error setting dbootcmd.");
				m_errFlag = true;
				return;
			}

			bool updateUbootFlag = m_segArray[(int)SegmentType.UPDATE_UBOOT].NeedsUpdate;
			if (updateUbootFlag)
			{
				// bootlngth and bootcrc are read by the u-boot update script in bootcmd below,
				// which checks the image's CRC against bootcrc before erasing and writing.
				output = SendWaitForReply("fw_setenv bootlngth '32800'", "#", true, 2, 2);
				if (output == null)
				{
					m_updateLog.Add("SetUBootVars(), Error setting bootlngth.");
					m_errFlag = true;
					return;
				}
				
				//set bootcrc
				string bootcrc = string.Empty;
				// The CRC is chosen by EncoderModel: "m", then "g", and any other value uses the
				// legacy CRC.
				if (UbootSegment.EncoderModel == "m")
				{
					bootcrc = UBOOTM_CRC;
				}
				else if (UbootSegment.EncoderModel == "g")
				{
					bootcrc = UBOOTMG_CRC;
				}
				else
				{
					bootcrc = UBOOT_CRC;
				}
				sendStr = string.Format("fw_setenv bootcrc '{0}'", bootcrc);
				output = SendWaitForReply(sendStr, "#", true, 2, 2);
				if (output == null)
				{
					TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error u-boot setup.\r\n");
					m_updateLog.Add("SetUBootVars(), Error setting bootcrc.");
					m_errFlag = true;
					return;
                }
			}
			TkForm.IncProgressBarUpdate(1);

			//another env var for fpga update
			bool updateFpgaFlag = m_segArray[(int)SegmentType.UPDATE_FPGA].NeedsUpdate;
			if (updateFpgaFlag)
			{
				//env var for fpga update later
				output = SendWaitForReply("fw_setenv ftim 'set bootcmd $dbootcmd;sav;res'", "#", true, 2, 2);
				if (output == null)
				{
					m_updateLog.Add("SetUBootVars(), Error setting ftim.");
					m_errFlag = true;
					return;
				}

				//env var for fpga update after watchdog has been stopped
				output = SendWaitForReply("fw_setenv updateAudFpga 'mw.l 48140B48 11;"+						//hold on to hardware watchdog
					"nand read 81000000 fbe0000 40000;"+			//load database fpga, use 40000 (80% length) to save time
					"nand read 81180000 fc20000 19000;"+			//load optical fpga
					"go 8118DF88'", "#", true, 2, 2);				//jump to copy to fpga code
				if (output == null)
				{
					m_updateLog.Add("SetUBootVars(), Error setting updateAudFpga.");
					m_errFlag = true;
					return;
				}
			}

			//set bootcmd appropriately
			if (updateUbootFlag && updateFpgaFlag)
			{
				sendStr = "fw_setenv bootcmd 'if test bootlngth -n;"+						//check for a new u-boot image
					"then if test bootcrc -n;"+
					"then mw.b 90000000 ff $bootlngth;"+
					"nand read 90000000 FC40000 ${bootlngth};"+
					"crc 90000000 ${bootlngth} 81000000;"+
					"if itest.w ${bootcrc} -eq *81000000;"+
					"then nandecc hw 2;"+
					"nand erase 0 260000; "+
					"nand write 90000000 0 ${bootlngth};"+
					"nandecc hw 0;"+
					"else echo fail 1;"+
					"fi;"+
					"else echo fail 2;"+
					"fi;"+
					"else echo fail 3;"+
					"fi;"+
					"set bootlngth;"+					//clean up
					"set bootcrc;"+
					"set ver;"+
					"set bootcmd $ftim;"+
					"sav;"+
					"run updateAudFpga'";				//update AUDIO/FPGA
			}
			else if (updateUbootFlag)
			{
				sendStr = "fw_setenv bootcmd 'if test bootlngth -n;"+						//check for a new u-boot image
					"then if test bootcrc -n;"+
					"then mw.b 90000000 ff $bootlngth;"+
					"nand read 90000000 FC40000 ${bootlngth};"+
					"crc 90000000 ${bootlngth} 81000000;"+
					"if itest.w ${bootcrc} -eq *81000000;"+
					"then nandecc hw 2;"+
					"nand erase 0 260000; "+
					"nand write 90000000 0 ${bootlngth};"+
					"nandecc hw 0;"+
					"else echo fail 1;"+
					"fi;"+
					"else echo fail 2;"+
					"fi;"+
					"else echo fail 3;"+
					"fi;"+
					"set bootlngth;"+
					"set bootcrc;"+
					"set ver;"+
					"set bootcmd $dbootcmd;"+
					"sav;"+
					"res'";
			}
			else if (updateFpgaFlag)
			{
				sendStr = "fw_setenv bootcmd 'setenv bootcmd $ftim;sav;run updateAudFpga'";
			}
			else
			{
				// With neither u-boot nor FPGA updates, the first boot only swaps bootcmd for
				// dbootcmd, saves and resets.
				sendStr = "fw_setenv bootcmd 'set bootcmd $dbootcmd;sav;res'";
			}

			output = SendWaitForReply(sendStr, "#", true, 2, 2);
			if (output == null)
			{
				m_updateLog.Add("SetUbootVars(), error setting bootcmd.");
				m_errFlag = true;
			}
			else
			{
				m_updateLog.Add("SetUBootVars(), bootcmd set to "+sendStr);
			}

			TkForm.IncProgressBarUpdate(1);
			m_updateLog.Add("SetUBootVars(), ending.");
		}
		
		/// <summary>
		/// Sends one of the four bootargs constants, chosen by region and read-write flag. The
		/// constants carry their own single quotes, so the shell passes the whole value as one
		/// argument.
		/// </summary>
		private void SetBootArgs(MemoryLoc memLoc, bool readWrite)
		{
			m_updateLog.Add("SetBootArgs(), starting.");
			
			string output = string.Empty;
			//set bootargs for read/write
			if (memLoc == MemoryLoc.HI)
			{
				if (readWrite)
				{
					output = string.Format("fw_setenv bootargs {0}", BOOTARGS_HI_RW);
				}
				else
				{
					output = string.Format("fw_setenv bootargs {0}", BOOTARGS_HI_RO);
				}
			}
			else
			{
				if (readWrite)
				{
					output = string.Format("fw_setenv bootargs {0}", BOOTARGS_LO_RW);
				}
				else
				{
					output = string.Format("fw_setenv bootargs {0}", BOOTARGS_LO_RO);
				}
			}
			if (SendWaitForReply(output, "#", true, 2, 2) == null)
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error setting bootargs.\r\n");
				m_updateLog.Add("SetBootVars(), Error setting bootargs.");
				m_errFlag = true;
				return;
			}

			output = string.Format("Bootargs set to {0} memory, {1}", memLoc == MemoryLoc.HI ? "HI" : "LO",  readWrite ? "read-write" : "read-only");
			TkForm.AppendTextBox(TkCtrlId.TB_STATUS, output+"\r\n");
			m_updateLog.Add("SetUBootVars(), "+output);
			m_updateLog.Add("SetBootArgs(), ending.");
		}
		
		/// <summary>
		/// Chooses the UBI region for the new bootargs. For example, a saved HI region with a UBI
		/// update gives LO and crfs0; without a UBI update the saved region is kept.
		/// </summary>
		private void UpdateBootArgs(bool readWrite)
		{
			m_updateLog.Add("UpdateBootArgs(), starting.");
			MemoryLoc memLoc = m_origUbiLoc;
			//if UBI is updated, use the alternate UBI location
			//else leave UBI where it is
			UpdateSegment seg = m_segArray[(int)SegmentType.UPDATE_UBI];
			if (seg.NeedsUpdate)
			{
				if (memLoc == MemoryLoc.HI)
				{
					memLoc = MemoryLoc.LO;
				}
				else
				{
					memLoc = MemoryLoc.HI;
				}
			}

			SetBootArgs(memLoc, readWrite);
			m_updateLog.Add("UpdateBootArgs(), ending.");
		}

        /// <summary>
        /// Stop watchdog and then kill encoder. If the watchdog is not stopped
        /// the encoder will reset due to a lost connection with the FPGA
        /// </summary>
		private bool StopEncoder()
		{
			m_updateLog.Add("StopEncoder(), starting.");
			
			StopWatchdog();
			if (m_errFlag)
			{
				return false;
			}

			if (SendWaitForReply("killall cr_encoder.out", "#", true, 3, 2) == null)
			{
				m_updateLog.Add("UpdateLCD(), Error stopping encoder.");
				m_errFlag = true;
				return false;
			}

			StopWatchdog();
			m_updateLog.Add("StopEncoder(), ending.");
			return !m_errFlag;
		}

        /// <summary>
        /// file WrSPI.out writes to the Atmel watchdog to stop the
        /// timing out which will force an FPGA reload.
        /// caution: if this file is run after the system has been shutdown with the
        /// "j" command, it will power the system back up, so just skip if possible
        /// </summary>
		private bool StopWatchdog()
		{
			m_updateLog.Add("StopWatchdog(), starting.");

			string output = SendWaitForReply("cd /mnt/cr", "cr#", true, 3, 2);
			if (output == null)
			{
				m_updateLog.Add("UpdateUBI(), Error 7.");
				m_errFlag = true;
				return false;
			}

			output = SendWaitForReply(". ./export_path.sh", "cr#", true, 3, 2);
			if (output == null)
			{
				m_updateLog.Add("UpdateUBI(), Error 8.");
				m_errFlag = true;
				return false;
			}
			
			output = SendWaitForReply("./WrSPI.out 0 14 14", "cr#", true, 3, 2);

			m_updateLog.Add("StopWatchdog(), ending.");
			if (output == null)
			{
				m_updateLog.Add("UpdateUBI(), Error 9.");
				m_errFlag = true;
				return false;
			}
			return true;
		}
	
		/// <summary>
		/// Issues "init 6", closes the client, waits about a minute, then tries to reconnect.
		/// Failure at any stage sets m_errFlag, which DoSequence and Restore check.
		/// </summary>
		private void Reboot()
		{
			m_updateLog.Add("Reboot(), starting.");
			if (SendWaitForReply("init 6", "#", true, 15, 2) == null)
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "No response to reboot.\r\n");
				m_updateLog.Add("Reboot(), No response to reboot.");
				m_errFlag = true;
				return;
			}
			m_term.CloseClient();
			TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Restarting QMOD.\r\n");
			m_updateLog.Add("Reboot(), Restarting QMOD.");
			TkForm.IncProgressBarUpdate(1);

			//sleep 1 minute
			m_updateLog.Add("Reboot(), Sleeping 1 minute.");
			// The wait is 30 steps of 2 seconds, 60 seconds in all, with one progress step each.
			// If m_errFlag becomes set during the wait, the method leaves at once with the flag
			// still set.
			for (int i=0; i<30; i++)
			{
				if (m_errFlag)
				{
					return;
				}
				Thread.Sleep(2000);
				TkForm.IncProgressBarUpdate(1);
			}

			//reconnect
			m_updateLog.Add("Reboot(), Trying to connect.");
			bool success = false;
			// Up to 10 connection attempts are made, with a one-second pause after each failed
			// one. The loop stops on success or when m_errFlag is set.
			for (int i=0; i<10; i++)
			{
				TkForm.IncProgressBarUpdate(1);
				success = ConnectToDevice(1);
				if (!success && !m_errFlag)
				{
					Thread.Sleep(1000);
				}
				else if (success || m_errFlag)
				{
					break;
				}
			}

			if (m_errFlag || !success)
			{
				m_errFlag = true;
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error. Could not reconnect.\r\nPlease run the update again.\r\n");
				m_updateLog.Add("Reboot(), Error. Could not reconnect.\r\nPlease run the update again.\r\n");
				return;
			}
			m_updateLog.Add("Reboot(), Restarted QMOD.");
			m_updateLog.Add("Reboot(), ending.");
		}

		/// <summary>
		/// Checks that the encoder process answers, that the first line of qmod_version.txt shows
		/// the configured UBI version, and, if u-boot was updated, writes the matching ver
		/// variable. Each failure sets m_errFlag.
		/// </summary>
		private void CheckEncoderUpdate()
		{
			m_updateLog.Add("CheckEncoderUpdate(), starting");
			//check for encoder running
			string output = SendWaitForReply("pidof cr_encoder.out", "#", true, 5, 1);
			if (output == null)
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Encoder failed to start.\r\n");
				m_updateLog.Add("CheckEncoderUpdate(), Encoder failed to start.");
				m_errFlag = true;
				return;
			}

			//check encoder version
			output = SendWaitForReply("head -1 /mnt/cr/qmod_version.txt", TkForm.QmodConfig.VersionUbiFS, true, 2, 2);
			if (output == null)
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Encoder failed to update.\r\n");
				m_updateLog.Add("CheckEncoderUpdate(), Encoder failed to update.");
				m_errFlag = true;
				return;
			}

			if (m_segArray[(int)SegmentType.UPDATE_UBOOT].NeedsUpdate)
			{
				// Here "enc" selects VersionUboot, "g" selects VersionUbootMG, and any other model
				// selects VersionUbootM.
				if (UbootSegment.EncoderModel == "enc")
				{
					output = SendWaitForReply("fw_setenv ver '"+TkForm.QmodConfig.VersionUboot+"'", "#", true, 2, 2);
				}
				else if (UbootSegment.EncoderModel == "g")
				{
					output = SendWaitForReply("fw_setenv ver '"+TkForm.QmodConfig.VersionUbootMG+"'", "#", true, 2, 2);
				}
				else
				{
					output = SendWaitForReply("fw_setenv ver '"+TkForm.QmodConfig.VersionUbootM+"'", "#", true, 2, 1);
				}
				if (output == null)
				{
					TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error in u-boot version setup.\r\n");
					m_updateLog.Add("CheckEncoderUpdate(), Error in u-boot version setup.");
					m_errFlag = true;
					return;
				}
			}

			//check for lcd keyboard working
			LcdSegment seg = (LcdSegment)m_segArray[(int)SegmentType.UPDATE_LCD];
			// Because of short-circuit evaluation, CheckLcdVersion runs only when the LCD segment
			// was updated and the target address equals LanInfo.USB_TARGET_ADDR.
			if (seg.NeedsUpdate && (m_targetAddr.ToString() == LanInfo.USB_TARGET_ADDR) && !seg.CheckLcdVersion())
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Error in LCD Keyboard setup.\r\n");
				m_updateLog.Add("CheckEncoderUpdate(), Error in LCD Keyboard setup.");
				m_errFlag = true;
				return;
			}

			m_updateLog.Add("CheckEncoderUpdate(), ending");
		}

		/// <summary>
		/// Runs functest.out and logs the MAC address and board revisions taken from its output.
		/// Failures are only logged and shown, never flagged, so they do not affect the update
		/// result.
		/// </summary>
		private void ReadMAC()
		{
			m_updateLog.Add("ReadMAC(), starting.");

			int index;
			string mac = string.Empty;
			string bbRev = string.Empty;
			string encRev = string.Empty;

			string output = SendWaitForReply("cd /mnt/cr", "cr#", true, 1, 2);
			if (output == null)
			{
				m_updateLog.Add("ReadMAC(), error changing directory.");
				return;
			}

			output = SendVerifyReply(". ./export_path.sh", ".:", true, 2, 2);
			if (output == null)
			{
				m_updateLog.Add("ReadMAC(), error exporting path");
				return;
			}

			output = SendWaitForReply("./functest.out -x 0", "cr#", true, 3, 2);
			TkForm.IncProgressBarUpdate(1);
			if (output != null)
			{
				string key = "MAC addr: ";
				// Each value is a fixed-width slice taken after its key: 17 characters for a MAC
				// in xx:xx:xx:xx:xx:xx form, 2 for the bottom board revision and 5 for the encoder
				// revision. It is taken only when that slice ends before the end of the output.
				index = output.IndexOf(key)+key.Length;
				if (index+17 < output.Length)
				{
					mac = output.Substring(index, 17);
				}
				key = "Bottom Bd Rev: ";
				index = output.IndexOf(key)+key.Length;
				if (index+2 < output.Length)
				{
					bbRev = output.Substring(index, 2);
				}
				key = "Encoder rev: ";
				index = output.IndexOf(key)+key.Length;
				if (index+5 < output.Length)
				{
					encRev = output.Substring(index, 5);
				}

				m_updateLog.Add("ReadMAC(), MAC addr: "+mac+" Bottom Bd Rev: "+bbRev+" Encoder rev: "+encRev);
			}
			else
			{
				TkForm.AppendTextBox(TkCtrlId.TB_STATUS, "Version read error.\r\n");
				m_updateLog.Add("ReadMAC(), Version read error.");
			}
			m_updateLog.Add("ReadMAC(), ending.");
		}

		/// <summary>
		/// Called by the one-second timer on a thread-pool thread. For example, a count of 75 gives
		/// minutes 1 and seconds 15, shown as "01:15".
		/// </summary>
		private void PrintElapsedTime(object notUsed)
		{
			//time used form timer status on GUI and also in log file
			m_elapsedTimerCt++;
			int seconds = m_elapsedTimerCt % 60;
			int minutes = m_elapsedTimerCt / 60;
			string timeStr = string.Format("{0:00}:{1:00}", minutes, seconds);
			TkForm.SetLabel(TkCtrlId.LBL_ELAPSED, timeStr);
		}
		
		#region Private Members
		/// <summary>
		/// Static, so it is shared by every UpdateThread. Later threads created with initUpdateLog
		/// false write into the same log.
		/// </summary>
		private static	UpdateLog			m_updateLog;
		/// <summary>
		/// One segment per SegmentType, indexed by the enum value.
		/// </summary>
		private UpdateSegment[]				m_segArray;
		private MemoryLoc					m_origKernelLoc;
		private MemoryLoc					m_origUbiLoc;
		/// <summary>
		/// True only when the saved bootargs already had both read-only markers. False means
		/// m_origBootargs was replaced with a read-only constant.
		/// </summary>
		private bool						m_origBootargsRo;
		private bool						m_initUpdateLog = true;				//true only if this is the first downloader update of an update group
		// m_origBootcmd is an important concept and it should continue to track what bootcmd was at the start of the update process.
		// This process does temporary changes hopping around memory locations.  These changes are restored at the end of the process.
		// Later updates may need to temporarily change bootcmd again but they need to know what the "real bootcmd" is, not the one they found
		// and then subsequently changed (and restored).  Some updates use m_origKernelLoc and m_origUbiLoc directly, some use the m_origBootcmd stored
		// here.  Where the latter are used later updates in the chain need to know how these update processes may have changed bootcmd.
		string								m_origBootcmd = string.Empty;
		/// <summary>
		/// Holds the saved bootargs, or the read-only substitute chosen by BackupUbootVars, without
		/// enclosing quotes.
		/// </summary>
		string								m_origBootargs = string.Empty;
		System.Threading.Timer				m_elapsedTimer;
		/// <summary>
		/// Incremented by the timer callback and read by DoSequence for the final elapsed time.
		/// </summary>
		int									m_elapsedTimerCt;
		#endregion

		#region Constants
		//env variables for high memory
		protected const string DBOOTCMD_HI = "'run setmii;"+									//setup up network access
			"run fan;"+																		//turn on fan
			"run sclk3_600;"+																//update sclk3 to 600 MHz
            "nand read 0x81000000 0x004A0000 0x220000;"+                                    //load kernel image
			"if iminfo; "+																	//if valid image, boot normally
            "then bootm; "+
			"else nand read 0x81000000 0x00280000 0x220000;"+								//else load original image
			"run led;"+																		//display led boot pattern
			"run blnk;"+
			"run blnk;"+
			"run blnk;"+
			"bootm;"+																		//boot
			"fi'";																			//end alternate boot

        //env variables for low memory
        protected const string DBOOTCMD_LO = "'run setmii;" +                                   //setup up network access
			"run fan;"+																		//turn on fan
			"run sclk3_600;"+																//update sclk3 to 600 MHz
            "nand read 0x81000000 0x00280000 0x220000;" +                                   //load kernel image
			"if iminfo; "+																	//if valid image, boot normally
            "then bootm; " +
			"else nand read 0x81000000 0x004A0000 0x220000;"+								//else load original image
			"run led;"+																		//display led boot pattern
			"run blnk;"+
			"run blnk;"+
			"run blnk;"+
			"bootm;"+																		//boot
			"fi'";																			//end alternate boot

		//env variables for memory setting
		protected const string BOOTARGS_HI_RW = "'console=ttyO2,115200n8 noinitrd rootwait=1 "+	//base bootargs
			"mtdparts=omap2-nand.0:2432k(U-Boot)ro,128k(U-Boot_Env),4352k(Kernel),204928k(File_System),45m(auxfs),-(FPGA_Prog) "+
			"ubi.mtd=File_System,2048 root=ubi0:crfs1 rootfstype=ubifs "+				//image in high memory
			"ubi.mtd=auxfs,2048 "	+
			"mem=364M vram=16M notifyk.vpssm3_sva=0xBF900000 ti816xfb.vram=0:16M "+
			"ip=off'";																	//read/write
		/// <summary>
		/// Same as BOOTARGS_HI_RW except the root volume is crfs0, which BackupUbootVars maps to
		/// the LO region.
		/// </summary>
		protected const string BOOTARGS_LO_RW = "'console=ttyO2,115200n8 noinitrd rootwait=1 "+	//base bootargs
			"mtdparts=omap2-nand.0:2432k(U-Boot)ro,128k(U-Boot_Env),4352k(Kernel),204928k(File_System),45m(auxfs),-(FPGA_Prog) "+
			"ubi.mtd=File_System,2048 root=ubi0:crfs0 rootfstype=ubifs "+				//image in low memory
			"ubi.mtd=auxfs,2048 " +
			"mem=364M vram=16M notifyk.vpssm3_sva=0xBF900000 ti816xfb.vram=0:16M " +
			"ip=off'";																	//read/write
		/// <summary>
		/// The read-only variants add ro to the Kernel and File_System partitions and an ro before
		/// rootfstype. These are the markers BackupUbootVars tests for.
		/// </summary>
		protected const string BOOTARGS_HI_RO = "'console=ttyO2,115200n8 noinitrd rootwait=1 "+	//base bootargs
			"mtdparts=omap2-nand.0:2432k(U-Boot)ro,128k(U-Boot_Env),4352k(Kernel)ro,204928k(File_System)ro,45m(auxfs),-(FPGA_Prog) "+
			"ubi.mtd=File_System,2048 root=ubi0:crfs1 ro rootfstype=ubifs "+			//image in high memory
			"ubi.mtd=auxfs,2048 "	+
			"mem=364M vram=16M notifyk.vpssm3_sva=0xBF900000 ti816xfb.vram=0:16M "+
			"ip=off'";																	//read/only
		/// <summary>
		/// Used by SetBootArgs for LO read-only, and substituted as the saved bootargs when the LO
		/// bootargs were read-write.
		/// </summary>
		protected const string BOOTARGS_LO_RO = "'console=ttyO2,115200n8 noinitrd rootwait=1 "+	//base bootargs
			"mtdparts=omap2-nand.0:2432k(U-Boot)ro,128k(U-Boot_Env),4352k(Kernel)ro,204928k(File_System)ro,45m(auxfs),-(FPGA_Prog) "+
			"ubi.mtd=File_System,2048 root=ubi0:crfs0 ro rootfstype=ubifs "+			//image in low memory
			"ubi.mtd=auxfs,2048 " +
			"mem=364M vram=16M notifyk.vpssm3_sva=0xBF900000 ti816xfb.vram=0:16M " +
			"ip=off'";																	//read/only

		//legacy enc uboot CRC
		protected const string UBOOT_CRC = "b46a95b3";
		/// <summary>
		/// Selected in SetUBootVars when UbootSegment.EncoderModel is "m".
		/// </summary>
		protected const string UBOOTM_CRC = "fc745432";
		/// <summary>
		/// Selected in SetUBootVars when UbootSegment.EncoderModel is "g".
		/// </summary>
		protected const string UBOOTMG_CRC = "7911e5fa";
		
		public const string DEFAULT_STATIC_IP_ADDR = "192.168.1.227";
		#endregion
	}
}
