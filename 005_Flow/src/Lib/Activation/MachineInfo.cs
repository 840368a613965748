using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Flow.Lib.Activation
{
    /// <summary>
    /// Identifies this computer by its hardware (processor, board and BIOS serials, read
    /// through WMI), so an activation is bound to the machine it was made for.
    /// </summary>
    public class MachineInfo
    {
        /// <summary>
        /// A hash of the hardware identifiers, as "XXXX-XXXX-XXXX-XXXX". Throws when they cannot
        /// be read (no WMI, or a virtual machine without serials).
        /// </summary>
        public string GenerateMachineId()
        {
            string processorId = ReadWmi("Win32_Processor", "ProcessorId");
            string boardSerial = ReadWmi("Win32_BaseBoard", "SerialNumber");
            string biosSerial = ReadWmi("Win32_BIOS", "SerialNumber");
            return FormatHash(processorId + "|" + boardSerial + "|" + biosSerial);
        }

        private static string ReadWmi(string wmiClass, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
            {
                foreach (ManagementObject item in searcher.Get())
                {
                    object value = item[property];
                    if (value != null && value.ToString().Trim().Length > 0)
                        return value.ToString().Trim();
                }
            }
            throw new NullReferenceException("No " + wmiClass + "." + property + " on this computer.");
        }

        internal static string FormatHash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                string hex = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
                return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
            }
        }
    }
}
