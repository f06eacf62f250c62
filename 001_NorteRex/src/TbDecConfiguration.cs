using System;

namespace NorteRex
{
    public class TbDecConfiguration
    {
    }
}
