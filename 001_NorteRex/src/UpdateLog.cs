using System;

namespace NorteRex
{
    public class UpdateLog
    {
    }
}
