// Stand-in for Rebex.Net.SftpState: Disconnected, Connected (not logged in yet) or Ready (logged in).
namespace Rebex.Net
{
    public enum SftpState
    {
        Disconnected,
        Connected,
        Ready
    }
}
