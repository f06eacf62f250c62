/*
 * Runs the decoder-pack update tab of the main form: it picks a firmware pack type from the
 * selected unit tab, lets the user pick a local pack folder, starts pack downloads through
 * m_sftpMgr, records which pack version is active, and enables or disables groups of controls
 * while work runs. Pack and directory types are worked out again in each handler from
 * tabControlUnits.SelectedIndex, with QIPD as the fallback. The active version is kept as a
 * per-pack file under the APP_DATA directory whose content is the name of a versioned config file
 * in the pack directory. CreateTbDecConfigFile and SelectTbDecConfig write that file,
 * ReadTbDecConfigFile rebuilds the matching TbDecConfiguration field, and FillComboBoxQipdPack and
 * SelectComboBoxQipdPack keep comboBoxQipdPack in step with the folder and that field.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;
using System.IO;
using System.Net.Sockets;

namespace NorteRex
{
    public partial class TkForm : Form
    {
        #region TB DEC FULL

        /// <summary>
        /// Runs the full decoder update dialog for one unit. It blocks the caller until the dialog
        /// reports Finished and returns true only when the dialog closed with OK. Any exception is
        /// shown, and the result then stays None, so the method returns false.
        /// </summary>
        private bool ShowDecoderFullDlg( UnitInfo uInfo )
        {
            // The full pack only tells the 4K tab apart from all others, so every tab other than
            // ATSC_4K, SDI and MINI included, gets the QIPD full pack.
            FwPack packType = FwPack.QIPD_DEC_FULL;
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K )    // 4K decoder
            {
                packType = FwPack.ATSC_4K_DEC_FULL;
            }

            // Stays None if anything throws before the dialog's result is read, which makes the
            // method return false.
            DialogResult ret = DialogResult.None;
            try
            {
                // Controls are turned off before the dialog opens because the wait loop below
                // pumps messages, so without this the user could start other work or switch units
                // while the update runs; the finally block turns them back on even after an
                // exception.
                EnableControl( m_enableUnits, false );
                EnableTbDecUpdateControls( false );
                EnableTbTCUpdateControls( false );
                EnableAllConnectControls( false );
                EnableMenuItems( false );
                EnableActionTab( ActionTab.TB_DEC_UPDATE, false );
                buttonQipdPackCancel.Enabled = false;


                string displayName = string.Format( "{0}, {1}", uInfo.Name, uInfo.IpAddress.ToString() );
                // The dialog is given the download file name with every ".zip" replaced by ".bin",
                // for example "pack.zip" becomes "pack.bin".
                string filename = m_verInfo.GetDownloadInfo(packType).FileName.Replace(".zip",".bin");
                DownloadInfo dlInfo = m_verInfo.GetDownloadInfo( packType );
                // The last dialog argument is just the checked state of internalToolStripMenuItem.
                bool isIp = internalToolStripMenuItem.CheckState == CheckState.Checked;

                {
                    DecFullDlg dlg =  new DecFullDlg( packType, displayName, filename, dlInfo, isIp );
                    // The dialog starts downloads by calling back into TbDecFullDownload, which
                    // marshals itself onto the UI thread, so the callback may be raised from any
                    // thread.
                    dlg.DownloadHandler = TbDecFullDownload;
                    dlg.ClearQipdInitDecControls();
                    dlg.StartPosition = FormStartPosition.Manual;
                    // Centres the dialog over this form, for example a form at X=100 with
                    // Width=800 and a dialog 400 wide gives X = 100 + (800 - 400) / 2 = 300.
                    dlg.Location = new System.Drawing.Point(
                        Location.X + (Width - dlg.Width) / 2,
                        Location.Y + (Height - dlg.Height) / 2);
                    // Shown modeless so the loop below can keep this method waiting while the form
                    // and the dialog go on handling input.
                    dlg.Show(this);
                    while( !dlg.Finished )
                    {
                        // DoEvents lets the dialog and queued BeginInvoke calls run so that
                        // Finished can become true; without it the UI thread would be stuck in
                        // this loop. The 100 ms sleep keeps the loop from spinning the CPU, and
                        // other handlers can run here too, which is why the controls were disabled
                        // first.
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    // The result is read before Dispose, while the dialog object is still whole.
                    ret = dlg.DialogResult;
                    dlg.Dispose();
                    
                }
            }
            catch (Exception exc)
            {
                // After the error box the method goes on to return false, unless the dialog's
                // result had already been read.
                MessageBox.Show(exc.ToString(), TkMisc.TOOLBOX_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                EnableControl( m_enableUnits, true );
                EnableTbDecUpdateControls( true );
                EnableTbTCUpdateControls(true);
                EnableAllConnectControls( true );
                EnableMenuItems( true );
                EnableActionTab( ActionTab.TB_DEC_UPDATE, true );
                EnableActionTab(ActionTab.TC_UPDATE,true);
                buttonQipdPackCancel.Enabled = true;
            }
            // Only OK counts as success; Cancel, None or any other result returns false.
            if(ret != DialogResult.OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the full-pack download when the decoder dialog asks for it, showing progress on
        /// the dialog's label and bar.
        /// </summary>
        private void TbDecFullDownload( object sender, EventArgs e )
        {            
            // When called off the UI thread it re-posts itself with the same arguments through
            // BeginInvoke and returns; the posted call then passes this test and does the work.
            if( this.InvokeRequired )
            {
                BeginInvoke(new Action<object, EventArgs>(TbDecFullDownload), new[] {sender, e});
                return;
            }
            // Same 4K-versus-other mapping as ShowDecoderFullDlg, so the file downloaded matches
            // the file name the dialog was given.
            FwPack packType = FwPack.QIPD_DEC_FULL;
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K )    // 4K decoder
            {
                packType = FwPack.ATSC_4K_DEC_FULL;
            }            

            // Clears old temporary zip files first, as both download buttons also do.
            DeleteTempZipFiles();

            DownloadInfo dlInfo = m_verInfo.GetDownloadInfo( packType );
            // The dialog's bar runs until DownloadFinished shows the end.
            SetLabel( TkCtrlId.LBL_QIPD_DEC_FULL_DOWNLOAD, "Downloading ..." );
            SetProgressBarStyle( TkCtrlId.PB_QIPD_DEC_FULL, ProgressBarStyle.Marquee );
            // Unlike buttonQipdDownload_Click, this path always takes FileName with Path(false)
            // and never the internal server variant.
            m_sftpMgr.ExecuteDownloadFile( packType, dlInfo.FileName, dlInfo.Path(false) );
        }


        #endregion



        /// <summary>
        /// Sets the shared m_updateCancel flag and, when an update object exists, signals it in the
        /// way its runtime type supports.
        /// </summary>
        private void buttonQipdPackCancel_Click( object sender, EventArgs e )
        {
            m_updateCancel = true;

            // GetType() == typeof matches only that exact class, so an object of any other type, a
            // derived one included, and a null m_tcpUpdate get only the flag set above.
            if( m_tcpUpdate != null && m_tcpUpdate.GetType() == typeof( AppBlTcpUpdate ) )
            {
                ((AppBlTcpUpdate)m_tcpUpdate).Cancel();
            }
            else if(m_tcpUpdate != null && m_tcpUpdate.GetType() == typeof(TbDecUpdate))
            {
                ((TbDecUpdate)m_tcpUpdate).CancelFlag = true;
            }
        }

        /// <summary>
        /// Lets the user choose the local folder for the current tab's packs, saves it, and reloads
        /// the version list and active config from it.
        /// </summary>
        private void buttonQipdUpdateFolder_Click( object sender, EventArgs e )
        {
            // The pack type and the directory type below are chosen by parallel chains on the same
            // tab index, for example the ATSC_MINI tab gives FwPack.ATSC_MINI and
            // DirType.ATSC_MINI_PACK; a new tab must be added to both.
            FwPack packType = FwPack.QIPD_DEC;
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K )    // 4K decoder
            {
                packType = FwPack.ATSC_4K_DEC;
            }
            else if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I )
            {
                packType = FwPack.ATSC_SDI_4I;
            }
            else if( tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I )
            {
                packType = FwPack.IP_SDI_4I;
            }
            else if ( tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC )
            {
                packType = FwPack.ICC1TC;
            }
            else if ( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI )
            {
                packType = FwPack.ATSC_MINI;
            }

            DirType dirType = DirType.QIPD_PACK;
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K )    // 4K decoder
            {
                dirType = DirType.ATSC_4K_PACK;
            }
            else if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I )
            {
                dirType = DirType.ATSC_SDI_4I_PACK;
            }
            else if( tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I )
            {
                dirType = DirType.IP_SDI_4I_PACK;
            }
            else if ( tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC )
            {
                dirType = DirType.ICC1TC_PACK;
            }
            else if ( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI )
            {
                dirType = DirType.ATSC_MINI_PACK;
            }

            string path = string.Empty;
            try
            {
                // The browser opens at the folder currently stored for this pack type.
                folderBrowserDialog1.SelectedPath = m_directories.GetDir(dirType);
                if(folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                {
                    path = folderBrowserDialog1.SelectedPath;
                    // These are case-sensitive substring tests on the whole path: any path with
                    // "ProgramData" is refused unless it also contains the ToolKit folder under
                    // ProgramData\CR, and any path with "Program Files" or "Windows" anywhere,
                    // such as "D:\Windows Builds", is refused.
                    if( (path.Contains( "ProgramData" ) && !path.Contains( @"ProgramData\CR\ToolKit" )) || path.Contains( "Program Files" ) || path.Contains( "Windows" ) )
                    {
                        MessageBox.Show( String.Format( "Please pick a directory other than {0}.", path ), "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                        // An empty path means nothing after this point is saved or reloaded.
                        path = string.Empty;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show( ex.ToString(), "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            if(path != string.Empty)
            {
                // ICC1TC paths are shown on the TC tab's label, all other packs on the decoder
                // tab's label.
                if (dirType == DirType.ICC1TC_PACK)
                {
                    labelTCUpdateDir.Text = path;
                }
                else
                {
                    labelQipdUpdateDir.Text = path;
                }
                // The new folder is stored and written to disk before the local version is read,
                // since later steps look the folder up through m_directories.
                m_directories.SetDir(dirType, path);
                m_directories.Write();
                m_verInfo.SetLocalTbDecVersion( packType );
                // Passing overwrite true points the active config at the local version just read
                // from the new folder, replacing any earlier choice; ReadTbDecConfigFile then
                // loads it.
                CreateTbDecConfigFile( packType, true );
                ReadTbDecConfigFile( packType );
                // The list is rebuilt from the new folder first so that SelectComboBoxQipdPack can
                // find the loaded config's version in it.
                FillComboBoxQipdPack( packType );
                SelectComboBoxQipdPack( packType );
                SetTbDecDownload( packType );
            }
        }

        /// <summary>
        /// Starts the pack download for the current unit tab after clearing the tab's status and
        /// disabling units, connection controls, menus and the decoder tab; nothing here turns them
        /// back on.
        /// </summary>
        private void buttonQipdDownload_Click( object sender, EventArgs e )
        {
            ClearTbDecUpdateControls();

            EnableControl( m_enableUnits, false );
            EnableAllConnectControls( false );
            EnableMenuItems( false );
            EnableActionTab( ActionTab.TB_DEC_UPDATE, false );

            DeleteTempZipFiles();

            FwPack packType = FwPack.QIPD_DEC;
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K )    // 4K decoder
            {
                packType = FwPack.ATSC_4K_DEC;
            }
            else if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I )
            {
                packType = FwPack.ATSC_SDI_4I;
            }
            else if( tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I )
            {
                packType = FwPack.IP_SDI_4I;
            }
            else if ( tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC )
            {
                packType = FwPack.ICC1TC;
            }
            else if ( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI )
            {
                packType = FwPack.ATSC_MINI;
            }

            DownloadInfo dlInfo = m_verInfo.GetDownloadInfo( packType );
            // UseInternalServerVersion picks between the internal name with Path(true) and the
            // public name with Path(false).
            if (UseInternalServerVersion(packType))
            {
                m_sftpMgr.ExecuteDownloadFile( packType, dlInfo.IntlFileName, dlInfo.Path(true) );
            }
            else
            {
                m_sftpMgr.ExecuteDownloadFile( packType, dlInfo.FileName, dlInfo.Path(false) );
            }
        }

        /// <summary>
        /// Same flow as buttonQipdDownload_Click but fixed to the ICC1TC pack whatever tab is
        /// selected, clearing and disabling the TC tab's controls instead of the decoder tab's.
        /// </summary>
        private void buttonTCDownload_Click(object sender, EventArgs e)
        {
            ClearTbTCUpdateControls();

            EnableControl(m_enableUnits, false);
            EnableAllConnectControls(false);
            EnableMenuItems(false);
            EnableActionTab(ActionTab.TC_UPDATE, false);

            DeleteTempZipFiles();

            FwPack packType = FwPack.ICC1TC;


            DownloadInfo dlInfo = m_verInfo.GetDownloadInfo(packType);
            if (UseInternalServerVersion(packType))
            {
                m_sftpMgr.ExecuteDownloadFile(packType, dlInfo.IntlFileName, dlInfo.Path(true));
            }
            else
            {
                m_sftpMgr.ExecuteDownloadFile(packType, dlInfo.FileName, dlInfo.Path(false));
            }
        }

        /// <summary>
        /// SelectionChangeCommitted is raised for user choices only, not when code sets
        /// SelectedIndex, so the refills in FillComboBoxQipdPack and SelectComboBoxQipdPack do not
        /// re-enter here.
        /// </summary>
        private void comboBoxQipdPack_SelectionChangeCommitted( object sender, EventArgs e )
        {
            // These are separate if statements, so the last test that matches decides the pack,
            // and QIPD_DEC stays when none does.
            FwPack packType = FwPack.QIPD_DEC;
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K )    // 4K decoder
            {
                packType = FwPack.ATSC_4K_DEC;
            }
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I )
            {
                packType = FwPack.ATSC_SDI_4I;
            }
            if( tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I )
            {
                packType = FwPack.IP_SDI_4I;
            }
            if ( tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC )
            {
                packType = FwPack.ICC1TC;
            }
            if ( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                packType = FwPack.ATSC_MINI;
            }

            // The config is reloaded only after the choice was written, so a failed write leaves
            // the loaded config as it was.
            if( SelectTbDecConfig( packType ) )
            {
                ReadTbDecConfigFile( packType );
            }
        }

        /// <summary>
        /// Refills the list on each mouse press before it drops down, so files added to the folder
        /// since the last fill show up while the current choice is kept when still present.
        /// </summary>
        private void comboBoxQipdPack_MouseDown( object sender, MouseEventArgs e )
        {
            FwPack packType = FwPack.QIPD_DEC;
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_4K )    // 4K decoder
            {
                packType = FwPack.ATSC_4K_DEC;
            }
            if( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_SDI_4I )
            {
                packType = FwPack.ATSC_SDI_4I;
            }
            if( tabControlUnits.SelectedIndex == (int)UnitTab.IP_SDI_4I )
            {
                packType = FwPack.IP_SDI_4I;
            }
            if ( tabControlUnits.SelectedIndex == (int)UnitTab.ICC1TC )
            {
                packType = FwPack.ICC1TC;
            }
            if ( tabControlUnits.SelectedIndex == (int)UnitTab.ATSC_MINI)
            {
                packType = FwPack.ATSC_MINI;
            }

            FillComboBoxQipdPack( packType );
        }

        /// <summary>
        /// Makes the version chosen in comboBoxQipdPack the active one by writing its versioned
        /// file name into the pack's file under APP_DATA. Returns false, showing an error box for
        /// the first two, when nothing is selected, when the versioned file is missing from the
        /// pack folder, or when the write fails.
        /// </summary>
        private bool SelectTbDecConfig( FwPack packType )
        {
            if( comboBoxQipdPack.SelectedItem == null )
            {
                MessageBox.Show("No update configuration found.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            DirType dirType = DirType.QIPD_PACK;
            if( packType == FwPack.ATSC_4K_DEC )
            {
                dirType = DirType.ATSC_4K_PACK;
            }
            else if( packType == FwPack.ATSC_SDI_4I )
            {
                dirType = DirType.ATSC_SDI_4I_PACK;
            }
            else if( packType == FwPack.IP_SDI_4I )
            {
                dirType = DirType.IP_SDI_4I_PACK;
            }
            else if ( packType == FwPack.ICC1TC )
            {
                dirType = DirType.ICC1TC_PACK;
            }
            else if ( packType == FwPack.ATSC_MINI )
            {
                dirType = DirType.ATSC_MINI_PACK;
            }

            string ver = comboBoxQipdPack.SelectedItem.ToString();

            // The versioned name is prefix, "-", version, ".txt", for example version "1.2.3" on
            // the 4K pack gives "atsc4kconfig-1.2.3.txt".
            string configFn = "qipdconfig-" + ver + ".txt";
            if( dirType == DirType.ATSC_4K_PACK )
            {
                configFn = "atsc4kconfig-" + ver + ".txt";
            }
            else if( dirType == DirType.ATSC_SDI_4I_PACK )
            {
                configFn = "atscsdi4iconfig-" + ver + ".txt";
            }
            else if( dirType == DirType.IP_SDI_4I_PACK )
            {
                configFn = "ipsdi4iconfig-" + ver + ".txt";
            }
            else if ( dirType == DirType.ICC1TC_PACK )
            {
                configFn = "icc1tcconfig-" + ver + ".txt";
            }
            else if ( dirType == DirType.ATSC_MINI_PACK )
            {
                configFn = "atscminiconfig-" + ver + ".txt";
            }

            string configFp = Path.Combine( m_directories.GetDir( dirType ), configFn );
            if( !File.Exists( configFp ) )
            {
                MessageBox.Show("Selected configuration not found.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // These names must match the ones in CreateTbDecConfigFile; for ATSC_SDI_4I this name
            // has underscores while the versioned name above does not.
            string fn = "qipdconfig.txt";
            if( packType == FwPack.ATSC_4K_DEC )
            {
                fn = "atsc4kconfig.txt";
            }
            else if( packType == FwPack.ATSC_SDI_4I )
            {
                fn = "atsc_sdi_4iconfig.txt";
            }
            else if( packType == FwPack.IP_SDI_4I )
            {
                fn = "ipsdi4iconfig.txt";
            }
            else if ( packType == FwPack.ICC1TC )
            {
                fn = "icc1tcconfig.txt";
            }
            else if ( packType == FwPack.ATSC_MINI )
            {
                fn = "atscminiconfig.txt";
            }

            string fp = Path.Combine( m_directories.GetDir( DirType.APP_DATA ), fn );
            try
            {
                // WriteAllText replaces the whole file, whose content is just the versioned file
                // name.
                File.WriteAllText( fp, configFn );
                return true;
            }
            catch( Exception )
            {
                // A failed write shows no message; the caller only sees false.
                return false;
            }
        }

        /// <summary>
        /// Replaces the stored TbDecConfiguration for the given pack with a fresh one and returns
        /// whether its Read succeeded. A failed Read sets the field to null, and
        /// SelectComboBoxQipdPack then leaves the combo box alone for that pack.
        /// </summary>
        private bool ReadTbDecConfigFile( FwPack packType )
        {
            // Pack types outside the six handled here, such as the full-pack types, fall through
            // with false.
            bool result = false;
            try
            {
                if( packType == FwPack.QIPD_DEC )
                {
                    m_qipdConfig = new TbDecConfiguration( packType );
                    if( !m_qipdConfig.Read() )
                    {
                        m_qipdConfig = null;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else if( packType == FwPack.ATSC_4K_DEC )
                {
                    m_atsc4kConfig = new TbDecConfiguration( packType );
                    if( !m_atsc4kConfig.Read() )
                    {
                        m_atsc4kConfig = null;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else if( packType == FwPack.ATSC_SDI_4I )
                {
                    m_atscsdi4iConfig = new TbDecConfiguration( packType );
                    if( !m_atscsdi4iConfig.Read() )
                    {
                        m_atscsdi4iConfig = null;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else if( packType == FwPack.IP_SDI_4I )
                {
                    m_ipsdi4iConfig = new TbDecConfiguration( packType );
                    if( !m_ipsdi4iConfig.Read() )
                    {
                        m_ipsdi4iConfig = null;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else if ( packType == FwPack.ICC1TC )
                {
                    m_icc1tcConfig = new TbDecConfiguration( packType );
                    if ( !m_icc1tcConfig.Read() )
                    {
                        m_icc1tcConfig = null;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else if ( packType == FwPack.ATSC_MINI )
                {
                    m_atscminiConfig = new TbDecConfiguration( packType );
                    if ( !m_atscminiConfig.Read() )
                    {
                        m_atscminiConfig = null;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            catch( Exception )
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Writes the pack's file under APP_DATA so it names the versioned config for the local
        /// version in m_verInfo. With overwrite false an existing file is left as it is and the
        /// result is true; otherwise the result is false when the local version is empty or the
        /// write throws.
        /// </summary>
        private bool CreateTbDecConfigFile( FwPack packType, bool overwrite )
        {
            string configFn = "qipdconfig.txt";
            if( packType == FwPack.ATSC_4K_DEC )
            {
                configFn = "atsc4kconfig.txt";
            }
            else if( packType == FwPack.ATSC_SDI_4I )
            {
                configFn = "atsc_sdi_4iconfig.txt";
            }
            else if( packType == FwPack.IP_SDI_4I )
            {
                configFn = "ipsdi4iconfig.txt";
            }
            else if ( packType == FwPack.ICC1TC )
            {
                configFn = "icc1tcconfig.txt";
            }
            else if ( packType == FwPack.ATSC_MINI )
            {
                configFn = "atscminiconfig.txt";
            }

            bool result = false;
            string fp = Path.Combine( m_directories.GetDir( DirType.APP_DATA ), configFn );
            if( !File.Exists( fp ) || overwrite )
            {
                DownloadInfo dlInfo = m_verInfo.GetDownloadInfo( packType );
                // Get the version
                if( !string.IsNullOrEmpty( dlInfo.LocalVersion.One ) )
                {
                    try
                    {
                        using( StreamWriter configFile = new StreamWriter( fp ) )
                        {
                            string fn = string.Empty;

                            // For example QIPD_DEC with local version "2.0.1" writes
                            // "qipdconfig-2.0.1.txt" followed by CR LF.
                            if( packType == FwPack.QIPD_DEC )
                            {
                                fn = "qipdconfig-" + dlInfo.LocalVersion.One + ".txt\r\n";
                            }
                            else if( packType == FwPack.ATSC_4K_DEC )
                            {
                                fn = "atsc4kconfig-" + dlInfo.LocalVersion.One + ".txt\r\n";
                            }
                            else if( packType == FwPack.ATSC_SDI_4I )
                            {
                                fn = "atscsdi4iconfig-" + dlInfo.LocalVersion.One + ".txt\r\n";
                            }
                            else if( packType == FwPack.IP_SDI_4I )
                            {
                                fn = "ipsdi4iconfig-" + dlInfo.LocalVersion.One + ".txt\r\n";
                            }
                            else if ( packType == FwPack.ICC1TC )
                            {
                                fn = "icc1tcconfig-" + dlInfo.LocalVersion.One + ".txt\r\n";
                            }
                            else if ( packType == FwPack.ATSC_MINI )
                            {
                                fn = "atscminiconfig-" + dlInfo.LocalVersion.One + ".txt\r\n";
                            }

                            configFile.Write( fn );
                        }
                        // Set only after the using block has flushed and closed the writer; an
                        // exception on writing or closing skips this and leaves false.
                        result = true;
                    }
                    catch( Exception )
                    {
                    }
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds comboBoxQipdPack from the config files in the pack's folder, keeping the
        /// earlier choice when that version is still listed.
        /// </summary>
        private void FillComboBoxQipdPack( FwPack packType )
        {
            string lastSelected = string.Empty;
            if( comboBoxQipdPack.SelectedItem != null )
            {
                lastSelected = comboBoxQipdPack.SelectedItem.ToString();
            }
            comboBoxQipdPack.Items.Clear();

            DirType dirType = DirType.QIPD_PACK;
            if( packType == FwPack.ATSC_4K_DEC )
            {
                dirType = DirType.ATSC_4K_PACK;
            }
            else if( packType == FwPack.ATSC_SDI_4I )
            {
                dirType = DirType.ATSC_SDI_4I_PACK;
            }
            else if( packType == FwPack.IP_SDI_4I )
            {
                dirType = DirType.IP_SDI_4I_PACK;
            }
            else if ( packType == FwPack.ICC1TC )
            {
                dirType = DirType.ICC1TC_PACK;
            }
            else if ( packType == FwPack.ATSC_MINI )
            {
                dirType = DirType.ATSC_MINI_PACK;
            }

            FileInfo[] filesInfo = TkDir.GetConfigFiles( dirType );
            if( filesInfo != null )
            {
                foreach( FileInfo fi in filesInfo )
                {
                    // Only files whose names yield a version are listed, in the order
                    // TkDir.GetConfigFiles returns them; the list is not sorted here.
                    string ver = TriPartVersion.Parse( fi.Name );
                    if( !string.IsNullOrEmpty( ver ) )
                    {
                        comboBoxQipdPack.Items.Add( ver );
                    }
                }
            }

            int selectedIdx = -1;

            if( lastSelected != string.Empty )
            {
                // IndexOf compares the stored strings for equality, so only an exact version match
                // keeps the earlier choice.
                selectedIdx = comboBoxQipdPack.Items.IndexOf( lastSelected );
            }

            // When the earlier choice is gone the last item is chosen, for example earlier "1.0.5"
            // with items "1.1.0" and "1.2.0" gives index 1, that is "1.2.0"; an empty list leaves
            // -1.
            if( ( selectedIdx == -1 ) && ( comboBoxQipdPack.Items.Count > 0 ) )
            {
                selectedIdx = comboBoxQipdPack.Items.Count - 1;
            }

            // Setting -1 clears the selection, so SelectTbDecConfig will report that no
            // configuration was found.
            comboBoxQipdPack.SelectedIndex = selectedIdx;
        }

        /// <summary>
        /// Selects in comboBoxQipdPack the version named by the loaded config for this pack,
        /// leaving the current choice unchanged when no config is loaded, the name yields no
        /// version or that version is not listed.
        /// </summary>
        private void SelectComboBoxQipdPack( FwPack packType )
        {
            TbDecConfiguration cf = null;
            if( packType == FwPack.QIPD_DEC )
            {
                cf = m_qipdConfig;
            }
            else if( packType == FwPack.ATSC_4K_DEC )
            {
                cf = m_atsc4kConfig;
            }
            else if( packType == FwPack.ATSC_SDI_4I )
            {
                cf = m_atscsdi4iConfig;
            }
            else if( packType == FwPack.IP_SDI_4I )
            {
                cf = m_ipsdi4iConfig;
            }
            else if( packType == FwPack.ICC1TC )
            {
                cf = m_icc1tcConfig;
            }
            else if( packType == FwPack.ATSC_MINI )
            {
                cf = m_atscminiConfig;
            }

            if( ( cf != null ) && ( cf.ConfigFilename != null ) && ( cf.ConfigFilename != string.Empty ) )
            {
                string ver = TriPartVersion.Parse( cf.ConfigFilename );
                if( !string.IsNullOrEmpty( ver ) )
                {
                    int idx = comboBoxQipdPack.Items.IndexOf( ver );
                    if( idx > -1 )
                    {
                        comboBoxQipdPack.SelectedIndex = idx;
                    }
                }
            }
        }

        private void EnableTabControls( bool enabled )
        {
            EnableControl( m_enableUnits, enabled );
            EnableControl( tabControlActions, enabled );
        }

        private void EnableAllConnectControls( bool enabled )
        {
            EnableControl( radioBtnInternet, enabled );
            EnableControl( radioBtnSerial, enabled );
            EnableControl( comboBoxAdapter, enabled );
            EnableControl( radioBtnEthernet, enabled );
            EnableControl( buttonRefresh, enabled );
            EnableControl( buttonAddIp, enabled );
            EnableControl( buttonRemoveIp, enabled );
            EnableControl( comboBoxUserIps, enabled );
            EnableControl( buttonAddIp, enabled );
            EnableControl( buttonRemoveIp, enabled );
            EnableControl( registerToolStripMenuItem, enabled );

            // buttonRefresh.Tag must hold a boxed int for this cast to work. The USB radio button
            // follows its own rule rather than the enabled argument: it is on only when the Tag is
            // 0 and m_lanInfo reports a USB adapter, and it is off when m_lanInfo is null.
            bool enableUsb = (int)buttonRefresh.Tag == 0;
            if( m_lanInfo != null )
            {
                radioBtnUsb.Enabled = enableUsb && m_lanInfo.GetUsbAdapter() != null;
            }
            else
            {
                radioBtnUsb.Enabled = false;
            }
        }

        /// <summary>
        /// Turns the download and refresh buttons of every tab on or off together, with the menu
        /// items as well.
        /// </summary>
        private void EnableAllDownloadControls( bool enabled )
        {
            EnableControl( buttonUpdateDownload, enabled );
            EnableControl( buttonDxlUpdateDownload, enabled );
            EnableControl( buttonQipdDownload, enabled );
            EnableControl( buttonDownload, enabled );
            EnableControl( buttonRefreshVersions, enabled );
            EnableControl( buttonManualsDownload, enabled );

            EnableMenuItems( enabled );
        }


        private void EnableMenuItems( bool enabled )
        {
            EnableControl( updateToolStripMenuItem, enabled );
            EnableControl( internalToolStripMenuItem, enabled );            
        }

        /// <summary>
        /// Routes the request to the tab's own control group; TFTP, DRIVER, SERVER, COMMAND and any
        /// other value change nothing.
        /// </summary>
        private void EnableActionTab( ActionTab tabId, bool enabled )
        {
            switch( tabId )
            {
                case ActionTab.QMOD_UPDATE:
                    EnableQmodUpdateControls( enabled );
                    break;
                case ActionTab.QMOD_DEBUG:
                    EnableDebugControls( enabled );
                    break;
                case ActionTab.QMOD_ADVANCED:
                    EnableAdvancedControls( enabled );
                    break;
                case ActionTab.TUNER_FW_PACK:
                    EnableTunerFwPackControls( enabled );
                    break;
                case ActionTab.DXL_UPDATE:
                    EnableDxlUpdateControls( enabled );
                    break;
                case ActionTab.TB_DEC_ADV_UPDATE:
                    EnableTbDecAdvUpdateControls( enabled );
                    break;
                case ActionTab.TB_DEC_UPDATE:
                    EnableTbDecUpdateControls( enabled );
                    break;
                case ActionTab.MANUALS:
                    EnableManualsControls( enabled );
                    break;
                case ActionTab.QIPD_CH_MAP:
                    EnableQipdChMapControls( enabled );
                    break;
                case ActionTab.TC_UPDATE:
                    EnableTbTCUpdateControls( enabled );
                    break;
                case ActionTab.TFTP:
                case ActionTab.DRIVER:
                case ActionTab.SERVER:
                case ActionTab.COMMAND:
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the selected page to its action tab through fixed positions in m_tabPages.
        /// Positions 1, 7, 8 and 9 are not handled here, and DRIVER has no controls in
        /// EnableActionTab.
        /// </summary>
        private void EnableCurrentActionTab( bool enabled )
        {
            TabPage tabPage = tabControlActions.SelectedTab;
            if( tabPage == m_tabPages[(int)ActionTab.QMOD_UPDATE] )
            {
                EnableActionTab( ActionTab.QMOD_UPDATE, enabled );

            }
            else if( tabPage == m_tabPages[(int)ActionTab.QMOD_DEBUG] )
            {
                EnableActionTab( ActionTab.QMOD_DEBUG, enabled );
            }
            else if( tabPage == m_tabPages[(int)ActionTab.QMOD_ADVANCED] )
            {
                EnableActionTab( ActionTab.QMOD_ADVANCED, enabled );
            }
            else if( tabPage == m_tabPages[(int)ActionTab.TUNER_FW_PACK] )
            {
                EnableActionTab( ActionTab.TUNER_FW_PACK, enabled );
            }
            else if( tabPage == m_tabPages[(int)ActionTab.DXL_UPDATE] )
            {
                EnableActionTab( ActionTab.DXL_UPDATE, enabled );
            }
            else if( tabPage == m_tabPages[(int)ActionTab.TB_DEC_ADV_UPDATE] )
            {
                EnableActionTab( ActionTab.TB_DEC_ADV_UPDATE, enabled );
            }
            else if( tabPage == m_tabPages[(int)ActionTab.TB_DEC_UPDATE] )
            {
                EnableActionTab( ActionTab.TB_DEC_UPDATE, enabled );
            }
            else if(tabPage == m_tabPages[(int)ActionTab.TC_UPDATE] )
            {
                EnableActionTab( ActionTab.TC_UPDATE, enabled );
            }
            else if( tabPage == m_tabPages[(int)ActionTab.QIPD_CH_MAP] )
            {
                EnableActionTab( ActionTab.QIPD_CH_MAP, enabled );
            }
            else if( tabPage == m_tabPages[(int)ActionTab.DRIVER] )
            {
                EnableActionTab( ActionTab.DRIVER, enabled );
            }            
        }

        /// <summary>
        /// Each per-tab method here also sets m_enableActions, so turning off any one tab turns off
        /// that shared group as well.
        /// </summary>
        private void EnableQmodUpdateControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( buttonUpdateBrowse, enabled );
            EnableControl( buttonUpdateDownload, enabled );
            EnableControl( buttonStartUpdate, enabled );
            EnableControl( buttonSkipUpdate, enabled );
            EnableControl( comboBoxQmodVer, enabled );
        }

        private void EnableDxlUpdateControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( buttonDxlUpdateFolder, enabled );
            EnableControl( buttonDxlUpdateDownload, enabled );
            EnableControl( checkBoxUpdateApp, enabled );
            EnableControl( checkBoxUpdateBl, enabled );
            EnableControl( comboBoxDxlAppVer, enabled );
            EnableControl( comboBoxDxlBlVer, enabled );
            EnableControl( buttonDxlUpdateStart, enabled );
            EnableControl( buttonCancelDxl, enabled );
            EnableControl( registerToolStripMenuItem, enabled );
        }

        private void EnableTbDecAdvUpdateControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( checkBoxQipdApp, enabled );
            EnableControl( checkBoxQipdBl, enabled );
            EnableControl( comboBoxQipdApp, enabled );
            EnableControl( comboBoxQipdBl, enabled );
            EnableControl( buttonQipdStart, enabled );
            EnableControl( registerToolStripMenuItem, enabled );
        }

        /// <summary>
        /// ShowDecoderFullDlg calls this directly and again through EnableActionTab with
        /// TB_DEC_UPDATE.
        /// </summary>
        private void EnableTbDecUpdateControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( buttonQipdUpdateFolder, enabled );
            EnableControl( buttonQipdDownload, enabled );
            EnableControl( comboBoxQipdPack, enabled );
            EnableControl( buttonQipdPackStart, enabled );
            EnableControl( registerToolStripMenuItem, enabled );
        }

        /// <summary>
        /// Also reached through EnableActionTab with TC_UPDATE, which ShowDecoderFullDlg uses when
        /// it re-enables controls.
        /// </summary>
        private void EnableTbTCUpdateControls(bool enabled)
        {
            EnableControl(m_enableActions, enabled);
            EnableControl(buttonTCUpdateFolder, enabled);
            EnableControl(buttonTCDownload, enabled);
            EnableControl(checkBoxTCApp, enabled);
            EnableControl(checkBoxTCBl, enabled);
            EnableControl(comboBoxTCApp, enabled);
            EnableControl(comboBoxTCBl, enabled);
            EnableControl(buttonTCStart, enabled);
            EnableControl(registerToolStripMenuItem, enabled);
        }

        private void EnableQipdChMapControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( radioBtnQipd, enabled );
            EnableControl( radioBtnQipdFile, enabled );
            EnableControl( comboBoxQipdChMap, enabled );
            EnableControl( buttonQipdCreateFile, enabled );
            EnableControl( buttonQipdGetFile, enabled );
            EnableControl( buttonQipdAdd, enabled );
            EnableControl( buttonQipdRemove, enabled );
            EnableControl( buttonQipdSend, enabled );
            EnableControl( textBoxQipdCh, enabled );
            EnableControl( textBoxQipdChName, enabled );
            EnableControl( textBoxQipdProg, enabled );
            EnableControl( textBoxQipdIpAddr, enabled );
            EnableControl( textBoxQipdPort, enabled );
            EnableControl( comboBoxQipdMode, enabled );
        }

        private void EnableAdvancedControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( buttonSendClone, enabled );
            EnableControl( buttonCloneBrowse, enabled );
            EnableControl( buttonCloneCreate, enabled );
            EnableControl( buttonCloneRead, enabled );
            EnableControl( checkBoxOmitIp, enabled );
            EnableControl( comboBoxGetClone, enabled );
            EnableControl( comboBoxSendClone, enabled );
        }

        private void EnableDebugControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( buttonClearDbgPkg, enabled );
            EnableControl( buttonViewDbgFile, enabled );
            EnableControl( buttonOpenDbgFolder, enabled );
            EnableControl( buttonGetDbgPkg, enabled );
            EnableControl( comboBoxDbgPkg, enabled );
        }

        private void EnableTunerFwPackControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( buttonDownloadBrowse, enabled );
            EnableControl( buttonDownload, enabled );
            EnableControl( buttonOpenFolder, enabled );
            EnableControl( radioBtnAtscP1, enabled );
            EnableControl( radioBtnAtsc4, enabled );
            EnableControl( radioBtnAtscPSdi, enabled );
            EnableControl( radioBtnAtscSdi4, enabled );
        }

        /// <summary>
        /// The manuals list view is toggled through its own group, m_enableListViewManuals, next to
        /// the shared actions group.
        /// </summary>
        private void EnableManualsControls( bool enabled )
        {
            EnableControl( m_enableActions, enabled );
            EnableControl( m_enableListViewManuals, enabled );
            EnableControl( buttonManualsDownload, enabled );
            EnableControl( buttonManualsOpenFolder, enabled );
        }

    }
}
