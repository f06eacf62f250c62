/*
 * Loads a list of manual files from a plain text listing in which a line naming a product group
 * sets the subfolder for the file names that follow it. Each other non-blank line becomes a
 * DownloadInfo under the manuals directory, with the current subfolder and the line as its file
 * name, so Path on those entries yields where each manual belongs.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace NorteRex
{
	public class ManualsInfo
	{
		public List<DownloadInfo> ManualsList
		{
			get{return m_manualsList;}
		}

		private List<DownloadInfo> m_manualsList = null;
		
		public ManualsInfo()
		{
			m_manualsList = new List<DownloadInfo>();
		}

		/// <summary>
		/// Returns false when the file is missing or any exception occurs while reading; the list
		/// is cleared first, so a missing file leaves it empty and a read error leaves whatever
		/// entries were added before the failure.
		/// </summary>
		public bool Read(String path)
		{
			bool success = true;

			m_manualsList.Clear();
			if(File.Exists(path))
			{
				try
				{
					using (StreamReader sr = new StreamReader(path))
					{
						String line = sr.ReadLine();
						// File names that appear before the first group heading get an empty
						// subfolder, so their path is the manuals directory, a slash and the name.
						String subFolder = String.Empty;
						while(null != line)
						{
							line = line.Trim();
							// Headings match only exactly, after trimming and case-sensitively; a
							// heading switches the subfolder without adding an entry, and a later
							// heading replaces the earlier one for the lines after it.
							if(line == "QMOD")
							{
								subFolder = TkDir.QMOD_DIR;
								line = sr.ReadLine();
								continue;
							}
							else if(line == "TUNER")
							{
								subFolder = TkDir.TUNER_DIR;
								line = sr.ReadLine();
								continue;
							}
                            else if (line == "DX")
                            {
                                subFolder = TkDir.DX_DIR;
                                line = sr.ReadLine();
                                continue;
                            }
							else if(line == "DXL")
							{
								subFolder = TkDir.DXL_DIR;
								line = sr.ReadLine();
								continue;
							}
							else if(line == "QIPD")
							{
								subFolder = TkDir.QIPD_DIR;
								line = sr.ReadLine();
								continue;
							}
							else if(line == "TOOLBOX")
							{
								subFolder = TkDir.TOOLBOX_DIR;
								line = sr.ReadLine();
								continue;
							}
                            else if(line == "ATSC4K")
                            {
                                subFolder = TkDir.ATSC_4K_DIR;
                                line = sr.ReadLine();
                                continue;
                            }
                            else if(line == "ATSCSDI4I")
                            {
                                subFolder = TkDir.ATSC_SDI_4I_DIR;
                                line = sr.ReadLine();
                                continue;
                            }
                            else if(line == "IPSDI4I")
                            {
                                subFolder = TkDir.IP_SDI_4I_DIR;
                                line = sr.ReadLine();
                                continue;
                            }
                            else if(line == "ICC1TC")
                            {
                                subFolder = TkDir.ICC1TC_DIR;
                                line = sr.ReadLine();
                                continue;
                            }
                            else if(line == "ATSCMINI")
                            {
                                subFolder = TkDir.ATSC_MINI_DIR;
                                line = sr.ReadLine();
                                continue;
                            }
							// Blank lines are skipped, but repeated names are added again, so
							// duplicates in the file become duplicate entries.
							if(String.Empty != line)
							{
                                DownloadInfo dlInfo = new DownloadInfo();
								dlInfo.Dir = TkDir.MANUALS_DIR;
								dlInfo.SubDir = subFolder;
								dlInfo.FileName = line;
								m_manualsList.Add(dlInfo);
							}
							line = sr.ReadLine();
						}
					}
				}
				catch(Exception)
				{
					success = false;
				}
			}
			else
			{
				success = false;
			}
			return success;
		}
	}
}
