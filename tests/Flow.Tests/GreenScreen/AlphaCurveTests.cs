/*
 * Checks AlphaCurve.CreateTable, which returns a 256-entry byte table. With no inner points the
 * table is the identity ramp, each entry allowed to fall one below its index. With two inner
 * points, given out of x order, the table stays pinned at 0 and 255 and never falls.
 */
using System.Windows;
using Flow.GreenScreen.Renderer;
using Xunit;

namespace Flow.Tests.GreenScreen
{
    public class AlphaCurveTests
    {
        [Fact]
        public void NoInnerPointsGivesTheIdentityRamp()
        {
            byte[] table = AlphaCurve.CreateTable(new Point[0]);

            Assert.Equal(256, table.Length);
            for (int i = 0; i < 256; i++)
                Assert.InRange(table[i], i - 1, i);
        }

        [Fact]
        public void TableIsMonotonicAndPinnedForAnSCurve()
        {
            byte[] table = AlphaCurve.CreateTable(new[] { new Point(200, 0), new Point(55, 255) });

            Assert.Equal(0, table[0]);
            Assert.Equal(255, table[255]);
            for (int i = 1; i < 256; i++)
                Assert.True(table[i] >= table[i - 1], "table falls at " + i);
        }
    }
}
