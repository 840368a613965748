// Stand-in for Rebex.Net.FtpState: whether an Ftp client is connected.
namespace Rebex.Net
{
    public enum FtpState
    {
        Disconnected,
        Connected
    }
}
