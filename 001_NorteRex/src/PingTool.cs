using System;

namespace NorteRex
{
    public class PingTool
    {
    }
}
