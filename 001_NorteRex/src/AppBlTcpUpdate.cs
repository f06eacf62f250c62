using System;

namespace NorteRex
{
    public class AppBlTcpUpdate : TermThread
    {
    }
}
