using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Regulär_Updater;
using Xunit;

namespace RegularUpdater.Tests
{
    /// <summary>
    /// Drives the program's window as a user would. Tests run under stubs/module.sh, which puts the
    /// module's stand-in on /dev/ttyUSB0.
    /// </summary>
    public class MainFormTests : IClassFixture<MainFormTests.RunningProgram>
    {
        private static readonly string Root = FindRoot();
        private readonly RunningProgram App;

        public MainFormTests(RunningProgram app)
        {
            App = app;
        }

        [Fact]
        public void StartOpensTheWindowAndUnpacksTheResources()
        {
            Assert.Equal("Regulär - Upgrd. SW 5", App.Do(f => f.Text));
            Assert.Equal("Uppdatera din I/O-modul", App.TextOf("LblHeader"));
            Assert.Equal("1) Anslut modulens USB-kabel till datorn.", App.TextOf("LblStep1"));
            Assert.Equal("2) Hitta och välj modulen nedan.", App.TextOf("LblStep2"));
            Assert.Equal("3) Klicka ”Starta uppdatering”.", App.TextOf("LblStep3"));
            Assert.Equal("Hitta min modul", App.TextOf("BtnFind"));
            Assert.Equal("Starta uppdatering", App.TextOf("BtnFlash"));

            // TempDir is read by reflection as a non-public instance field, so renaming it breaks
            // this test.
            string tempDir = App.Do(f => (string)typeof(MainForm)
                .GetField("TempDir", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
            AssertSameBytes("src/Resources/avrdude.conf", Path.Combine(tempDir, "avrdude.conf"));
            AssertSameBytes("src/Resources/firmware.hex", Path.Combine(tempDir, "firmware.hex"));
            AssertSameBytes("stubs/avrdude/bin/avrdude.exe", Path.Combine(tempDir, "avrdude.exe"));
        }

        [Fact]
        public void FindListsTheModuleAndSelectsByTheNumberOfPorts()
        {
            App.Click("BtnFind");
            // Controls are read inside Do so the access runs on the UI thread.
            string[] ports = App.Do(f => App.Port.Items.Cast<object>().Select(p => p.ToString()).ToArray());
            Assert.Contains("/dev/ttyUSB0", ports);
            // Other serial devices may be present. The module is expected to be chosen
            // automatically only when it is the sole port.
            if (ports.Length == 1)
            {
                Assert.Equal("/dev/ttyUSB0", App.Do(f => App.Port.SelectedItem));
                Assert.Equal("Modul hittad. Klar att starta.", App.TextOf("LblStatus"));
            }
            else
            {
                Assert.Equal("Ingen modul hittades automatiskt. Välj i listan.", App.TextOf("LblStatus"));
            }
        }

        [Fact]
        public void UpdateWritesTheFirmwareIntoTheModule()
        {
            App.Select("/dev/ttyUSB0");
            App.Click("BtnFlash");
            Assert.Equal("Klart! Modulen är uppdaterad och redo att användas.", App.CloseMessageBox());
            Assert.Equal("Klart. Modulen är uppdaterad.", App.TextOf("LblStatus"));

            // MODULE_FLASH must be set in the environment and names the saved flash image.
            byte[] flash = File.ReadAllBytes(Environment.GetEnvironmentVariable("MODULE_FLASH"));
            foreach (string line in File.ReadAllLines(Path.Combine(Root, "src/Resources/firmware.hex")))
            {
                // Only Intel HEX data records (type "00", at characters 7–8) carry bytes. For
                // example, ":10010000…" holds 0x10 = 16 bytes starting at address 0x0100, two hex
                // digits per byte from character 9.
                if (line.Substring(7, 2) != "00") continue;
                int count = Convert.ToInt32(line.Substring(1, 2), 16);
                int address = Convert.ToInt32(line.Substring(3, 4), 16);
                for (int i = 0; i < count; i++)
                {
                    Assert.Equal(Convert.ToByte(line.Substring(9 + 2 * i, 2), 16), flash[address + i]);
                }
            }
        }

        [Fact]
        public void UpdateFailsOnAPortThatAnswersNonsenseAndStopsWhenThePortIsGone()
        {
            // A second pty whose far end echoes what it is sent: a device that is no module.
            var echo = Process.Start("socat", "PTY,link=/dev/ttyUSB1,raw,echo=0 EXEC:cat");
            try
            {
                while (!File.Exists("/dev/ttyUSB1")) Thread.Sleep(100);
                // The search runs again so that the list contains /dev/ttyUSB1.
                App.Click("BtnFind");
                App.Select("/dev/ttyUSB1");
                App.Click("BtnFlash");
                Assert.StartsWith("Uppdateringen kunde inte slutföras.", App.CloseMessageBox());
                Assert.Equal("Uppdateringen misslyckades.", App.TextOf("LblStatus"));

                // The cable is pulled after the list was read, and no module is left to guess.
                Process.Start("kill", echo.Id.ToString()).WaitForExit();
                // The test waits for socat to exit so the port is gone before the next click.
                echo.WaitForExit();
                App.Click("BtnFlash");
                Assert.StartsWith("Ingen modul vald.", App.CloseMessageBox());
            }
            finally
            {
                // This keeps socat from outliving a failed assertion.
                if (!echo.HasExited) echo.Kill();
            }
        }

        private static void AssertSameBytes(string embedded, string unpacked)
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(Root, embedded)), File.ReadAllBytes(unpacked));
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// Runs Program.Main once for all tests, on a thread of its own: under Mono, the awaits of a
        /// second Program.Main in the same process never resume.
        /// </summary>
        public sealed class RunningProgram : IDisposable
        {
            private readonly Thread UiThread;
            private readonly MainForm Form;

            public RunningProgram()
            {
                UiThread = new Thread(Program.Main);
                // WinForms needs its UI thread in a single-threaded apartment.
                UiThread.SetApartmentState(ApartmentState.STA);
                UiThread.Start();
                // Invoke throws until the window handle exists, so the search waits for
                // IsHandleCreated rather than just the form.
                Form = WaitFor(() => Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.IsHandleCreated));
                // Lets the detection that Load schedules 400 ms after start run first.
                Thread.Sleep(1000);
            }

            public ComboBox Port => (ComboBox)Form.Controls["CmbPort"];

            public T Do<T>(Func<MainForm, T> action)
            {
                // Invoke blocks until the action has run on the UI thread.
                return (T)Form.Invoke(action, Form);
            }

            public string TextOf(string control)
            {
                return Do(f => f.Controls[control].Text);
            }

            public void Select(string port)
            {
                Do(f => Port.SelectedItem = port);
            }

            /// <summary>Clicks without waiting, as a click may open a modal message box.</summary>
            public void Click(string button)
            {
                Form.BeginInvoke((Action)(() => ((Button)Form.Controls[button]).PerformClick()));
                // This gives the click 200 ms to take effect. A handler that runs longer is not
                // waited for.
                Thread.Sleep(200);
            }

            /// <summary>Waits for the message box, closes it and returns its text.</summary>
            public string CloseMessageBox()
            {
                // Any open form other than the main window is taken to be the message box.
                Form box = WaitFor(() => Do(f => Application.OpenForms.Cast<Form>().FirstOrDefault(o => o != f)));
                return Do(f =>
                {
                    box.Close();
                    // msgbox_text is a non-public field of the message box's form class, so this
                    // works only where that field exists.
                    return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                });
            }

            private static T WaitFor<T>(Func<T> find) where T : class
            {
                // Up to 600 tries 100 ms apart, about 60 seconds, before giving up.
                for (int i = 0; i < 600; i++)
                {
                    T found = find();
                    if (found != null) return found;
                    Thread.Sleep(100);
                }
                throw new TimeoutException();
            }

            public void Dispose()
            {
                // Closing the form ends Application.Run, so Program.Main returns and Join can
                // finish.
                Do(f => { f.Close(); return 0; });
                UiThread.Join();
            }
        }
    }
}
