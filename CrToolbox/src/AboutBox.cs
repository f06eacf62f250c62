using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace NorteRex
{
    /// <summary>
    /// Shows the title, product, version, copyright and company of the toolbox assembly.
    /// </summary>
    public class AboutBox : Form
    {
        private Label labelProductName;
        private Label labelVersion;
        private Label labelCopyright;
        private Label labelCompanyName;
        private Button okButton;

        public AboutBox()
        {
            InitializeComponent();
            // GetExecutingAssembly reads the attributes of the assembly that holds this class,
            // which need not be the one that started the process.
            Assembly assembly = Assembly.GetExecutingAssembly();
            this.Text = "About " + AssemblyAttribute<AssemblyTitleAttribute>(assembly).Title;
            this.labelProductName.Text = AssemblyAttribute<AssemblyProductAttribute>(assembly).Product;
            this.labelVersion.Text = "Version " + assembly.GetName().Version.ToString();
            this.labelCopyright.Text = AssemblyAttribute<AssemblyCopyrightAttribute>(assembly).Copyright;
            this.labelCompanyName.Text = AssemblyAttribute<AssemblyCompanyAttribute>(assembly).Company;
        }

        /// <summary>
        /// Returns null when the assembly has no attribute of type T, so every property read in the
        /// constructor needs all four attributes present.
        /// </summary>
        private static T AssemblyAttribute<T>(Assembly assembly) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(assembly, typeof(T));
        }

        private void InitializeComponent()
        {
            this.labelProductName = new Label { Location = new Point(12, 12), Size = new Size(300, 20) };
            this.labelVersion = new Label { Location = new Point(12, 36), Size = new Size(300, 20) };
            this.labelCopyright = new Label { Location = new Point(12, 60), Size = new Size(300, 20) };
            this.labelCompanyName = new Label { Location = new Point(12, 84), Size = new Size(300, 20) };
            this.okButton = new Button { Location = new Point(237, 114), Text = "OK", DialogResult = DialogResult.OK };
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.ClientSize = new Size(324, 150);
            this.Controls.AddRange(new Control[] { this.labelProductName, this.labelVersion, this.labelCopyright,
                this.labelCompanyName, this.okButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }
    }
}
