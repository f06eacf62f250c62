/*
 * Lets the user enter a device IP address and choose a device model, then hands both back as one
 * "address model" line through OtherLine. A caller can fill the fields first with SetOtherLine.
 * The OK handler checks the address and the selection and closes the dialog only when every check
 * passes. Cancel closes it and leaves OtherLine as it was.
 */
using System;
using System.Windows.Forms;

namespace NorteRex
{
    public partial class UserAddrDialog : Form
    {
        /// <summary>
        /// Starts empty and changes only in SetOtherLine or on a successful OK, so after Cancel it
        /// still holds any line that was loaded earlier.
        /// </summary>
        private string m_otherLine = string.Empty;

        public string OtherLine
        {
            get { return m_otherLine; }
        }

        /*------------------------------------------------------------------
         * UserAddrDialog: Constructor
         *------------------------------------------------------------------*/
        public UserAddrDialog()
        {
            InitializeComponent();
        }


        /*------------------------------------------------------------------
         * SetOtherLine: Sets textBox and comboBox with Other Line Input
         *------------------------------------------------------------------*/
        public void SetOtherLine(string line)
        {
            if (!string.IsNullOrEmpty(line))
            {
                m_otherLine = line;
                string ipAddr = string.Empty;
                string device = string.Empty;

                UserAddresses.ParseOtherLine(line, out ipAddr, out device);
                textBoxOaIpAddr.Text = ipAddr;

                // FindString returns the first item that begins with the text, ignoring case, so
                // "ATSC 4" selects index 0 ahead of "ATSC 4K". A model that matches no item leaves
                // the selection as it was.
                int index = comboBoxOaDevice.FindString(device);
                if (index > -1)
                {
                    comboBoxOaDevice.SelectedIndex = index;
                }
            }
        }


        /*------------------------------------------------------------------
         * buttonUaOk_Click:  
         *------------------------------------------------------------------*/
        private void buttonUaOk_Click(object sender, EventArgs e)
        {
            string ipAddr = textBoxOaIpAddr.Text.Trim();
            // The address is normalized before it is checked, so OtherLine carries the corrected
            // form rather than the typed text.
            ipAddr = IpUtilities.AddressFixZeros(ipAddr, false);

            if (!IpUtilities.IsValidAddress(ipAddr))
            {
                MessageBox.Show("IP Address is not valid.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // An address equal to LanInfo.USB_TARGET_ADDR is refused. Each early return leaves
            // DialogResult unset, so the dialog stays open for correction.
            if (String.Compare(ipAddr, LanInfo.USB_TARGET_ADDR) == 0)
            {
                MessageBox.Show("QMOD/QIP USB front-panel address is handled by the QMOD/QIP Front-Panel USB radio button.", "RalsaRa",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (comboBoxOaDevice.SelectedItem == null)
            {
                MessageBox.Show("Please select a device.", "RalsaRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string device = comboBoxOaDevice.SelectedItem.ToString();
            m_otherLine = ipAddr + " " + device;
            // Setting DialogResult closes the modal dialog. The OK button has no DialogResult of
            // its own, so the dialog closes only when this line is reached.
            DialogResult = DialogResult.OK;
        }


        private void buttonUaCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
