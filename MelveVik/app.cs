namespace MelveVik
{
    using System;
    using System.Windows.Media.Animation;
    using System.Windows;
    using System.Diagnostics;
    using System.Windows.Controls;
    using System.Linq;


    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Raised when an assembly cannot be found. A satellite resource assembly is optional, so
        /// it is left unresolved and the neutral resources are used. For any other, the message
        /// box blocks until dismissed, then Environment.Exit ends the process.
        /// </summary>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (new System.Reflection.AssemblyName(args.Name).Name.EndsWith(".resources"))
                return null;
            MessageBox.Show(string.Concat("Cannot load assembly:\r\n", args.Name, "\r\n\r\nPlease reinstall the HP Software Framework.\r\n", "The application will now exit."), "hpCaslClient (" + Process.GetCurrentProcess().MainModule.ModuleName + ")");
            Environment.Exit(1);
            return null;
        }
        private void Application_Startup(object sender, StartupEventArgs e)
		{
            // Registered first, so any assembly that fails to load from here on ends the process
            // with the message instead of an unhandled exception.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                Process currentProcess = Process.GetCurrentProcess();

                bool areWeAlreadyRunningSameSession = false;

                Process[] myProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
                if (myProcesses.Length > 1)
                {
                    foreach (Process proc in myProcesses)
                    {
                        // Only another process with the same name in the same session counts, so
                        // copies running in other users' sessions do not stop this one.
                        if (proc.SessionId == currentProcess.SessionId && proc.Id != currentProcess.Id)
                        {
                            areWeAlreadyRunningSameSession = true;
                            break;
                        }
                    }

                    // If another instance is already running in our session, quit
                    if (areWeAlreadyRunningSameSession)
                    {
                        Application.Current.Shutdown();
                    }
                }

		}
    }
}
