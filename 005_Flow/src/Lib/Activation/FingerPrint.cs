using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Flow.Lib.Activation
{
    /// <summary>
    /// A second identity of this computer, for when the hardware cannot be read: its name and the
    /// addresses of its network adapters.
    /// </summary>
    public static class FingerPrint
    {
        /// <summary>
        /// Throws when the computer has no network adapter with an address.
        /// </summary>
        public static string NewValue()
        {
            string[] addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a.Length > 0 && a.Any(c => c != '0'))
                .OrderBy(a => a)
                .ToArray();
            if (addresses.Length == 0)
                throw new InvalidOperationException("No network adapter address to take a fingerprint from.");
            return MachineInfo.FormatHash(Environment.MachineName + "|" + string.Join("|", addresses));
        }
    }
}
