/*
 * Round-trips TarData through Serializer's text writer and reader in memory, the same calls Form1
 * makes for calibration files. The tests check that the address and points survive, that the
 * reader does not depend on property order, and that malformed text is refused.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ТаблоКонфигуратор;

namespace Tests
{
    /// <summary>
    /// Calibration files through Serializer, as Form1 saves and opens them.
    /// </summary>
    public class SerializerTests
    {
        [Fact]
        public void ASavedTableOpensWithTheSameAddressAndPoints()
        {
            var data = new TarData();
            data.Адрес = 5;
            data.AddTarPoint(DateTime.Now, 100, 1.5f);
            data.AddTarPoint(DateTime.Now, 258, 1000f);
            var file = new StringWriter();
            new Serializer().Write(file, data);

            var read = (TarData)new Serializer().Read(new StringReader(file.ToString()), typeof(TarData));

            Assert.Equal(5, read.Адрес);
            // Points are compared as ordered (N, V) pairs, so the reader must keep their file
            // order.
            Assert.Equal(new[] { Tuple.Create((ushort)100, 1.5f), Tuple.Create((ushort)258, 1000f) },
                read.ТарТаблица.Select(val => Tuple.Create(val.N, val.V)));
        }

        [Fact]
        public void AFileWithAPropertyAfterTheTableOpens()
        {
            var read = (TarData)new Serializer().Read(new StringReader("ТарТаблица: \n12:00 - 300 - 2л\nАдрес: 9\n"), typeof(TarData));

            Assert.Equal(9, read.Адрес);
            Assert.Equal(new[] { 300 }, read.ТарТаблица.Select(val => (int)val.N));
        }

        [Theory]
        [InlineData("Это не файл тарировки")]
        [InlineData("Адрес: 5\nТарТаблица: \n")]
        public void AFileThatIsNotACalibrationFileIsRefused(string text)
        {
            // Assert.Throws demands exactly Exception, not a subclass; the second case shows that
            // a table header with no points is refused too.
            var error = Assert.Throws<Exception>(() => new Serializer().Read(new StringReader(text), typeof(TarData)));
            Assert.Equal("fmtErr", error.Message);
        }
    }
}
