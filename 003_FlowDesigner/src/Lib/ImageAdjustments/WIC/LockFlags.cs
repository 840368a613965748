/*
 * Bit flags for locking that combine with bitwise OR; ReadWrite sets both the Read and Write bits.
 */
using System;

namespace Flow.Designer.Lib.ImageAdjustments.WIC
{
    [Flags]
    public enum LockFlags
    {
        Sync = 0x00000001,
        Read = 0x00000002,
        Write = 0x00000004,
        ReadWrite = Read | Write,
    }
}
