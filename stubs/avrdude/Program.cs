// Stand-in for the Windows avrdude.exe that Regulär Updater unpacks and runs: it starts Debian's
// avrdude with the same arguments, passes its output through and returns its exit code.
using System.Diagnostics;
using System.Linq;

namespace AvrdudeStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "avrdude",
                Arguments = string.Join(" ", args.Select(a => "\"" + a + "\"")),
                UseShellExecute = false
            };
            using (var proc = Process.Start(psi))
            {
                proc.WaitForExit();
                return proc.ExitCode;
            }
        }
    }
}
