// Stand-in for Rebex.Net.SftpTransferProgressEventArgs (the Sftp.TransferProgress event's data).
using System;

namespace Rebex.Net
{
    /// <summary>
    /// Only BytesSinceLastEvent here; Rebex also reports running totals.
    /// </summary>
    public class SftpTransferProgressEventArgs : EventArgs
    {
        internal SftpTransferProgressEventArgs(long bytesSinceLastEvent)
        {
            BytesSinceLastEvent = bytesSinceLastEvent;
        }

        public long BytesSinceLastEvent { get; }
    }
}
