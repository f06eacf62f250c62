using System;

namespace NorteRex
{
    partial class TkForm
    {
    }
}
