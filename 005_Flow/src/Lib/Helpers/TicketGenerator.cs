using System;
using System.Text;

namespace Flow.Lib.Helpers
{
    /// <summary>
    /// Random codes: subject ticket codes (scanned back from barcodes, so letters and digits
    /// only), order numbers and unique parts of file names.
    /// </summary>
    public static class TicketGenerator
    {
        /// <summary>
        /// Upper-case letters and digits without those easily read as one another (0/O, 1/I).
        /// </summary>
        private const string TicketCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const string NumericCharacters = "0123456789";
        private const int DefaultTicketLength = 8;

        private static readonly Random random = new Random();

        public static string GenerateTicketString()
        {
            return GenerateTicketString(DefaultTicketLength);
        }

        public static string GenerateTicketString(int length)
        {
            return Generate(TicketCharacters, length);
        }

        public static string GenerateNumericTicketString(int length)
        {
            return Generate(NumericCharacters, length);
        }

        private static string Generate(string characters, int length)
        {
            StringBuilder ticket = new StringBuilder(length);
            // Random is not thread-safe; codes are made from worker threads as well.
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    ticket.Append(characters[random.Next(characters.Length)]);
            }
            return ticket.ToString();
        }
    }
}
