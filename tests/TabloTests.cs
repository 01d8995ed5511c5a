/*
 * Runs each Tablo command against a python script that is started with a fresh temporary path; the
 * test waits for that path and then opens it as the port at 9600 baud. xUnit creates a new
 * instance for every test, so each test gets its own process, port and Tablo, and Dispose tears
 * them down. Table and Points convert between flat N, V arrays and TarTable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;
using Табло;

namespace Tests
{
    /// <summary>
    /// The board's jobs through Tablo on the board stand-in's port, opened as Form1 opens it.
    /// </summary>
    public class TabloTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "tablo-" + Guid.NewGuid().ToString("N"));
        private readonly Process board;
        private readonly SerialPort port;
        private readonly Tablo tablo;

        public TabloTests()
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/board.py");
            board = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + path) { UseShellExecute = false });
            // Polls up to 100 times at 50 ms, about 5 seconds; if the path never appears,
            // port.Open fails and the test errors.
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(50);
            port = new SerialPort(path, 9600);
            port.Open();
            tablo = new Tablo(port);
        }

        /// <summary>
        /// Tablo is disposed before its port is closed, as in Form1.Disconnect, and then the
        /// process is killed and the path removed.
        /// </summary>
        public void Dispose()
        {
            tablo.Dispose();
            port.Close();
            board.Kill();
            File.Delete(path);
        }

        /// <summary>
        /// Takes the arguments as N, V pairs, e.g. 1, 2, 3, 4 gives the points (1, 2) and (3, 4);
        /// an odd count indexes past the end at the last pair.
        /// </summary>
        private static TarTable Table(params ushort[] nv)
        {
            var table = new TarTable();
            for (int i = 0; i < nv.Length; i += 2)
                table.Add(new Tarpoint(nv[i], nv[i + 1]));
            return table;
        }

        private static ushort[] Points(TarTable table)
        {
            return table.SelectMany(pt => new[] { pt.N, pt.V }).ToArray();
        }

        [Fact]
        public void ConnectReadsVersionAndEmptyAddressList()
        {
            Assert.Equal("1.0", tablo.GetVersion());
            Assert.Empty(tablo.GetAddrSets());
        }

        [Fact]
        public void WrittenTablesAreListedAndReadBackAndAWriteReplacesTheOldTable()
        {
            Assert.Equal(OperationResult.Ok, tablo.WriteTarTable(5, Table(1, 2, 3, 4, 5, 6)));
            // The second write to address 5 replaces the first, and the address list below has no
            // duplicate.
            Assert.Equal(OperationResult.Ok, tablo.WriteTarTable(5, Table(10, 100, 258, 1000, 65535, 40000)));
            Assert.Equal(OperationResult.Ok, tablo.WriteTarTable(7, Table(1, 1, 2, 2)));

            Assert.Equal(new byte[] { 5, 7 }, tablo.GetAddrSets());
            Assert.Equal(new ushort[] { 10, 100, 258, 1000, 65535, 40000 }, Points(tablo.ReadTarTable(5)));
        }

        [Fact]
        public void ATableOfSixtyFourPointsIsReadBack()
        {
            // i * 300 for i from 1 to 128 gives 128 values up to 38400, which Table pairs into 64
            // points.
            ushort[] points = Enumerable.Range(1, 128).Select(i => (ushort)(i * 300)).ToArray();
            tablo.WriteTarTable(9, Table(points));

            Assert.Equal(points, Points(tablo.ReadTarTable(9)));
        }

        [Fact]
        public void RemoveLeavesTheOtherTablesAndRemoveAllLeavesNone()
        {
            tablo.WriteTarTable(5, Table(1, 2));
            tablo.WriteTarTable(7, Table(3, 4));

            Assert.Equal(OperationResult.Ok, tablo.RemoveTarTable(5));
            Assert.Equal(new byte[] { 7 }, tablo.GetAddrSets());
            Assert.Equal(OperationResult.Ok, tablo.RemoveAllTables());
            Assert.Empty(tablo.GetAddrSets());
        }

        [Fact]
        public void SetBoudRateAnswersOk()
        {
            Assert.Equal(OperationResult.Ok, tablo.SetBoudRate(BoudRate.B19200));
        }

        [Fact]
        public void AfterProgrammingModeTheBoardIsSilent()
        {
            tablo.EnterProgMode();

            // After EnterProgMode, Tablo gets no reply and reports lost contact with this message.
            var error = Assert.Throws<Exception>(() => tablo.GetVersion());
            Assert.Equal("Нет связи с Табло", error.Message);
        }
    }
}
