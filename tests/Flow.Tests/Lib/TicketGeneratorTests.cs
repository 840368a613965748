using System.Linq;
using Flow.Lib.Helpers;
using Flow.Lib.Helpers.BarcodeScan;
using Xunit;

namespace Flow.Tests.Lib
{
    public class TicketGeneratorTests
    {
        [Fact]
        public void TicketCodeIsReadBackFromItsBarcodeScan()
        {
            string ticket = TicketGenerator.GenerateTicketString();
            var detector = new BarcodeScanDetector("~", "\r\n", 8);

            Assert.Matches("^[A-HJ-NP-Z2-9]{8}$", ticket);
            // The prefix plus half the code is not a complete scan yet, so null comes back. The
            // rest plus the carriage return completes it.
            Assert.Null(detector.DetectScan("~" + ticket.Substring(0, 4)));
            Assert.Equal(ticket, detector.DetectScan(ticket.Substring(4) + "\r"));
        }

        [Fact]
        public void CodesAreDigitsOnlyWhenNumericAndDoNotRepeat()
        {
            string[] numeric = Enumerable.Range(0, 500).Select(i => TicketGenerator.GenerateNumericTicketString(8)).ToArray();
            string[] tickets = Enumerable.Range(0, 500).Select(i => TicketGenerator.GenerateTicketString(8)).ToArray();

            Assert.All(numeric, n => Assert.Matches("^[0-9]{8}$", n));
            Assert.Equal(500, tickets.Distinct().Count());
        }
    }
}
