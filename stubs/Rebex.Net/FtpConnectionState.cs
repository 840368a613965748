// Stand-in for the connection state Rebex.Net.Ftp.GetConnectionState() returns.
namespace Rebex.Net
{
    public sealed class FtpConnectionState
    {
        internal FtpConnectionState(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }
}
