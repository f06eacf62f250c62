/*
 * Shows a small registration prompt and records two choices for its caller: whether the register
 * button was pressed and whether the do-not-show box was ticked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorteRex
{
    public class RegistrationDialog : Form
    {
        private const string REGISTER_TARGET = "https://survey.example/register";

        private bool m_registerClicked;
        private bool m_doNotShow;

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Button buttonRegister;
        private CheckBox checkBoxDoNotShow;

        public bool RegisterClicked
        {
            get { return m_registerClicked; }
        }

        public bool DoNotShow
        {
            get { return m_doNotShow; }
        }

        /// <summary>
        /// With disableCheckBox true the box cannot be changed, so DoNotShow stays false.
        /// </summary>
        public RegistrationDialog(bool disableCheckBox)
        {
            InitializeComponent();

            if(disableCheckBox)
                checkBoxDoNotShow.Enabled = false;
        }

        /* clicks */

        private void buttonRegister_Click(object sender, EventArgs e)
        {
            try
            {
                // Set before the launch, so RegisterClicked is true even when Process.Start
                // throws.
                m_registerClicked = true;
                System.Diagnostics.Process.Start(REGISTER_TARGET);
                return;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                int errorCode = ex.ErrorCode;
                MessageBox.Show(ex.Message, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch(System.Exception ex)
            {
                MessageBox.Show(ex.Message, "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // The dialog closes on every path, including the early return after a successful
                // launch; a failure first shows its message.
                Close();
            }
        }

        private void checkBoxDoNotShow_Click(object sender, EventArgs e)
        {
            // Runs on each click and copies the box's current state.
            if (checkBoxDoNotShow.Checked)
                m_doNotShow = true;
            else
                m_doNotShow = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.buttonRegister = new Button();
            this.checkBoxDoNotShow = new CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(53, 19);
            this.label1.Name = "label1";
            this.label1.Size = new Size(276, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please Register Your RalsaRa";
            // 
            // buttonRegister
            // 
            this.buttonRegister.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonRegister.ForeColor = Color.DarkRed;
            this.buttonRegister.Location = new Point(104, 56);
            this.buttonRegister.Name = "buttonRegister";
            this.buttonRegister.Size = new Size(174, 37);
            this.buttonRegister.TabIndex = 1;
            this.buttonRegister.Text = "Quick Registration";
            this.buttonRegister.UseVisualStyleBackColor = true;
            this.buttonRegister.Click += new EventHandler(this.buttonRegister_Click);
            // 
            // checkBoxDoNotShow
            // 
            this.checkBoxDoNotShow.AutoSize = true;
            this.checkBoxDoNotShow.Location = new Point(109, 116);
            this.checkBoxDoNotShow.Name = "checkBoxDoNotShow";
            this.checkBoxDoNotShow.Size = new Size(165, 17);
            this.checkBoxDoNotShow.TabIndex = 2;
            this.checkBoxDoNotShow.Text = "Do not show this dialog again";
            this.checkBoxDoNotShow.UseVisualStyleBackColor = true;
            this.checkBoxDoNotShow.Click += new EventHandler(this.checkBoxDoNotShow_Click);
            // 
            // RegistrationDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(380, 145);
            this.Controls.Add(this.checkBoxDoNotShow);
            this.Controls.Add(this.buttonRegister);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegistrationDialog";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "RalsaRa";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
