using System;

namespace NorteRex
{
    public class QmodConfiguration
    {
    }
}
