/*
 * Chooses the startup form from the first command-line argument.
 */
using System;
using System.Windows.Forms;

namespace hphksVer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            String[] args = Environment.GetCommandLineArgs();

            // "/verify", in any case, opens the validator. With no argument Form1 runs and closes
            // at once. Any other argument runs nothing.
            if (args.Length > 1)
            {
                if(args[1].ToLowerInvariant().CompareTo("/verify") == 0)
                {
                    Application.Run(new CFileValidtorForm());
                }
                
            }
            else
            {
                Application.Run(new Form1());
            }

        }
    }
}
