/*
 * Waits up to two minutes for the hpHotkeyMonitor service to run, then, if it accepts a stop,
 * stops it, polls until stopped and starts it again. It then writes a Flags value and a 0001 entry
 * under the machine-wide RunOnceEx key, whose Command deletes this executable.
 */
using System;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Threading;

namespace hphkServiceInstallHelper
{
    class Program
    {
        const string RunOnceEx = @"Software\Microsoft\Windows\CurrentVersion\RunOnceEx";
        const string DelCmd = @"||del hphkServiceInstallHelper.exe /f /q";
        static void Main(string[] args)
        {
            try
            {

                ServiceController sc = new ServiceController("hpHotkeyMonitor");
                // If the service is not running within two minutes, this throws a timeout
                // exception, so no registry value is written.
                sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 2, 0));
                if (sc.CanStop)
                {
                    sc.Stop();
                    while (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        Thread.Sleep(1000);
                        // Status is cached by the controller, so without Refresh the loop would
                        // keep reading the old value.
                        sc.Refresh();
                    }
                    sc.Start();
                }

                int flags = 0x00000088;
                RegistryKey key = Registry.LocalMachine.CreateSubKey(RunOnceEx);
                if (key != null)
                {
                    key.SetValue("Flags", flags, RegistryValueKind.DWord);
                    key.Close();
                }

                key = Registry.LocalMachine.CreateSubKey(RunOnceEx + @"\0001");
                if (key != null)
                {
                    key.SetValue("Command", DelCmd, RegistryValueKind.String);
                    key.Close();
                }
                
            }
            catch(Exception e)
            {
                throw e;
            }
        }
    }
}
