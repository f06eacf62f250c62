using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorteRex
{
    /// <summary>
    /// Confirms the switch to the internal server's versions: OK turns internal mode on, Cancel
    /// leaves it off.
    /// </summary>
    public class InternalDialog : Form
    {
        private Label label1;
        private Button buttonOk;
        private Button buttonCancel;

        public InternalDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both buttons carry a DialogResult, so ShowDialog returns OK or Cancel without click
        /// handlers. Escape gives Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label { Location = new Point(12, 15), Size = new Size(300, 40),
                Text = "Use the firmware versions of the internal server?" };
            this.buttonOk = new Button { Location = new Point(156, 64), Text = "OK", DialogResult = DialogResult.OK };
            this.buttonCancel = new Button { Location = new Point(237, 64), Text = "Cancel", DialogResult = DialogResult.Cancel };
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(324, 100);
            this.Controls.AddRange(new Control[] { this.label1, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = TkMisc.TOOLBOX_CAPTION;
        }
    }
}
