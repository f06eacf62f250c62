using System;

namespace NorteRex
{
    public class BaudRates
    {
    }
}
