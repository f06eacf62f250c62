namespace NorteRex
{
    partial class UserAddrDialog
    {
        private System.ComponentModel.IContainer components = null;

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
            this.comboBoxOaDevice = new System.Windows.Forms.ComboBox();
            this.textBoxOaIpAddr = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonUaOk = new System.Windows.Forms.Button();
            this.buttonUaCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // comboBoxOaDevice
            // 
            this.comboBoxOaDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOaDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxOaDevice.FormattingEnabled = true;
            this.comboBoxOaDevice.Items.AddRange(new object[] {
            "ATSC 4",
            "ATSC 4K",
            "ATSC+1",
            "ATSC+SDI",
            "ATSC-SDI 4",
            "ATSC-SDI 4i",
            "ATSC-SDI 4i ASI",
            "ATSC-mini",
            "DX",
            "ICE-HE-DXL",
            "IP-DXL",
            "IP-SDI 4i",
            "QIP-D",
            "QIP-HDMI2",
            "QIP-SDI HDMI",
            "QIP-SDI2",
            "QIP-YPB2",
            "QMOD-HDMI1.5",
            "QMOD-HDMI2",
            "QMOD-SDI HDMI",
            "QMOD-SDI1.5",
            "QMOD-SDI2",
            "QMOD-YPB2"});
            this.comboBoxOaDevice.Location = new System.Drawing.Point(30, 118);
            this.comboBoxOaDevice.Name = "comboBoxOaDevice";
            this.comboBoxOaDevice.Size = new System.Drawing.Size(193, 23);
            this.comboBoxOaDevice.TabIndex = 0;
            // 
            // textBoxOaIpAddr
            // 
            this.textBoxOaIpAddr.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxOaIpAddr.Location = new System.Drawing.Point(30, 53);
            this.textBoxOaIpAddr.Name = "textBoxOaIpAddr";
            this.textBoxOaIpAddr.Size = new System.Drawing.Size(193, 21);
            this.textBoxOaIpAddr.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(30, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(138, 15);
            this.label1.TabIndex = 2;
            this.label1.Text = "IP Address of Device";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(30, 90);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "Device";
            // 
            // buttonUaOk
            // 
            this.buttonUaOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonUaOk.Location = new System.Drawing.Point(33, 168);
            this.buttonUaOk.Name = "buttonUaOk";
            this.buttonUaOk.Size = new System.Drawing.Size(75, 23);
            this.buttonUaOk.TabIndex = 4;
            this.buttonUaOk.Text = "OK";
            this.buttonUaOk.UseVisualStyleBackColor = true;
            this.buttonUaOk.Click += new System.EventHandler(this.buttonUaOk_Click);
            // 
            // buttonUaCancel
            // 
            this.buttonUaCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonUaCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonUaCancel.Location = new System.Drawing.Point(147, 168);
            this.buttonUaCancel.Name = "buttonUaCancel";
            this.buttonUaCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonUaCancel.TabIndex = 5;
            this.buttonUaCancel.Text = "Cancel";
            this.buttonUaCancel.UseVisualStyleBackColor = true;
            this.buttonUaCancel.Click += new System.EventHandler(this.buttonUaCancel_Click);
            // 
            // UserAddrDialog
            // 
            this.AcceptButton = this.buttonUaOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonUaCancel;
            this.ClientSize = new System.Drawing.Size(252, 218);
            this.ControlBox = false;
            this.Controls.Add(this.buttonUaCancel);
            this.Controls.Add(this.buttonUaOk);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxOaIpAddr);
            this.Controls.Add(this.comboBoxOaDevice);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserAddrDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RalsaRa";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox comboBoxOaDevice;
        private System.Windows.Forms.TextBox textBoxOaIpAddr;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonUaOk;
        private System.Windows.Forms.Button buttonUaCancel;
    }
}
