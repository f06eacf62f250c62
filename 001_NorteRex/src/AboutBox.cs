using System;

namespace NorteRex
{
    public class AboutBox : System.Windows.Forms.Form
    {
    }
}
