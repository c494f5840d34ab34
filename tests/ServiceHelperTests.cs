using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // The install helper run as setup runs it, against the service manager stand-in.
    public class ServiceHelperTests
    {
        const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\hpHotkeyMonitor";
        const string RunOnceEx = @"Software\Microsoft\Windows\CurrentVersion\RunOnceEx";

        private static int RunHelper()
        {
            Registry.LocalMachine.DeleteSubKeyTree(RunOnceEx, false);
            string sExe = Path.Combine(Path.GetDirectoryName(typeof(ServiceHelperTests).Assembly.Location), "hphkServiceInstallHelper.exe");
            using (Process p = Process.Start(new ProcessStartInfo("mono", "\"" + sExe + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void RestartsRunningMonitorAndSchedulesDelete()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + ServiceKey, "Status", 4);
            Assert.Equal(0, RunHelper());
            Assert.Equal(4, Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ServiceKey, "Status", null));
            Assert.Equal(0x88, Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + RunOnceEx, "Flags", null));
            Assert.Equal("||del hphkServiceInstallHelper.exe /f /q", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + RunOnceEx + @"\0001", "Command", null));
        }

        [Fact]
        public void FailsWithoutMonitorAndWritesNothing()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
            Assert.NotEqual(0, RunHelper());
            Assert.Null(Registry.LocalMachine.OpenSubKey(RunOnceEx));
        }
    }
}
