/*
 * Connects to the board over a serial port, reads, writes and removes its calibration tables by
 * address, and loads or saves them as text files. Connect opens a SerialPort at the chosen speed
 * and wraps it in a Tablo, and every other board button goes through Board(), which refuses while
 * no Tablo exists. The grid of N and V rows is the shared working copy: reads and file opens
 * refill it, and writes and saves build a TarData from it via GridData. Each handler body runs
 * inside Run, so any failure becomes an error box.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using Табло;

namespace ТаблоКонфигуратор
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set before tablo in connectButton_Click, so whenever tablo is non-null the port is open
        /// too.
        /// </summary>
        private SerialPort port;
        private Tablo tablo;

        public Form1()
        {
            InitializeComponent();
            portBox.Items.AddRange(SerialPort.GetPortNames());
            foreach (BoudRate rate in Enum.GetValues(typeof(BoudRate)))
                speedBox.Items.Add(rate);
            speedBox.SelectedItem = BoudRate.B9600;
        }

        /// <summary>
        /// Drops the first character of the member's name and parses the rest, e.g. B9600 gives
        /// "9600" and then 9600, so every member must be one letter followed by digits.
        /// </summary>
        private static int Speed(BoudRate rate)
        {
            return int.Parse(rate.ToString().Substring(1));
        }

        /// <summary>
        /// Only the outermost exception's message is shown, which is why openButton_Click wraps
        /// parse errors in its own message.
        /// </summary>
        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void ShowResult(OperationResult rt)
        {
            MessageBox.Show(rt == OperationResult.Ok ? "Табло выполнило команду" : "Табло отклонило команду", "Табло");
        }

        private Tablo Board()
        {
            if (tablo == null)
                throw new InvalidOperationException("Табло не подключено");
            return tablo;
        }

        /// <summary>
        /// byte.Parse throws on empty text, non-digits or values above 255 such as "256".
        /// </summary>
        private byte Address()
        {
            return byte.Parse(addressBox.Text);
        }

        /// <summary>
        /// Each row except the new-row placeholder becomes one point stamped with the current time;
        /// an empty cell converts to 0, and text that is not a number or is out of range throws.
        /// </summary>
        private TarData GridData()
        {
            var data = new TarData();
            data.Адрес = Address();
            foreach (DataGridViewRow row in grid.Rows)
                if (!row.IsNewRow)
                    data.AddTarPoint(DateTime.Now, Convert.ToUInt16(row.Cells[0].Value), Convert.ToSingle(row.Cells[1].Value));
            return data;
        }

        private void FillAddresses()
        {
            addressBox.Items.Clear();
            foreach (byte adr in tablo.GetAddrSets())
                addressBox.Items.Add(adr);
        }

        /// <summary>
        /// The address list is reloaded even when the board rejected the command.
        /// </summary>
        private void Changed(OperationResult rt)
        {
            FillAddresses();
            ShowResult(rt);
        }

        /// <summary>
        /// Tablo is disposed before its port is closed, and both are nulled so that Board() refuses
        /// afterwards and a second call does nothing.
        /// </summary>
        private void Disconnect()
        {
            if (tablo != null)
                tablo.Dispose();
            if (port != null)
                port.Close();
            tablo = null;
            port = null;
            versionLabel.Text = "Не подключено";
            rateLabel.Text = "";
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            // If opening fails, port keeps the unopened SerialPort and tablo stays null, so later
            // commands are refused until a connect succeeds.
            Disconnect();
            Run(() =>
            {
                port = new SerialPort(portBox.Text, Speed((BoudRate)speedBox.SelectedItem));
                port.Open();
                tablo = new Tablo(port);
                versionLabel.Text = "Версия: " + tablo.GetVersion();
                rateLabel.Text = "Скорость: " + tablo.BoudRate;
                FillAddresses();
            });
        }

        private void readButton_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                TarTable table = Board().ReadTarTable(Address());
                // The grid is cleared only after ReadTarTable returns, so a failed read keeps the
                // previous rows.
                grid.Rows.Clear();
                foreach (Tarpoint pt in table)
                    grid.Rows.Add(pt.N, pt.V);
            });
        }

        private void writeButton_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                var table = new TarTable();
                foreach (ТарЗначение val in GridData().ТарТаблица)
                    table.Add(new Tarpoint(val.N, (UInt16)Math.Round(val.V)));
                Changed(Board().WriteTarTable(Address(), table));
            });
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            Run(() => Changed(Board().RemoveTarTable(Address())));
        }

        private void removeAllButton_Click(object sender, EventArgs e)
        {
            Run(() => Changed(Board().RemoveAllTables()));
        }

        private void rateButton_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                var rate = (BoudRate)speedBox.SelectedItem;
                OperationResult rt = Board().SetBoudRate(rate);
                // The local port changes speed only after the board accepts, so both sides keep
                // the same rate.
                if (rt == OperationResult.Ok)
                    port.BaudRate = Speed(rate);
                rateLabel.Text = "Скорость: " + tablo.BoudRate;
                ShowResult(rt);
            });
        }

        private void progButton_Click(object sender, EventArgs e)
        {
            Run(() => Board().EnterProgMode());
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
                if (dialog.ShowDialog() == DialogResult.OK)
                    Run(() =>
                    {
                        TarData data;
                        try
                        {
                            using (var reader = new StreamReader(dialog.FileName))
                                data = (TarData)new Serializer().Read(reader, typeof(TarData));
                        }
                        catch (Exception ex)
                        {
                            // Keeps the parse error as the inner exception.
                            throw new Exception("Файл не является файлом тарировки", ex);
                        }
                        addressBox.Text = data.Адрес.ToString();
                        grid.Rows.Clear();
                        foreach (ТарЗначение val in data.ТарТаблица)
                            grid.Rows.Add(val.N, val.V);
                    });
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog())
                if (dialog.ShowDialog() == DialogResult.OK)
                    Run(() =>
                    {
                        // GridData parses the address box before the StreamWriter is created, so
                        // an invalid address stops the save before any file is created or
                        // overwritten.
                        TarData data = GridData();
                        using (var writer = new StreamWriter(dialog.FileName))
                            new Serializer().Write(writer, data);
                    });
        }

        private void speedBox_Format(object sender, ListControlConvertEventArgs e)
        {
            // The list shows the numeric speed, e.g. 9600, while SelectedItem stays the BoudRate
            // value.
            e.Value = Speed((BoudRate)e.ListItem).ToString();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            Disconnect();
        }
    }
}
