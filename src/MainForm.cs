/*
 * Drives a one-window updater that writes embedded firmware to a serial-attached board by running
 * a bundled avrdude. On Load, the embedded tool, its config, the hex image and a DLL are extracted
 * to a fresh temp folder and the COM port list is filled. A short one-shot timer then picks the
 * likeliest port from WMI device captions. The Find button repeats that detection, and the Flash
 * button probes the port, checks that the extracted tool starts, runs it under a time limit and
 * reports its exit code. SetBusy locks the controls while work is in flight, and TechLog gathers
 * technical error text from extraction and port listing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Regulär_Updater
{
    public partial class MainForm : Form
    {
        private const string AppTitle = "Regulär - Upgrd. SW 5";

        /// <summary>
        /// The constructor writes these display strings over the texts set in InitializeComponent,
        /// so these are the ones the user sees.
        /// </summary>
        private const string HeaderText = "Uppdatera din I/O-modul";
        private const string Step1Text = "1) Anslut modulens USB-kabel till datorn.";
        private const string Step2Text = "2) Hitta och välj modulen nedan.";
        private const string Step3Text = "3) Klicka ”Starta uppdatering”.";
        private const string StatusReady = "Redo att börja.";
        private const string StatusNone = "Ingen modul hittades. Anslut kabeln.";
        private const string StatusPrep = "Förbereder…";
        private const string StatusRun = "Uppdaterar – detta kan ta upp till en minut.";
        private const string StatusOk = "Klart. Modulen är uppdaterad.";
        private const string StatusFail = "Uppdateringen misslyckades.";

        /// <summary>
        /// Shown both when nothing is selected and when the selected port has disappeared and no
        /// replacement port could be guessed.
        /// </summary>
        private const string MsgNeedSel =
            "Ingen modul vald.\n" +
            "Klicka ”Hitta min modul” och försök igen.";
        private const string MsgOk = "Klart! Modulen är uppdaterad och redo att användas.";
        private const string MsgStartErr =
            "Det gick inte att starta uppdateringen.\n" +
            "Starta om programmet och försök igen.";
        private const string MsgTimeout =
            "Det tog för lång tid. Kontrollera USB-kabeln och försök igen.";
        private const string MsgFail =
            "Uppdateringen kunde inte slutföras.\n\n" +
            "• Kontrollera att kabeln sitter ordentligt.\n" +
            "• Hitta och välj rätt modul i listan.\n" +
            "• Koppla ur och i USB-kabeln och försök igen.\n" +
            "• Starta om datorn om problemet kvarstår.";

        /// <summary>
        /// PrepareTempAndResources fills these paths on Load, and FlashAsync and AvrdudeSelfTest
        /// read them, so they stay null until the form has loaded.
        /// </summary>
        private string TempDir;
        private string AvrdudeExePath;
        private string AvrdudeConfPath;
        private string FirmwareHexPath;
        /// <summary>
        /// Upper bound for a whole avrdude run in FlashAsync. When it passes, the process is killed
        /// and the user gets MsgTimeout.
        /// </summary>
        private const int FlashTimeoutMs = 30000;
        /// <summary>
        /// Read and write timeouts for the probe port in CanOpenPort. The probe never reads or
        /// writes, so in practice only opening the port is tested.
        /// </summary>
        private const int PortOpenTestMs = 1200;
        /// <summary>
        /// Collects technical error lines from TryWrite and LoadComPorts, separately from the
        /// friendly status text.
        /// </summary>
        private readonly StringBuilder TechLog = new StringBuilder();

        public MainForm()
        {
            // The designer texts are set first and are then overwritten by the constants.
            InitializeComponent();
            Text = AppTitle;
            LblHeader.Text = HeaderText;
            LblStep1.Text = Step1Text;
            LblStep2.Text = Step2Text;
            LblStep3.Text = Step3Text;
            BtnFind.Text = "Hitta min modul";
            BtnFlash.Text = "Starta uppdatering";
            LblStatus.Text = StatusReady;

            // Order matters here: the resources must exist before any flash, and the port list is
            // filled at once so the combo box has items before the delayed auto-detect runs.
            Load += (s, e) =>
            {
                PrepareTempAndResources();
                LoadComPorts();
                ScheduleAutoDetectOnStart();
            };

            BtnFind.Click += BtnFind_Click;
            // The async lambda makes this handler async void, and FlashAsync reports its own
            // failures in message boxes.
            BtnFlash.Click += async (s, e) => await FlashAsync();
        }

        /// <summary>
        /// One-shot WinForms timer whose Tick runs on the UI thread 400 ms after Load, so the form
        /// is shown before detection runs its WMI query. The timer stops and disposes itself on its
        /// first tick.
        /// </summary>
        private void ScheduleAutoDetectOnStart()
        {
            var t = new Timer { Interval = 400 };
            t.Tick += (s, e) =>
            {
                t.Stop();
                t.Dispose();
                AutoDetectAndSelect(onStartup: true);
            };
            t.Start();
        }

        /// <summary>
        /// Returns true if the port opens at the given baud rate. On failure it returns false with
        /// the exception message, for example when the port is busy or no longer exists.
        /// </summary>
        private bool CanOpenPort(string com, int baud, out string error)
        {
            error = null;
            try
            {
                using (var p = new SerialPort(com, baud))
                {
                    p.ReadTimeout = PortOpenTestMs;
                    p.WriteTimeout = PortOpenTestMs;
                    // DTR and RTS are raised on open and then lowered, with a 50 ms pause before
                    // the using block closes the port.
                    p.DtrEnable = true;
                    p.RtsEnable = true;
                    p.Open();
                    p.DtrEnable = false;
                    p.RtsEnable = false;
                    System.Threading.Thread.Sleep(50);
                    return true;
                }
            }
            catch (Exception ex) { error = ex.Message; return false; }
        }

        /// <summary>
        /// Refreshes the list, then prefers the WMI guess and otherwise falls back on the item
        /// count. BestGuessModulePort already returns a lone port by itself, so the single-item
        /// branch is mainly reached when its WMI query failed.
        /// </summary>
        private void AutoDetectAndSelect(bool onStartup)
        {
            LoadComPorts();
            var guess = BestGuessModulePort(out _);
            if (!string.IsNullOrEmpty(guess))
            {
                // If no item matches the guess, the first port selected by LoadComPorts stays
                // selected while the status still reports a find.
                for (int i = 0; i < CmbPort.Items.Count; i++)
                {
                    if (string.Equals(CmbPort.Items[i].ToString(), guess, StringComparison.OrdinalIgnoreCase))
                    {
                        CmbPort.SelectedIndex = i;
                        break;
                    }
                }

                LblStatus.Text = onStartup
                    ? "Modul hittad. Klar att starta."
                    : "Modul hittad och vald. Klicka ”Starta uppdatering”.";
                return;
            }

            if (CmbPort.Items.Count == 0)
            {
                LblStatus.Text = StatusNone;
            }
            else if (CmbPort.Items.Count == 1)
            {
                CmbPort.SelectedIndex = 0;
                LblStatus.Text = "Modul hittad. Klar att starta.";
            }
            else
            {
                LblStatus.Text = "Ingen modul hittades automatiskt. Välj i listan.";
            }
        }

        /// <summary>
        /// Each run gets its own folder named with a 32-hex-digit GUID, so two instances never
        /// share files. libusb0.dll is written next to avrdude.exe so the tool can load it from
        /// TempDir.
        /// </summary>
        private void PrepareTempAndResources()
        {
            TempDir = Path.Combine(Path.GetTempPath(), "RegulärUpdater_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(TempDir);

            AvrdudeExePath = Path.Combine(TempDir, "avrdude.exe");
            AvrdudeConfPath = Path.Combine(TempDir, "avrdude.conf");
            FirmwareHexPath = Path.Combine(TempDir, "firmware.hex");

            TryWrite("avrdude.exe", Properties.Resources.avrdude_exe);
            TryWrite("avrdude.conf", Properties.Resources.avrdude_conf);
            TryWrite("firmware.hex", Properties.Resources.firmware_C);
            TryWrite("libusb0.dll", Properties.Resources.libusb0);
        }


        /// <summary>
        /// A null or empty resource is skipped silently, and write errors only reach TechLog. A
        /// missing file therefore surfaces later as a failed self-test or a failed flash.
        /// </summary>
        private void TryWrite(string fileName, byte[] data)
        {
            try
            {
                if (data == null || data.Length == 0)
                {
                    return;
                }
                File.WriteAllBytes(Path.Combine(TempDir, fileName), data);
            }
            catch (Exception ex)
            {
                TechLog.AppendLine("Write fail " + fileName + ": " + ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds the combo box from scratch, selects the first port and resets the status text.
        /// Ordering uses the default string comparison, so COM10 sorts before COM3.
        /// </summary>
        private void LoadComPorts()
        {
            try
            {
                CmbPort.Items.Clear();
                var ports = SerialPort.GetPortNames().OrderBy(p => p).ToArray();
                CmbPort.Items.AddRange(ports);
                if (ports.Length > 0) CmbPort.SelectedIndex = 0;
                if (ports.Length == 0) LblStatus.Text = StatusNone;
                else LblStatus.Text = StatusReady;
            }
            catch (Exception ex)
            {
                LblStatus.Text = "Kunde inte läsa portar.";
                TechLog.AppendLine("LoadComPorts: " + ex.Message);
            }
        }

        private void BtnFind_Click(object sender, EventArgs e)
        {
            AutoDetectAndSelect(onStartup: false);
        }

        /// <summary>
        /// Ranks WMI Plug and Play entries whose caption contains "(COM", keeping only ports that
        /// GetPortNames also reports. A matching VID/PID pair adds 200, CH340 or CH341 in the
        /// caption adds 30, and USB-SERIAL adds 15. For example, "USB-SERIAL CH340 (COM4)" with
        /// matching IDs scores 245 and beats a plain "(COM1)" entry scoring 0. Because bestScore
        /// starts at -1, any listed port wins even with a score of 0, and on a tie the first entry
        /// returned is kept.
        /// </summary>
        private string BestGuessModulePort(out string reason)
        {
            reason = "Ingen modul funnen.";
            try
            {
                var ports = SerialPort.GetPortNames();
                // With no ports at all, null is returned and reason keeps its default text.
                if (ports == null || ports.Length == 0) return null;

                string best = null;
                int bestScore = -1;

                using (var searcher = new ManagementObjectSearcher("SELECT Caption, PNPDeviceID FROM Win32_PnPEntity WHERE Caption LIKE '%(COM%'"))
                {
                    foreach (ManagementObject o in searcher.Get())
                    {
                        string caption = (o["Caption"] ?? "").ToString();
                        string pnp = (o["PNPDeviceID"] ?? "").ToString().ToUpperInvariant();
                        string port = ExtractComFromCaption(caption);
                        if (string.IsNullOrEmpty(port) || !ports.Contains(port, StringComparer.OrdinalIgnoreCase)) continue;

                        int score = 0;
                        // Arduino Uno clones with CH340
                        if (pnp.Contains("VID_1A86") && pnp.Contains("PID_7523")) score += 200;
                        if (caption.ToUpperInvariant().Contains("CH340") || caption.ToUpperInvariant().Contains("CH341")) score += 30;
                        if (caption.ToUpperInvariant().Contains("USB-SERIAL")) score += 15;

                        if (score > bestScore)
                        {
                            bestScore = score;
                            best = port;
                            reason = caption;
                        }
                    }
                }

                // This fallback only applies when no WMI entry matched a current port name.
                if (best == null && ports.Length == 1)
                {
                    best = ports[0];
                    reason = "Enda tillgängliga porten valdes.";
                }

                return best;
            }
            catch (Exception ex)
            {
                // A WMI error yields null, so callers fall back to their own handling.
                reason = "WMI-fel: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Uses the last "(COM" group, so a caption with earlier parentheses still works:
        /// "USB-SERIAL CH340 (COM4)" gives "COM4". Returns null when no closing parenthesis
        /// follows.
        /// </summary>
        private static string ExtractComFromCaption(string caption)
        {
            if (string.IsNullOrEmpty(caption)) return null;
            int start = caption.LastIndexOf("(COM", StringComparison.OrdinalIgnoreCase);
            if (start < 0) return null;
            int end = caption.IndexOf(')', start);
            if (end < 0) return null;
            return caption.Substring(start + 1, end - start - 1);
        }

        /// <summary>
        /// Runs the steps in order: selection check, port re-check, open probe, tool self-test,
        /// then the timed avrdude run, with the result judged by exit code. Everything runs on the
        /// UI thread except the wait for the process to exit.
        /// </summary>
        private async Task FlashAsync()
        {
            if (CmbPort.SelectedItem == null)
            {
                MessageBox.Show(MsgNeedSel, "Behöver modul", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            string com = CmbPort.SelectedItem.ToString();
            const int baud = 115200;
            // If the selected port is gone, a fresh guess replaces it. The list is not reloaded,
            // so the guess may be missing from the combo box, but com is still set to it.
            if (!SerialPort.GetPortNames().Contains(com, StringComparer.OrdinalIgnoreCase))
            {
                var guess = BestGuessModulePort(out _);
                if (!string.IsNullOrEmpty(guess))
                {
                    for (int i = 0; i < CmbPort.Items.Count; i++)
                    {
                        if (string.Equals(CmbPort.Items[i].ToString(), guess, StringComparison.OrdinalIgnoreCase))
                            CmbPort.SelectedIndex = i;
                    }
                    com = guess;
                }
                else
                {
                    MessageBox.Show(MsgNeedSel, "Behöver modul", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            // The probe runs before SetBusy(true), so the SetBusy(false, ...) here only sets the
            // failure text and leaves the controls enabled.
            if (!CanOpenPort(com, baud, out _))
            {
                SetBusy(false, StatusFail);
                MessageBox.Show(
                    "Modulen svarar inte på vald port.\n" +
                    "• Kontrollera USB-kabeln\n" +
                    "• Klicka ”Hitta min modul” och försök igen.",
                    "Ingen kontakt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            SetBusy(busy: true, text: StatusPrep);
            try
            {
                // Confirms that the extracted executable starts at all before a real run is
                // attempted.
                if (!AvrdudeSelfTest())
                {
                    SetBusy(false, StatusFail);
                    MessageBox.Show(MsgStartErr, "Startfel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                SetBusy(busy: true, text: StatusRun);

                // With COM3 this builds: -q -q -C "<TempDir>\avrdude.conf" -p m328p -c arduino -P
                // COM3 -b 115200 -D -U flash:w:"<TempDir>\firmware.hex":i. The paths are quoted
                // because the temp path can contain spaces. -D skips the chip erase and :i marks
                // the file as Intel hex.
                var args = new StringBuilder();
                args.Append("-q -q ");
                args.AppendFormat("-C \"{0}\" ", AvrdudeConfPath);
                args.Append("-p m328p -c arduino ");
                args.AppendFormat("-P {0} -b {1} -D ", com, baud);
                args.AppendFormat("-U flash:w:\"{0}\":i", FirmwareHexPath);

                var psi = new ProcessStartInfo
                {
                    FileName = AvrdudeExePath,
                    Arguments = args.ToString(),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WorkingDirectory = TempDir,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8
                };
                // Prepending TempDir makes that folder searched before the rest of PATH, so the
                // extracted libusb0.dll is found there.
                psi.EnvironmentVariables["PATH"] = TempDir + ";" + Environment.GetEnvironmentVariable("PATH");

                using (var proc = new Process { StartInfo = psi })
                {
                    if (!proc.Start())
                        throw new Exception("Processen kunde inte startas.");

                    var exitTask = Task.Run(() => proc.WaitForExit());
                    // WaitForExit runs on a pool thread so the UI stays responsive. Whichever task
                    // finishes first wins, and if the FlashTimeoutMs delay wins the run counts as a
                    // timeout.
                    if (await Task.WhenAny(exitTask, Task.Delay(FlashTimeoutMs)) != exitTask)
                    {
                        // Kill and the short wait are best-effort: their errors are swallowed so
                        // the timeout is still reported.
                        try { proc.Kill(); } catch { }
                        try { proc.WaitForExit(3000); } catch { }
                        throw new TimeoutException("Uppdateringen tog för lång tid.");
                    }

                    
                    // Only exit code 0 counts as success, and any other code leads to MsgFail.
                    if (proc.ExitCode == 0)
                    {
                        // Fills the bar so it shows completion once SetBusy stops the marquee.
                        Progress.Style = ProgressBarStyle.Blocks;
                        Progress.Value = Progress.Maximum;
                        SetBusy(false, StatusOk);
                        MessageBox.Show(MsgOk, "Färdigt", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        SetBusy(false, StatusFail);
                        MessageBox.Show(MsgFail, "Misslyckad uppdatering", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (TimeoutException)
            {
                SetBusy(false, StatusFail);
                MessageBox.Show(MsgTimeout, "Tidsgräns", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception)
            {
                // Covers a failed process start and any other error, both reported with MsgFail.
                SetBusy(false, StatusFail);
                MessageBox.Show(MsgFail, "Fel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the tool with "-?" and accepts exit code 0 or 1. If the process has not exited
        /// within 3000 ms, reading ExitCode throws and the catch returns false. A missing
        /// executable throws at Start and also gives false.
        /// </summary>
        private bool AvrdudeSelfTest()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = AvrdudeExePath,
                    Arguments = "-q -q -?",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WorkingDirectory = TempDir
                };
                psi.EnvironmentVariables["PATH"] = TempDir + ";" + Environment.GetEnvironmentVariable("PATH");

                using (var proc = Process.Start(psi))
                {
                    proc.WaitForExit(3000);
                    return proc.ExitCode == 0 || proc.ExitCode == 1;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// While busy, the button, the find button and the port list are all disabled. The bar
        /// switches to Marquee, which animates without a value, and returns to Blocks, which shows
        /// Value, when the work ends.
        /// </summary>
        private void SetBusy(bool busy, string text)
        {
            BtnFlash.Enabled = !busy;
            BtnFind.Enabled = !busy;
            CmbPort.Enabled = !busy;
            LblStatus.Text = text;
            Progress.Style = busy ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
        }
    }
}
