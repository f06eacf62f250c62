/*
 * Caches the form's status text boxes, progress bars, labels, list views and two buttons in static
 * fields, so code with no TkForm reference can update the UI through static helpers keyed by
 * TkCtrlId, by UnitInfo or by a fixed field. Most helpers first map the identifier to a control
 * with a switch and quietly return for identifiers they do not map. When called off the UI thread,
 * a helper posts the same call back through BeginInvoke and returns, so the real change happens
 * later on the control's own thread. InitStaticControls must run before any helper, because every
 * helper dereferences the cached fields. The progress helpers share one min/max pair, and the
 * list-view helpers choose a list by device and model and then change the row at uInfo.Index.
 */
using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using WinSCP;
using System.Management;
using ServiceProcess = System.ServiceProcess;
using System.Linq;

namespace NorteRex
{
    public partial class TkForm : Form
    {
        #region Static Configuration

        private static QmodConfiguration m_qmodConfig = null;
        private static TbDecConfiguration m_qipdConfig = null;
        private static TbDecConfiguration m_atsc4kConfig = null;
        private static TbDecConfiguration m_atscsdi4iConfig = null;
        private static TbDecConfiguration m_ipsdi4iConfig = null;
        private static TbDecConfiguration m_icc1tcConfig = null;
        private static TbDecConfiguration m_atscminiConfig = null;

        private static GeneralLog m_tbBbUpdateLog = null;
        private static DxlVersions m_dxlVersions = null;
        private static QipdVersions m_qipdVersions = null;
        private static Atsc4KVersions m_atsc4KVersions = null;
        private static Atscsdi4iVersions m_atscsdi4iVersions = null;
        private static Ipsdi4iVersions m_ipsdi4iVersions = null;
        private static Icc1tcVersions m_icc1tcVersions = null;
        private static AtscMiniVersions m_atscminiVersions = null;

        private static string m_dbgPkgId = string.Empty;

        private static TextBox m_textBoxStatus = null;
        private static TextBox m_textBoxTx = null;
        private static TextBox m_textBoxRx = null;
        private static TextBox m_textBoxCmd = null;
        private static TextBox m_textBoxSftpStatus = null;
        private static TextBox m_textBoxTftpStatus = null;
        private static TextBox m_textBoxQipdPackStatus = null;

        private static ProgressBar m_progressBarUpdate = null;
        private static ProgressBar m_progressBarDownload = null;
        private static ProgressBar m_progressBarDxlUpdate = null;
        private static ProgressBar m_progressBarQipdUpdate = null;
        private static ProgressBar m_progressBarTCUpdate = null;
        private static ProgressBar m_progressBarQipdPack = null;
        private static ProgressBar m_progressBarManuals = null;
        private static ProgressBar m_progressBarQipdSendTo = null;

        private static Label m_labelSendClone = null;
        private static Label m_labelCreateClone = null;
        private static ListView m_listViewQmods = null;
        private static ListView m_listViewTuners = null;
        private static ListView m_listViewDxl = null;
        private static ListView m_listViewQipd = null;
        private static ListView m_listViewAtsc4K = null;
        private static ListView m_listViewATSCSDI4I = null;
        private static ListView m_listViewIPSDI4i = null;
        private static ListView m_listViewICC1TC = null;
        private static ListView m_listViewAtscMini = null;
        private static Label m_labelUpdateStatus = null;
        private static Label m_labelQmodDownload = null;
        private static Label m_labelElapsedTime = null;
        private static Label m_labelDxlUpdateElapsed = null;
        private static Label m_labelQipdElapsed = null;
        private static Label m_labelQipdPackElapsed = null;
        private static Label m_labelFpStatus = null;
        private static Label m_labelGetDbgPkg = null;
        private static Label m_labelWarnings = null;
        private static Label m_labelDxlUpdateDevice = null;
        private static Label m_labelQipd = null;
        private static Label m_labelTC = null;
        private static Label m_labelQipdPack = null;
        private static Label m_labelDxlDownload = null;
        private static Label m_labelQipdDownload = null;
        private static Label m_labelTCDownload = null;
        private static Label m_labelTCElapsed = null;
        private static Label m_labelQipdSendTo = null;
        private static Button m_buttonSkipUpdate = null;
        private static Button m_buttonCancelDxl = null;

        private static Label m_labelSftpSrvStatus = null;
        private static Label m_labelTftpSrvStatus = null;
        private static Label m_labelManuals = null;

        /// <summary>
        /// One min/max pair serves every progress bar. Both SetProgressBarUpdateLimits overloads
        /// overwrite it whatever bar they name, and both IncProgressBarUpdate overloads clamp
        /// against m_progressBarMax, so the latest limits call governs whichever bar is incremented
        /// next. These values are only kept here and are never copied into ProgressBar.Minimum or
        /// ProgressBar.Maximum.
        /// </summary>
        private static int m_progressBarMin = 0;
        private static int m_progressBarMax = 0;

        /// <summary>
        /// This is used only by some of the controls such as TextBox, Progress Bar etc., it allows accessing those controls statically
        /// as we do not run multiple tabs etc. so it IS OK to cache the controls in static variables
        /// </summary>
        private void InitStaticControls()
        {
            // Every static helper below dereferences these fields, so this must run after the
            // designer has created the controls and before any helper is called. Until then each
            // field is still null.
            m_textBoxStatus = textBoxStatus;
            m_textBoxRx = textBoxRx;
            m_textBoxTx = textBoxTx;
            m_textBoxCmd = textBoxCmd;
            m_textBoxSftpStatus = textBoxSftpStatus;
            // The designer's textBoxTftp becomes the box reached through TB_TFTP_STATUS, and
            // textBoxQipdPackStatus becomes the one reached through TB_QIPD_STATUS.
            m_textBoxTftpStatus = textBoxTftp;
            m_textBoxQipdPackStatus = textBoxQipdPackStatus;

            m_progressBarUpdate = progressBarUpdate;
            m_progressBarDownload = progressBarDownload;
            m_progressBarDxlUpdate = progressBarDxlUpdate;
            m_progressBarQipdUpdate = progressBarQipdUpdate;
            m_progressBarTCUpdate = progressBarTCUpdate;
            m_progressBarQipdPack = progressBarQipdPack;
            m_progressBarManuals = progressBarManuals;
            m_progressBarQipdSendTo = progressBarQipdSendTo;

            m_labelSendClone = labelSendClone;
            m_labelCreateClone = labelCreateClone;
            m_listViewQmods = listViewQmods;
            m_listViewTuners = listViewTuners;
            m_listViewDxl = listViewDxl;
            m_listViewQipd = listViewQipd;
            m_listViewAtsc4K = listViewAtsc4K;
            m_listViewATSCSDI4I = listViewATSCSDI4I;
            m_listViewIPSDI4i = listViewIPSDI4i;
            m_listViewICC1TC = listViewICC1TC;
            // The designer control listViewATSCmini is cached as m_listViewAtscMini, which
            // SetUnitColor and SetUnitField pick for tuners of model ATSC_MINI.
            m_listViewAtscMini = listViewATSCmini;
            m_labelUpdateStatus = labelUpdateStatus;
            m_labelGetDbgPkg = labelGetDbgPkg;
            m_labelFpStatus = labelFpStatus;
            m_labelWarnings = labelWarnings;
            m_labelDxlUpdateDevice = labelDxlUpdateDevice;
            m_labelQipd = labelQipd;
            m_labelQipdPack = labelQipdPack;
            m_labelElapsedTime = labelElapsedTime;
            m_labelTCElapsed = labelTCElapsed;
            m_labelTCDownload = labelTCDownload;
            m_labelTC = labelTC;
            m_labelDxlUpdateElapsed = labelDxlUpdateElapsed;
            m_labelQipdElapsed = labelQipdElapsed;
            m_labelQipdPackElapsed = labelQipdPackElapsed;
            m_buttonSkipUpdate = buttonSkipUpdate;
            m_buttonCancelDxl = buttonCancelDxl;

            m_labelQmodDownload = labelQmodDownload;
            m_labelDxlDownload = labelDxlDownload;
            m_labelQipdDownload = labelQipdDownload;
            m_labelQipdSendTo = labelQipdSendTo;
            m_labelSftpSrvStatus = labelSftpSrvStatus;
            m_labelTftpSrvStatus = labelTftpSrvStatus;
            m_labelManuals = labelManuals;
        }

        #endregion

        #region TextBox

        /// <summary>
        /// Append string to 'ctrlId' Thread safe
        /// </summary>
        public static void AppendTextBox(TkCtrlId ctrlId, string str)
        {
            // Any exception in the lookup, the marshalling or the append is caught and discarded.
            // The caller never sees a failure, and the text is simply not shown.
            try
            {
                TextBox ctrl = null;

                // Maps the identifier to one of the seven cached text boxes. SetTextBox uses the
                // same mapping, so a new text box has to be added to both switches.
                switch (ctrlId)
                {
                    case TkCtrlId.TB_STATUS:
                        ctrl = m_textBoxStatus;
                        break;
                    case TkCtrlId.TB_TX:
                        ctrl = m_textBoxTx;
                        break;
                    case TkCtrlId.TB_RX:
                        ctrl = m_textBoxRx;
                        break;
                    case TkCtrlId.TB_CMD:
                        ctrl = m_textBoxCmd;
                        break;
                    case TkCtrlId.TB_SFTP_STATUS:
                        ctrl = m_textBoxSftpStatus;
                        break;
                    case TkCtrlId.TB_TFTP_STATUS:
                        ctrl = m_textBoxTftpStatus;
                        break;
                    case TkCtrlId.TB_QIPD_STATUS:
                        ctrl = m_textBoxQipdPackStatus;
                        break;
                    default:
                        // An identifier that is not a text box, such as a progress bar or label
                        // id, appends nothing.
                        return;
                }

                // From a worker thread the call is re-queued on the control's UI thread with the
                // same arguments and this invocation returns at once. Posted calls run in the
                // order they were queued, so successive appends keep their order.
                if (ctrl.InvokeRequired)
                {
                    ctrl.BeginInvoke(
                        new Action<TkCtrlId, string>(AppendTextBox), new object[] { ctrlId, str });
                    return;
                }

                // Control.InvokeRequired reports false when no window handle exists yet, so an
                // early call can arrive here on any thread. Creating the control gives it a handle
                // before text is added.
                if (!ctrl.IsHandleCreated)
                {
                    ctrl.CreateControl();
                }

                // AppendText adds to the end of the existing content and moves the caret there, so
                // the box scrolls to the newest line.
                ctrl.AppendText(str);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set string to 'ctrlId' Thread safe 
        /// </summary>
        public static void SetTextBox(TkCtrlId ctrlId, string str)
        {
            TextBox ctrl = null;

            // Same mapping as AppendTextBox. This method has no try/catch, so exceptions from the
            // control reach the caller.
            switch (ctrlId)
            {
                case TkCtrlId.TB_STATUS:
                    ctrl = m_textBoxStatus;
                    break;
                case TkCtrlId.TB_TX:
                    ctrl = m_textBoxTx;
                    break;
                case TkCtrlId.TB_RX:
                    ctrl = m_textBoxRx;
                    break;
                case TkCtrlId.TB_CMD:
                    ctrl = m_textBoxCmd;
                    break;
                case TkCtrlId.TB_SFTP_STATUS:
                    ctrl = m_textBoxSftpStatus;
                    break;
                case TkCtrlId.TB_TFTP_STATUS:
                    ctrl = m_textBoxTftpStatus;
                    break;
                case TkCtrlId.TB_QIPD_STATUS:
                    ctrl = m_textBoxQipdPackStatus;
                    break;
                default:
                    return;
            }

            // A call from a non-UI thread is posted to the UI thread and returns before the text
            // is replaced.
            if (ctrl.InvokeRequired)
            {
                ctrl.BeginInvoke(
                    new Action<TkCtrlId, string>(SetTextBox), new object[] { ctrlId, str });
                return;
            }

            // Replaces the whole content. Passing an empty string clears the box.
            ctrl.Text = str;

            // Only the command box gets focus afterwards, with the caret placed after the first
            // character and nothing selected.
            if (ctrlId == TkCtrlId.TB_CMD)
            {
                ctrl.Focus();
                ctrl.SelectionStart = 1;
                ctrl.SelectionLength = 0;
            }

        }

        #endregion

        #region ProgressBar

        /// <summary>
        /// Sets the shared limits and raises the main update bar to the new minimum if it is below
        /// it. For example, with the bar at 10 and min 30, the bar is set to 30. With the bar at 50
        /// and min 30, it stays at 50, and lowering the maximum never pulls the value down.
        /// </summary>
        public static void SetProgressBarUpdateLimits(Int32 min, Int32 max)
        {
            m_progressBarMin = min;
            m_progressBarMax = max;
            // The bar's Value is read directly on the calling thread. The write goes through
            // SetProgressBar, which does the UI-thread marshalling.
            if (m_progressBarMin > m_progressBarUpdate.Value)
            {
                SetProgressBar(TkCtrlId.PB_QMOD_UPDATE, m_progressBarMin);
            }
        }

        /// <summary>
        /// Same as the first overload, but for the bar chosen by ctrl. The stored min/max stay
        /// shared with every other bar, so limits set here for the TC bar also cap the QMOD bar.
        /// </summary>
        public static void SetProgressBarUpdateLimits(TkCtrlId ctrl, Int32 min, Int32 max)
        {
            m_progressBarMin = min;
            m_progressBarMax = max;
            ProgressBar progressBar = null;

            // Only three identifiers are mapped here. PB_QIPD_UPDATE selects the pack bar, and
            // PB_QIPD_ADV_UPDATE selects m_progressBarQipdUpdate, the pairing every progress
            // switch in this file follows.
            switch (ctrl)
            {
                case TkCtrlId.PB_QMOD_UPDATE:
                    progressBar = m_progressBarUpdate;
                    break;
                case TkCtrlId.PB_QIPD_UPDATE:
                    progressBar = m_progressBarQipdPack;
                    break;
                case TkCtrlId.PB_TC_UPDATE:
                    progressBar = m_progressBarTCUpdate;
                    break;
            }
            // Only raises the value. A bar already at or above min keeps its position.
            if (m_progressBarMin > progressBar.Value)
            {
                SetProgressBar(ctrl, m_progressBarMin);
            }
        }

        /// <summary>
        /// Adds val to the main update bar, capped at the shared maximum. The bar's own Minimum and
        /// Maximum must contain m_progressBarMax, otherwise assigning Value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static void IncProgressBarUpdate(Int32 val)
        {
            if (m_progressBarUpdate.InvokeRequired)
            {
                m_progressBarUpdate.BeginInvoke(
                    new Action<Int32>(IncProgressBarUpdate), new object[] { val });
                return;
            }

            // For example, with max 100 and value 90, adding 5 gives 95. Adding 10 gives 100
            // rather than 100 or more, because the sum is not less than the max, and 95 plus 10
            // also gives 100.
            if ((m_progressBarUpdate.Value + val) < m_progressBarMax)
            {
                m_progressBarUpdate.Value += val;
            }
            else
            {
                m_progressBarUpdate.Value = m_progressBarMax;
            }
        }

        /// <summary>
        /// Keyed version of the increment, limited to the same three bars as the keyed limits
        /// overload.
        /// </summary>
        public static void IncProgressBarUpdate(TkCtrlId ctrl, Int32 val)
        {
            ProgressBar progressBar = null;
            switch (ctrl)
            {
                case TkCtrlId.PB_QMOD_UPDATE:
                    progressBar = m_progressBarUpdate;
                    break;
                case TkCtrlId.PB_QIPD_UPDATE:
                    progressBar = m_progressBarQipdPack;
                    break;
                case TkCtrlId.PB_TC_UPDATE:
                    progressBar = m_progressBarTCUpdate;
                    break;
            }

            // Unlike most helpers, this uses if/else instead of an early return. The posted call
            // repeats the whole lookup on the UI thread.
            if (progressBar.InvokeRequired)
            {
                progressBar.BeginInvoke(
                    new Action<TkCtrlId, Int32>(IncProgressBarUpdate), new object[] { ctrl, val });
            }
            else
            {
                // The clamp uses the shared m_progressBarMax, not this bar's own Maximum property.
                if ((progressBar.Value + val) < m_progressBarMax)
                {
                    progressBar.Value += val;
                }
                else
                {
                    progressBar.Value = m_progressBarMax;
                }
            }
        }

        /// <summary>
        /// Puts a bar back into a blank, normal-state position: hidden, state 1, value 0, no
        /// marquee animation, default back colour, then shown again. The Style is left as it was.
        /// </summary>
        public static void ClearProgressBar(TkCtrlId ctrl)
        {
            ProgressBar progressBar = null;
            switch (ctrl)
            {
                case TkCtrlId.PB_QMOD_UPDATE:
                    progressBar = m_progressBarUpdate;
                    break;
                case TkCtrlId.PB_TUNER_DOWNLOAD:
                    progressBar = m_progressBarDownload;
                    break;
                case TkCtrlId.PB_DXL_UPDATE:
                    progressBar = m_progressBarDxlUpdate;
                    break;
                case TkCtrlId.PB_QIPD_UPDATE:
                    progressBar = m_progressBarQipdPack;
                    break;
                case TkCtrlId.PB_QIPD_DEC_FULL:
                    // The Dec-full bar is read from DecFullDlg at call time, so each call uses
                    // whatever that static member holds at that moment.
                    progressBar = DecFullDlg.ProgressBarDecFull;
                    break;
                case TkCtrlId.PB_QIPD_ADV_UPDATE:
                    progressBar = m_progressBarQipdUpdate;
                    break;
                case TkCtrlId.PB_TC_UPDATE:
                    progressBar = m_progressBarTCUpdate;
                    break;
                case TkCtrlId.PB_QIPD_SEND_TO:
                    progressBar = m_progressBarQipdSendTo;
                    break;
                case TkCtrlId.PB_MANUALS:
                    progressBar = m_progressBarManuals;
                    break;
                default:
                    return;
            }

            // Off the UI thread, the reset is posted and happens later. A SetProgressBar posted
            // after this from the same thread runs after the reset.
            if (progressBar.InvokeRequired)
            {
                progressBar.BeginInvoke(
                    new Action<TkCtrlId>(ClearProgressBar), new object[] { ctrl });
                return;
            }

            if (!progressBar.IsHandleCreated)
            {
                progressBar.CreateControl();
            }

            // The bar is hidden while several properties change and shown again at the end, so the
            // intermediate states are not drawn one by one.
            progressBar.Visible = false;
            // State 1 is applied before the value goes to 0, so a bar left red or yellow by
            // SetProgressBarColor returns to the normal look.
            ModifyProgressBarColor.SetState(progressBar, 1);
            progressBar.Value = 0;
            // Speed 0 stops any marquee animation started by SetProgressBarStyle.
            progressBar.MarqueeAnimationSpeed = 0;
            progressBar.BackColor = SystemColors.Control;
            progressBar.Visible = true;
        }

        /// <summary>
        /// Turns a Color into one of the three states passed to ModifyProgressBarColor.SetState.
        /// The progress value and style are not touched.
        /// </summary>
        public static void SetProgressBarColor(TkCtrlId ctrl, Color statusColor)
        {
            ProgressBar progressBar = null;
            switch (ctrl)
            {
                case TkCtrlId.PB_QMOD_UPDATE:
                    progressBar = m_progressBarUpdate;
                    break;
                case TkCtrlId.PB_TUNER_DOWNLOAD:
                    progressBar = m_progressBarDownload;
                    break;
                case TkCtrlId.PB_DXL_UPDATE:
                    progressBar = m_progressBarDxlUpdate;
                    break;
                case TkCtrlId.PB_QIPD_UPDATE:
                    progressBar = m_progressBarQipdPack;
                    break;
                case TkCtrlId.PB_QIPD_ADV_UPDATE:
                    progressBar = m_progressBarQipdUpdate;
                    break;
                case TkCtrlId.PB_TC_UPDATE:
                    progressBar = m_progressBarTCUpdate;
                    break;
                case TkCtrlId.PB_QIPD_DEC_FULL:
                    progressBar = DecFullDlg.ProgressBarDecFull;
                    break;
                case TkCtrlId.PB_QIPD_SEND_TO:
                    progressBar = m_progressBarQipdSendTo;
                    break;
                case TkCtrlId.PB_MANUALS:
                    progressBar = m_progressBarManuals;
                    break;
                default:
                    return;
            }

            if (progressBar.InvokeRequired)
            {
                progressBar.BeginInvoke(
                    new Action<TkCtrlId, Color>(SetProgressBarColor), new object[] { ctrl, statusColor });
                return;
            }

            if (!progressBar.IsHandleCreated)
            {
                progressBar.CreateControl();
            }

            // Only two colours are recognised. Color.Red gives 2, Color.Yellow gives 3, and any
            // other colour, such as Color.Green, gives 1.
            int state = 1; //Normal
            // Color equality also compares the known-colour name, so Color.FromArgb(255, 0, 0)
            // does not equal Color.Red and falls through to state 1.
            if (statusColor == Color.Red)
            {
                state = 2; //Error
            }
            else if (statusColor == Color.Yellow)
            {
                state = 3; //Warnning
            }

            ModifyProgressBarColor.SetState(progressBar, state);
        }

        /// <summary>
        /// Sets an absolute value on the chosen bar. It covers all nine bars, including the
        /// Dec-full bar taken from DecFullDlg.
        /// </summary>
        public static void SetProgressBar(TkCtrlId ctrl, Int32 val)
        {
            ProgressBar progressBar = null;
            switch (ctrl)
            {
                case TkCtrlId.PB_QMOD_UPDATE:
                    progressBar = m_progressBarUpdate;
                    break;
                case TkCtrlId.PB_TUNER_DOWNLOAD:
                    progressBar = m_progressBarDownload;
                    break;
                case TkCtrlId.PB_DXL_UPDATE:
                    progressBar = m_progressBarDxlUpdate;
                    break;
                case TkCtrlId.PB_QIPD_UPDATE:
                    progressBar = m_progressBarQipdPack;
                    break;
                case TkCtrlId.PB_QIPD_DEC_FULL:
                    progressBar = DecFullDlg.ProgressBarDecFull;
                    break;
                case TkCtrlId.PB_QIPD_SEND_TO:
                    progressBar = m_progressBarQipdSendTo;
                    break;
                case TkCtrlId.PB_MANUALS:
                    progressBar = m_progressBarManuals;
                    break;
                case TkCtrlId.PB_QIPD_ADV_UPDATE:
                    progressBar = m_progressBarQipdUpdate;
                    break;
                case TkCtrlId.PB_TC_UPDATE:
                    progressBar = m_progressBarTCUpdate;
                    break;
                default:
                    return;
            }

            // Posted to the UI thread when called from a worker. The value is applied later, and
            // the caller gets no result.
            if (progressBar.InvokeRequired)
            {
                progressBar.BeginInvoke(
                    new Action<TkCtrlId, Int32>(SetProgressBar), new object[] { ctrl, val });
                return;
            }
            // There is no clamping here. A value outside the bar's Minimum..Maximum makes
            // ProgressBar throw, and from a posted call that exception surfaces on the UI thread.
            progressBar.Value = val;
        }
        /// <summary>
        /// Switches a bar between Blocks and Marquee and resets its value to 0 in both cases. Any
        /// other style, such as Continuous, is ignored after the thread check.
        /// </summary>
        public static void SetProgressBarStyle(TkCtrlId ctrl, ProgressBarStyle val)
        {
            ProgressBar progressBar = null;
            switch (ctrl)
            {
                case TkCtrlId.PB_QMOD_UPDATE:
                    progressBar = m_progressBarUpdate;
                    break;
                case TkCtrlId.PB_TUNER_DOWNLOAD:
                    progressBar = m_progressBarDownload;
                    break;
                case TkCtrlId.PB_DXL_UPDATE:
                    progressBar = m_progressBarDxlUpdate;
                    break;
                case TkCtrlId.PB_QIPD_UPDATE:
                    progressBar = m_progressBarQipdPack;
                    break;
                case TkCtrlId.PB_QIPD_DEC_FULL:
                    progressBar = DecFullDlg.ProgressBarDecFull;
                    break;
                case TkCtrlId.PB_QIPD_SEND_TO:
                    progressBar = m_progressBarQipdSendTo;
                    break;
                case TkCtrlId.PB_MANUALS:
                    progressBar = m_progressBarManuals;
                    break;
                case TkCtrlId.PB_QIPD_ADV_UPDATE:
                    progressBar = m_progressBarQipdUpdate;
                    break;
                case TkCtrlId.PB_TC_UPDATE:
                    progressBar = m_progressBarTCUpdate;
                    break;
                default:
                    return;
            }

            if (progressBar.InvokeRequired)
            {
                progressBar.BeginInvoke(
                    new Action<TkCtrlId, ProgressBarStyle>(SetProgressBarStyle), new object[] { ctrl, val });
                return;
            }

            if (val == ProgressBarStyle.Blocks)
            {
                // For Blocks, the animation speed is zeroed and the value reset before the style
                // changes. The bar is hidden around the change so it does not flash.
                progressBar.Visible = false;
                progressBar.MarqueeAnimationSpeed = 0;
                progressBar.Value = 0;
                progressBar.Style = val;
                progressBar.Visible = true;
            }
            else if(val == ProgressBarStyle.Marquee)
            {
                // For Marquee, the style is set first and then the speed of 50 starts the
                // animation. Value 0 does not affect a marquee bar, but it leaves the bar at 0 if
                // it later returns to Blocks.
                progressBar.Visible = false;
                progressBar.Style = val;
                progressBar.MarqueeAnimationSpeed = 50;
                progressBar.Value = 0;
                progressBar.Visible = true;
            }             
        }
        #endregion
     
        #region Label 

        /// <summary>
        /// Replaces the warnings label text only if it still shows oldMsg. This lets a caller clear
        /// or change its own warning without overwriting a different one posted since.
        /// </summary>
        public static void SetLabelWarnings(String oldMsg, String newMsg)
        {
            if (m_labelWarnings.InvokeRequired)
            {
                m_labelWarnings.BeginInvoke(
                    new Action<String, String>(SetLabelWarnings), new object[] { oldMsg, newMsg });
                return;
            }

            // For example, with the label showing "A", the call ("A", "") clears it and ("B", "")
            // leaves "A". A null or empty oldMsg always overwrites.
            if (String.IsNullOrEmpty(oldMsg) || m_labelWarnings.Text == oldMsg)
            {
                m_labelWarnings.Text = newMsg;
            }
        }

        /// <summary>
        /// Sets a label's text by identifier. Unmapped identifiers are ignored.
        /// </summary>
        public static void SetLabel(TkCtrlId ctrl, String str)
        {
            Label label = null;
            switch (ctrl)
            {
                case TkCtrlId.LBL_SEND_CLONE:
                    label = m_labelSendClone;
                    break;
                case TkCtrlId.LBL_CREATE_CLONE:
                    label = m_labelCreateClone;
                    break;
                case TkCtrlId.LBL_UPDATE_STATUS:
                    label = m_labelUpdateStatus;
                    break;
                case TkCtrlId.LBL_GET_DBG_PKG:
                    label = m_labelGetDbgPkg;
                    break;
                case TkCtrlId.LBL_TUNER_DOWNLOAD:
                    // LBL_TUNER_DOWNLOAD writes to the front-panel status label m_labelFpStatus,
                    // not to a label with a download name.
                    label = m_labelFpStatus;
                    break;
                case TkCtrlId.LBL_WARNINGS:
                    label = m_labelWarnings;
                    break;
                case TkCtrlId.LBL_DXL_UPDATE_DEVICE:
                    label = m_labelDxlUpdateDevice;
                    break;
                case TkCtrlId.LBL_QIPD_UPDATE_DEVICE:
                    // The QIPD ids follow the progress-bar pairing: the plain id targets the pack
                    // label, and the ADV id targets m_labelQipd. The elapsed labels below are
                    // paired the same way.
                    label = m_labelQipdPack;
                    break;
                case TkCtrlId.LBL_QIPD_ADV_UPDATE_DEVICE:
                    label = m_labelQipd;
                    break;
                case TkCtrlId.LBL_TC_UPDATE:
                    label = m_labelTC;
                    break;
                case TkCtrlId.LBL_ELAPSED:
                    label = m_labelElapsedTime;
                    break;
                case TkCtrlId.LBL_DXL_ELAPSED:
                    label = m_labelDxlUpdateElapsed;
                    break;
                case TkCtrlId.LBL_QIPD_ELAPSED:
                    label = m_labelQipdPackElapsed;
                    break;
                case TkCtrlId.LBL_TC_ELAPSED:
                    label = m_labelTCElapsed;
                    break;
                case TkCtrlId.LBL_QIPD_ADV_ELAPSED:
                    label = m_labelQipdElapsed;
                    break;
                case TkCtrlId.LBL_QIPD_DEC_FULL_DOWNLOAD:
                    // The Dec-full label is read from DecFullDlg each call, like its progress bar.
                    label = DecFullDlg.LabelDecFullDownload;
                    break;
                case TkCtrlId.LBL_QMOD_DOWNLOAD:
                    label = m_labelQmodDownload;
                    break;
                case TkCtrlId.LBL_DXL_DOWNLOAD:
                    label = m_labelDxlDownload;
                    break;
                case TkCtrlId.LBL_QIPD_DOWNLOAD:
                    label = m_labelQipdDownload;
                    break;
                case TkCtrlId.LBL_TC_DOWNLOAD:
                    label = m_labelTCDownload;
                    break;
                case TkCtrlId.LBL_QIPD_SEND_TO:
                    label = m_labelQipdSendTo;
                    break;
                case TkCtrlId.LBL_SFTP_SRV_STATUS:
                    label = m_labelSftpSrvStatus;
                    break;
                case TkCtrlId.LBL_TFTP_SRV_STATUS:
                    label = m_labelTftpSrvStatus;
                    break;
                case TkCtrlId.LBL_MANUALS:
                    label = m_labelManuals;
                    break;
                default:
                    return;
            }

            // Off the UI thread, the text change is posted and the method returns before the label
            // shows it.
            if (label.InvokeRequired)
            {
                label.BeginInvoke(
                    new Action<TkCtrlId, String>(SetLabel), new object[] { ctrl, str });
                return;
            }

            label.Text = str;
        }

        /// <summary>
        /// Sets a label's back colour by identifier. The mapping matches SetLabel except for the
        /// two TC labels.
        /// </summary>
        public static void SetLabelColor(TkCtrlId ctrlId, Color backColor)
        {
            Label label = null;
            switch (ctrlId)
            {
                case TkCtrlId.LBL_SEND_CLONE:
                    label = m_labelSendClone;
                    break;
                case TkCtrlId.LBL_CREATE_CLONE:
                    label = m_labelCreateClone;                   
                    break;
                case TkCtrlId.LBL_UPDATE_STATUS:
                    label = m_labelUpdateStatus;
                    break;
                case TkCtrlId.LBL_GET_DBG_PKG:
                    label = m_labelGetDbgPkg;
                    break;
                case TkCtrlId.LBL_TUNER_DOWNLOAD:
                    label = m_labelFpStatus;
                    break;
                case TkCtrlId.LBL_WARNINGS:
                    label = m_labelWarnings;
                    break;
                case TkCtrlId.LBL_DXL_UPDATE_DEVICE:
                    label = m_labelDxlUpdateDevice;
                    break;
                case TkCtrlId.LBL_QIPD_UPDATE_DEVICE:
                    label = m_labelQipdPack;
                    break;
                case TkCtrlId.LBL_QIPD_ADV_UPDATE_DEVICE:
                    label = m_labelQipd;
                    break;
                case TkCtrlId.LBL_ELAPSED:
                    label = m_labelElapsedTime;
                    break;
                case TkCtrlId.LBL_DXL_ELAPSED:
                    label = m_labelDxlUpdateElapsed;
                    break;
                case TkCtrlId.LBL_QIPD_ELAPSED:
                    label = m_labelQipdPackElapsed;
                    break;
                case TkCtrlId.LBL_QIPD_ADV_ELAPSED:
                    label = m_labelQipdElapsed;
                    break;
                case TkCtrlId.LBL_QIPD_DEC_FULL_DOWNLOAD:
                    label = DecFullDlg.LabelDecFullDownload;
                    break;
                case TkCtrlId.LBL_QMOD_DOWNLOAD:
                    label = m_labelQmodDownload;
                    break;
                case TkCtrlId.LBL_DXL_DOWNLOAD:
                    label = m_labelDxlDownload;
                    break;
                case TkCtrlId.LBL_QIPD_DOWNLOAD:
                    label = m_labelQipdDownload;
                    break;
                case TkCtrlId.LBL_TC_DOWNLOAD:
                    label = m_labelTCDownload;
                    break;
                case TkCtrlId.LBL_QIPD_SEND_TO:
                    label = m_labelQipdSendTo;
                    break;
                case TkCtrlId.LBL_SFTP_SRV_STATUS:
                    label = m_labelSftpSrvStatus;
                    break;
                case TkCtrlId.LBL_TFTP_SRV_STATUS:
                    label = m_labelTftpSrvStatus;
                    break;
                case TkCtrlId.LBL_MANUALS:
                    label = m_labelManuals;
                    break;
                // The TC update and TC elapsed labels can get text through SetLabel, but their
                // colour is never changed here.
                case TkCtrlId.LBL_TC_ELAPSED:
                case TkCtrlId.LBL_TC_UPDATE:
                    return;
                default:
                    return;
            }

            if (label.InvokeRequired)
            {
                label.BeginInvoke(
                    new Action<TkCtrlId, Color>(SetLabelColor), new object[] { ctrlId, backColor });
                return;
            }

            // The colour stays until another call changes it. Nothing here restores the default.
            label.BackColor = backColor;
        }

        #endregion

        #region ListView

        /// <summary>
        /// Writes a text status and a matching row colour for a unit. Only QMOD units have a list
        /// here, and every other device returns without change.
        /// </summary>
        public static void SetUnitStatus(UnitInfo uInfo, UnitStatus unitStatus)
        {
            ListView listView = null;
            int col = 0;
            
            switch (uInfo.Device)
            {
                case DeviceType.QMOD:
                    listView = m_listViewQmods;
                    // The status text goes into the subitem at the DevStatusIndex.STATUS position
                    // of the QMOD list.
                    col = (int)DevStatusIndex.STATUS;
                    break;

                case DeviceType.TUNER:
                case DeviceType.DXL:
                case DeviceType.DX:
                default:
                    return;
            }

            if (listView.InvokeRequired)
            {
                listView.BeginInvoke(
                    new Action<UnitInfo, UnitStatus>(SetUnitStatus), new object[] { uInfo, unitStatus });
                return;
            }

            // A row index at or beyond the item count is ignored. For example, Index 3 in a list
            // of 3 rows does nothing, while Index 2 changes the last row.
            if (uInfo.Index < listView.Items.Count)
            {
                ListViewItem listItem = listView.Items[uInfo.Index];
                if (listItem == null)
                {
                    return;
                }

                // The same five states and colours are used by SetUnitColor. NONE blanks the text
                // and restores the window background colour, and any other value leaves the row
                // unchanged.
                switch (unitStatus)
                {
                    case UnitStatus.NONE:
                        listItem.SubItems[col].Text = "";
                        listItem.BackColor = SystemColors.Window;
                        break;
                    case UnitStatus.SUCCESS:
                        listItem.SubItems[col].Text = "Success";
                        listItem.BackColor = Color.LightGreen;
                        break;
                    case UnitStatus.FAILED:
                        listItem.SubItems[col].Text = "Failed";
                        listItem.BackColor = Color.Tomato;
                        break;
                    case UnitStatus.RUNNING:
                        listItem.SubItems[col].Text = "Running";
                        listItem.BackColor = Color.Yellow;
                        break;
                    case UnitStatus.STOPPED:
                        listItem.SubItems[col].Text = "Stopped";
                        listItem.BackColor = Color.LightBlue;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Colours a unit's row without changing its text. This works for more devices than
        /// SetUnitStatus, with tuners split across four lists by model.
        /// </summary>
        public static void SetUnitColor(UnitInfo uInfo, UnitStatus unitStatus)
        {
            ListView listView = null;

            switch (uInfo.Device)
            {
                case DeviceType.QMOD:
                    listView = m_listViewQmods;
                    break;
                case DeviceType.TUNER:
                    // ATSC_4K, the two ATSC_SDI_4I models and ATSC_MINI each have their own list.
                    // Any other tuner model goes to the general tuner list.
                    if (uInfo.Model == ModelType.ATSC_4K)
                    {
                        listView = m_listViewAtsc4K;
                    }
                    else if (uInfo.Model == ModelType.ATSC_SDI_4I || uInfo.Model == ModelType.ATSC_SDI_4I_ASI)
                    {
                        listView = m_listViewATSCSDI4I;
                    }
                    else if (uInfo.Model == ModelType.ATSC_MINI)
                    {
                        listView = m_listViewAtscMini;
                    }
                    else
                    {
                        listView = m_listViewTuners;
                    }
                    break;

                case DeviceType.DXL:
                    listView = m_listViewDxl;
                    break;
                case DeviceType.QIPD:
                    listView = m_listViewQipd;
                    break;

                case DeviceType.IPSDI4I:
                    listView = m_listViewIPSDI4i;
                    break;
                case DeviceType.ICC1TC:
                    listView = m_listViewICC1TC;
                    break;
                // DX units and unlisted device types have no list, so the call does nothing.
                case DeviceType.DX:
                default:
                    return;
            }

            if (listView.InvokeRequired)
            {
                listView.BeginInvoke(
                    new Action<UnitInfo, UnitStatus>(SetUnitColor), new object[] { uInfo, unitStatus });
                return;
            }

            // Rows past the end of the chosen list are ignored, so a unit whose row has not been
            // added yet gets no colour.
            if (uInfo.Index < listView.Items.Count)
            {
                ListViewItem listItem = listView.Items[uInfo.Index];
                if (listItem == null)
                {
                    return;
                }

                switch (unitStatus)
                {
                    case UnitStatus.NONE:
                        listItem.BackColor = SystemColors.Window;
                        break;
                    case UnitStatus.SUCCESS:
                        listItem.BackColor = Color.LightGreen;
                        break;
                    case UnitStatus.FAILED:
                        listItem.BackColor = Color.Tomato;
                        break;
                    case UnitStatus.RUNNING:
                        listItem.BackColor = Color.Yellow;
                        break;
                    case UnitStatus.STOPPED:
                        listItem.BackColor = Color.LightBlue;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one cell of a unit's row. It uses the same device and model routing as
        /// SetUnitColor, so a new list has to be added to both methods.
        /// </summary>
        public static void SetUnitField(UnitInfo uInfo, Int32 column, String value)
        {
            // Thread marshalling is checked on the QMOD list before the target list is known. All
            // cached lists come from this form, so one check covers whichever list is chosen.
            if (m_listViewQmods.InvokeRequired)
            {
                m_listViewQmods.BeginInvoke(
                    new Action<UnitInfo, Int32, String>(SetUnitField), new object[] { uInfo, column, value });
                return;
            }

            ListView listView = null;

            // Device routing is done with if/else here instead of a switch, but it selects the
            // same list for each device as SetUnitColor.
            if (uInfo.Device == DeviceType.QMOD)
            {
                listView = m_listViewQmods;
            }
            else if (uInfo.Device == DeviceType.TUNER)
            {
                 if (uInfo.Model == ModelType.ATSC_4K)
                    {
                        listView = m_listViewAtsc4K;
                    }
                    else if (uInfo.Model == ModelType.ATSC_SDI_4I || uInfo.Model == ModelType.ATSC_SDI_4I_ASI)
                    {
                        listView = m_listViewATSCSDI4I;
                    }
                    else if (uInfo.Model == ModelType.ATSC_MINI)
                    {
                        listView = m_listViewAtscMini;
                    }
                    else
                    {
                        listView = m_listViewTuners;
                    }
            }
            else if (uInfo.Device == DeviceType.DXL)
            {
                listView = m_listViewDxl;
            }
            else if (uInfo.Device == DeviceType.QIPD)
            {
                listView = m_listViewQipd;
            }
            else if (uInfo.Device == DeviceType.IPSDI4I)
            {
                listView = m_listViewIPSDI4i;
            }
            else if (uInfo.Device == DeviceType.ICC1TC)
            {
                listView = m_listViewICC1TC;
            }
            else
            {
                return;
            }

            // An index outside the current rows is ignored.
            if (uInfo.Index < listView.Items.Count)
            {
                ListViewItem listItem = listView.Items[uInfo.Index];
                if (listItem != null)
                {
                    // Column 0 is the item's own text, and columns 1 and up are subitems. For
                    // example, column 2 writes SubItems[2], which must already exist on the row.
                    if (column == 0)
                    {
                        listItem.Text = value;
                    }
                    else
                    {
                        listItem.SubItems[column].Text = value;
                    }
                }
            }
        }

        #endregion

        #region Event Buttons Control

        /// <summary>
        /// Disables the skip-update button, posting the change to the UI thread when called from a
        /// worker. Nothing in this file enables it again.
        /// </summary>
        public static void DisableButtonSkipUpdate()
        {
            if (m_buttonSkipUpdate.InvokeRequired)
            {
                m_buttonSkipUpdate.BeginInvoke(
                    new Action(DisableButtonSkipUpdate));
                return;
            }

            m_buttonSkipUpdate.Enabled = false;
        }

        /// <summary>
        /// Disables the DXL cancel button in the same way. The call returns before the change when
        /// it has to be posted.
        /// </summary>
        public static void DisableButtonCancelDxl()
        {
            if (m_buttonCancelDxl.InvokeRequired)
            {
                m_buttonCancelDxl.BeginInvoke(
                    new Action(DisableButtonCancelDxl));
                return;
            }

            m_buttonCancelDxl.Enabled = false;
        }
        #endregion

    }
}
