using System;

namespace NorteRex
{
    public class TermThreadMgr
    {
    }
}
