using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorteRex
{
    /// <summary>
    /// Asks before a full decoder update of one unit: it names the unit and the full image it
    /// needs, downloads the full pack through the form's DownloadHandler (progress in the static
    /// bar and label), and ends with OK (update) or Cancel. It is shown modeless; the form pumps
    /// messages until Finished.
    /// </summary>
    public class DecFullDlg : Form
    {
        /// <summary>
        /// Static so that other code can reach the download controls without a dialog reference.
        /// Each new dialog overwrites them, and they keep pointing at the last dialog's controls
        /// after it is hidden.
        /// </summary>
        private static ProgressBar m_progressBarDecFull = null;
        private static Label m_labelDecFullDownload = null;

        private bool m_finished = false;
        private Label labelUnit;
        private Label labelFile;
        private Button buttonDownload;
        private ProgressBar progressBarDecFull;
        private Label labelDecFullDownload;
        private Button buttonOk;
        private Button buttonCancel;

        public EventHandler DownloadHandler { get; set; }

        public bool Finished
        {
            get { return m_finished; }
        }

        public static ProgressBar ProgressBarDecFull
        {
            get { return m_progressBarDecFull; }
        }

        public static Label LabelDecFullDownload
        {
            get { return m_labelDecFullDownload; }
        }

        public DecFullDlg(FwPack packType, string displayName, string filename, DownloadInfo dlInfo, bool isIp)
        {
            InitializeComponent();
            m_progressBarDecFull = progressBarDecFull;
            m_labelDecFullDownload = labelDecFullDownload;
            labelUnit.Text = displayName + " needs a full decoder update first.";
            labelFile.Text = "Image: " + filename;
        }

        /// <summary>
        /// Resets the bar and label shared through the static properties before another download
        /// reports into them.
        /// </summary>
        public void ClearQipdInitDecControls()
        {
            progressBarDecFull.Value = 0;
            labelDecFullDownload.Text = "";
        }

        private void buttonDownload_Click(object sender, EventArgs e)
        {
            // With no handler attached, the Download button does nothing.
            if (DownloadHandler != null)
            {
                DownloadHandler(this, EventArgs.Empty);
            }
        }

        // Modeless, so the result is set here and the form reads it once Finished is set.
        private void buttonOk_Click(object sender, EventArgs e)
        {
            Finish(DialogResult.OK);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Finish(DialogResult.Cancel);
        }

        /// <summary>
        /// A modeless form does not close when DialogResult is set, so Hide ends the dialog. The
        /// form stays alive, and the caller can read DialogResult once Finished is true.
        /// </summary>
        private void Finish(DialogResult result)
        {
            DialogResult = result;
            m_finished = true;
            Hide();
        }

        /// <summary>
        /// Closing from the title bar counts as Cancel, unless OK or Cancel has already set the
        /// result.
        /// </summary>
        private void DecFullDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_finished)
            {
                DialogResult = DialogResult.Cancel;
                m_finished = true;
            }
        }

        private void InitializeComponent()
        {
            this.labelUnit = new Label { Location = new Point(12, 12), Size = new Size(400, 20) };
            this.labelFile = new Label { Location = new Point(12, 36), Size = new Size(400, 20) };
            this.buttonDownload = new Button { Location = new Point(12, 64), Text = "Download" };
            this.progressBarDecFull = new ProgressBar { Location = new Point(95, 65), Size = new Size(317, 20) };
            this.labelDecFullDownload = new Label { Location = new Point(12, 94), Size = new Size(400, 20) };
            this.buttonOk = new Button { Location = new Point(256, 124), Text = "OK" };
            this.buttonCancel = new Button { Location = new Point(337, 124), Text = "Cancel" };
            this.buttonDownload.Click += this.buttonDownload_Click;
            this.buttonOk.Click += this.buttonOk_Click;
            this.buttonCancel.Click += this.buttonCancel_Click;
            this.FormClosing += this.DecFullDlg_FormClosing;
            this.ClientSize = new Size(424, 160);
            this.Controls.AddRange(new Control[] { this.labelUnit, this.labelFile, this.buttonDownload, this.progressBarDecFull,
                this.labelDecFullDownload, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.Text = "Full Decoder Update";
        }
    }
}
