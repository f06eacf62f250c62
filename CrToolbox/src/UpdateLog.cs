using System;

namespace NorteRex
{
    /// <summary>
    /// The QMOD update log, the file that the View and Save log buttons open.
    /// </summary>
    public class UpdateLog : GeneralLog
    {
        public UpdateLog()
            : base(TkDir.GetLogFilePath(LogFileType.QMOD_LOG))
        {
        }
    }
}
