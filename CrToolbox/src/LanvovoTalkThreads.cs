using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace NorteRex {
}
