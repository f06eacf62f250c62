using System;

namespace NorteRex
{
    public abstract class TermThread
    {
        protected virtual void DoSequence() { }
    }
}
