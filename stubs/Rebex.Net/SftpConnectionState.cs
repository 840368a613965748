// Stand-in for the connection state Rebex.Net.Sftp.GetConnectionState() returns.
namespace Rebex.Net
{
    public sealed class SftpConnectionState
    {
        internal SftpConnectionState(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }
}
