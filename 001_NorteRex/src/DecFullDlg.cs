using System;

namespace NorteRex
{
    public class DecFullDlg : System.Windows.Forms.Form
    {
    }
}
