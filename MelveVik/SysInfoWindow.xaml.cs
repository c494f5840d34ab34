namespace MelveVik
{
	using System;
	using hpUIFramework;
	using System.Windows;
    using System.Windows.Controls;
    using System.Diagnostics;
    using System.Windows.Input;
    using hpCasl;

	/// <summary>
	/// Interaction logic for SysInfoWindow.xaml
	/// </summary>
	public partial class SysInfoWindow : StyleWindow
	{
        /// <summary>
        /// Used only for the running-process check; the launched path spells out the file name
        /// separately.
        /// </summary>
        private const string MSINFO = "msinfo32.exe";

		public SysInfoWindow()
		{
			InitializeComponent();
		}
        /// <summary>
        /// Once the list view has loaded, adjust the widths of its columns
        /// </summary>
        private void listView1_Loaded(object sender, RoutedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridView gv = lv.View as GridView;
            // Runs on Loaded because ActualWidth is 0 before layout. Column 0 gets 48 px over its
            // measured width, for example 120 becomes 168. Column 1 fills the rest less 8 px.
            gv.Columns[0].Width = gv.Columns[0].ActualWidth + 32 + 16;
            gv.Columns[1].Width = lv.ActualWidth - gv.Columns[0].Width - 8;
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            // Stop staying on top so msinfo32 can be shown above this window
            this.Topmost = false;
            LaunchMicrosoftSysInfo();
        }

        /// <summary>
        /// Launches the Microsoft Sys Info Utility
        /// </summary>
        private void LaunchMicrosoftSysInfo()
        {
            Global.log.TraceIn();

            try
            {
                // Omit file extension from file to search for
                string MSinfo = System.IO.Path.GetFileNameWithoutExtension(MSINFO);

                // Check if there are any other instances of it running
                Process[] pMSinfos = Process.GetProcessesByName(MSinfo);
                // GetProcessesByName sees every session on the machine, so a copy open for another
                // user also stops the launch.
                if (pMSinfos.Length != 0)
                {
                    // A copy is already running, exit
                    Global.log.Verbose("A copy of MS SysInfo is already running");
                    Global.log.TraceOut("Aborted");
                    return;
                }
            }
            catch (Exception e)
            {
                Global.log.Error("An Exception occurred: {0}\n", e.Message);
                Global.log.TraceOut("Aborted");
                return;
            }

            try
            {
                // If CommonProgramFiles is unset, only the relative suffix remains; Process.Start
                // then fails and the catch below logs it.
                String strExecutable = string.Empty;

                // Get the folder that is referenced by the System Variable CommonProgramFiles
                strExecutable = Environment.GetEnvironmentVariable("CommonProgramFiles");

                // Append this string to the path above.
                strExecutable += @"\Microsoft Shared\MSInfo\msinfo32.exe"; 

                // Launch it
                Global.log.Verbose("Launching {0}", strExecutable);
                Process.Start(strExecutable);
            }
            catch (Exception e)
            {
                Global.log.Error("An Exception occurred: {0}\n", e.Message);
            }

            Global.log.TraceOut();
        }

        private void StyleWindow_KeyUp(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if (Key.Escape == key)
            {
                CloseSysInfoWindow();
            }
            // Display version message box when user hits V
            else if (Key.V == key)
            {
                try
                {
                    // Any failure here, including reading Casl.FileVersion, is ignored, so the V
                    // key never closes or crashes the window.
                    MessageBox.Show("HP Hotkey Support v. " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\nHP CASL Version: " + Casl.FileVersion, "MellaDor");
                }
                catch (Exception)
                {
                }
            }
        }

        private void CloseSysInfoWindow()
        {
            // App.xaml sets no ShutdownMode, so closing the last window ends the application.
            Hide();
            Close();
        }
	}
}
