using System;

namespace NorteRex
{
    public class GeneralLog
    {
    }
}
