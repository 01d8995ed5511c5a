/*
 * Starts the application after two side tasks. It first removes any installer left in the temp
 * folder and asks the update server named in settings for the latest version number.
 * Wc_DownloadDataCompleted compares that number with this assembly's version and, if the user
 * agrees, downloads the installer to _path. Wc_DownloadFileCompleted then runs the installer and
 * exits. On the first run only, it offers to install a USB adapter driver from an embedded package
 * when a registry key is missing. It then opens Form1.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using System.Net;
using System.Reflection;
using ТаблоКонфигуратор.Properties;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Globalization;

namespace ТаблоКонфигуратор
{
    static class Program
    {
        /// <summary>
        /// Shared by Main, which clears it, by the download target, and by the completion handler,
        /// which runs or deletes it.
        /// </summary>
        static string _path = System.IO.Path.GetTempPath() + "\\installer.msi";
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            double ver = double.Parse(Environment.OSVersion.Version.Major.ToString() + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + Environment.OSVersion.Version.Minor.ToString());
            // Removes an installer kept from an earlier update run. A failure, such as a locked
            // file, is ignored so startup goes on.
            if (System.IO.File.Exists(_path))
            {
                try
                {
                    System.IO.File.Delete(_path);
                }
                catch { };
            }

            try
            {
                using (var wc = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    wc.DownloadDataCompleted += Wc_DownloadDataCompleted;
                    // Returns at once, and the result arrives in Wc_DownloadDataCompleted. Any
                    // exception from starting the request is swallowed, so the app still starts
                    // when the server is unreachable.
                    wc.DownloadDataAsync(new Uri(Settings.Default.updateUrl + "tablo.ver"));
                }
            }
            catch { }

            // Runs once per installation. The flag is cleared below whether the driver was
            // installed, the user declined, or the key already existed.
            if (Settings.Default.firstBoot == true)
            {
                string startmenu = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + "FSTAT Data" + ".lnk";

                string datadir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + "FSTAT" + "\\" + "DATA";

                string tempdirpath = System.IO.Path.GetTempPath();
                // A missing key (null) is taken to mean the adapter driver is not installed.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Enum\USB\VID_1A86&PID_7523");
                using (key)
                {
                    if (key == null)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Не удалось обнаружить установленный драйвер для USB адаптера. Установить?", "Предупреждение", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification) == System.Windows.Forms.DialogResult.Yes)
                        {

                            // FileMode.Create overwrites an older copy. The stream is closed
                            // before the package is started, so the file is not locked.
                            using (var _file = new FileStream(tempdirpath + "\\" + "Drivers.exe", FileMode.Create))
                            {

                                _file.Write(Resources.Drivers, 0, Resources.Drivers.Length);
                                _file.Flush();

                            }

                            Process p = Process.Start(new ProcessStartInfo() { FileName = tempdirpath + "\\" + "Drivers.exe", Arguments = "-y -gm2" });
                            // Waiting is needed because the INF installed below is expected under
                            // FSTAT_DRIVER in the temp folder once this package has run.
                            p.WaitForExit();
                            Process cmd = new Process()
                            {
                                StartInfo = {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                FileName = "cmd.exe",
            }
                            };
                            string systemdir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                            String driver = tempdirpath + "\\FSTAT_DRIVER\\" + "CH341SER.INF";
                            // Builds "/c <system dir>\InfDefaultInstall.exe
                            // "<temp>\FSTAT_DRIVER\CH341SER.INF"". The quotes keep a temp path
                            // with spaces as one argument.
                            cmd.StartInfo.Arguments = "/c " + systemdir + "\\" + "InfDefaultInstall.exe \"" + driver + "\"";
                            cmd.Start();
                            cmd.WaitForExit();
                            cmd.Dispose();
                        }    
                    }
                }
                Settings.Default.firstBoot = false;
                Settings.Default.Save();
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main form closes.
            Application.Run(new Form1());
        }

        private static void Wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    Version ver = new Version(Encoding.UTF8.GetString(e.Result));
                    Version curver = Assembly.GetExecutingAssembly().GetName().Version;
                    if (ver.CompareTo(curver) > 0 && (System.Windows.Forms.MessageBox.Show("Доступно обновление. Установить?", "", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes))
                    {


                        using (var wc = new WebClient())
                        {
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            wc.DownloadFileCompleted += Wc_DownloadFileCompleted;
                            wc.DownloadFileAsync(new Uri(Settings.Default.updateUrl + "tablo_installer.msi"),_path);
                        }


                    }
                }
            }
            catch { }
        }

        private static void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On an error, a cancel or a missing file, any partial file is deleted and the app
            // keeps running the current version.
            if (e.Error != null || e.Cancelled || !System.IO.File.Exists(_path))
            {
                try
                {
                    if (System.IO.File.Exists(_path))
                        System.IO.File.Delete(_path);
                }
                catch { }
                return;
            }
            // The .msi is opened through its shell association, and the app then exits so the
            // installer can replace its files.
            System.Diagnostics.Process.Start(_path);
            Application.Exit();
        }
    }
}
