using System;

namespace NorteRex
{
    public class TermComm
    {
    }
}
