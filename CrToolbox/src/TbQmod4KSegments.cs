/*
 * Enumerates Qmod4K segment kinds; with default numbering APP is 0 and NONE is 4.
 */
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows.Forms;

namespace NorteRex
{
    public enum TbQmod4KSegments
    {
        APP,
        BL,
        DEC_APP,
        MAX,
        NONE
    }
}
