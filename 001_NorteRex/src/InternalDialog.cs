using System;

namespace NorteRex
{
    public class InternalDialog : System.Windows.Forms.Form
    {
    }
}
