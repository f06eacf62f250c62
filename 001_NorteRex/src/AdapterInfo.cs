using System;

namespace NorteRex
{
    public class AdapterInfo
    {
    }
}
