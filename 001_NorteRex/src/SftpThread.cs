using System;

namespace NorteRex
{
    public class SftpThread
    {
    }

    public class SftpCmdInfo
    {
    }
}
