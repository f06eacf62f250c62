using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NorteRex
{
    /// <summary>
    /// A customized ProgressBar class that allows setting the color of the progress bar
    /// </summary>
    public static class ModifyProgressBarColor
    {
        /// <summary>
        /// Extension method on ProgressBar. The state value goes to the control's window unchecked,
        /// as the message's first parameter.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]       //external DLL calls
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr w, IntPtr l);

        /// <summary>
        /// Sets the color for the progress bar
        /// </summary>
        /// <param name="pBar">The current progress bar control</param>
        /// <param name="state">The desired progress bar color (in the form of a state value)</param>
        public static void SetState(this ProgressBar pBar, int state)
        {
            // Reading Handle creates the control's window if it does not exist yet.
            SendMessage(pBar.Handle, 1040, (IntPtr)state, IntPtr.Zero);
        }
    }
}
