// Stand-in for Rebex.Net.FtpTransferProgressEventArgs (the Ftp.TransferProgress event's data).
using System;

namespace Rebex.Net
{
    /// <summary>
    /// Only BytesSinceLastEvent here; Rebex also reports running totals.
    /// </summary>
    public class FtpTransferProgressEventArgs : EventArgs
    {
        internal FtpTransferProgressEventArgs(long bytesSinceLastEvent)
        {
            BytesSinceLastEvent = bytesSinceLastEvent;
        }

        public long BytesSinceLastEvent { get; }
    }
}
