using System;
using System.Xml.Linq;
using Flow.Lib.Helpers;
using Xunit;

namespace Flow.Tests.Lib
{
    public class ExtensionUtilityTests
    {
        [Fact]
        public void LeftAndRightKeepStringsShorterThanAsked()
        {
            Assert.Equal("ab", "abcdef".Left(2));
            Assert.Equal("abc", "abc".Left(5));
            Assert.Equal("cdef", "abcdef".Right(4));
            Assert.Equal("ab", "ab".Right(4));
            Assert.Null(((string)null).Left(3));
        }

        [Fact]
        public void NumbersAndFileNamesAreFormattedForTheLab()
        {
            Guid guid = Guid.NewGuid();

            Assert.Equal("00042", 42.ZeroPad(5));
            Assert.Equal("123456", 123456.ZeroPad(3));
            Assert.Equal(guid.ToString(), ("/projects/" + guid + ".sdf").GetFileNameRoot());
            Assert.Equal("$1,234.50", 1234.5m.CurrencyFormat("$"));
            Assert.Equal("-$3.00", (-3m).CurrencyFormat("$"));
            Assert.Equal(new[] { "a", "b", "" }, ExtensionUtility.Split("a,,b,,", ",,"));
        }

        [Fact]
        public void BarcodeSequencesShowTheirControlCharacters()
        {
            Assert.Equal("\\x02AB\\r\\n", "\u0002AB\r\n".BarcodeEscape());
        }

        [Fact]
        public void XmlAttributesAreNormalizedAndAddedUnderValidNames()
        {
            var element = new XElement("record", new XAttribute("title", "  Big   Bag \n"));

            Assert.Equal("Big Bag", element.Attribute("title").NormalizeXAttribute());
            Assert.Equal("Big", element.Attribute("title").NormalizeXAttribute(3));
            Assert.Null(element.Attribute("missing").NormalizeXAttribute());

            element.AddNewXAttribute("First Name", null);
            element.AddNewXAttribute("First Name", "Ann");
            Assert.Equal("Ann", element.Attribute(System.Xml.XmlConvert.EncodeLocalName("First Name")).Value);
        }
    }
}
