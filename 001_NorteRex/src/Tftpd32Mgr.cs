using System;

namespace NorteRex
{
    public class Tftpd32Mgr
    {
    }
}
