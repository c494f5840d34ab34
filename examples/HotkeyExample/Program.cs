// Does the part of the program that loads the hotkey plug-in and of the monitor service that
// signals hotkeys, or, with /hook, of the keyboard that presses them.
//   HotkeyExample <event> <data>                          signal the event with a data value
//   HotkeyExample /hook <event> vk <vkCode>                press a Lock key
//   HotkeyExample /hook <event> scan <scanCode> [<ordinal> <data>]
//                                                         press an Fn key (the extended flag set);
//                                                         scan code 1 reports ordinal and data to the BIOS
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using hpCasl;

namespace HotkeyExample
{
    class Program
    {
        const string DataKey = @"SOFTWARE\Policies\MellaDor\IXVEVO HotKey Support\{3569DBE5-FA4F-4e7e-96EC-540202073739}\Data";
        const string SettingsKey = @"SOFTWARE\MellaDor\IXVEVO Hotkey Support";
        const string WaitObjectPrefix = @"Global\{3569DBE5-FA4F-4E7E-96EC-540202073739}";
        const int LLKHF_EXTENDED = 0x01;

        [DllImport("user32.dll")]
        static extern void PressKey(int vkCode, int scanCode, int flags);

        static int Main(string[] args)
        {
            bool bHook = args.Length > 0 && args[0] == "/hook";
            int iArg = bHook ? 1 : 0;
            if (args.Length < iArg + 2)
            {
                Console.WriteLine("usage: HotkeyExample <event> <data> | /hook <event> vk <vkCode> | /hook <event> scan <scanCode> [<ordinal> <data>]");
                return 2;
            }
            string sEvent = args[iArg];
            Registry.LocalMachine.CreateSubKey(SettingsKey).SetValue("UseKeyboardHook", bHook ? 1 : 0, RegistryValueKind.DWord);

            EventPlugin plugin = new EventPlugin();
            Console.WriteLine("Supported events: " + string.Join(", ", plugin.SupportedEvents()));

            AutoResetEvent called = new AutoResetEvent(false);
            enReturnCode eRet = plugin.Register(sEvent, enEventType.eHardwareEvent, (name, e) =>
            {
                Console.WriteLine("Handler called: event {0}, data {1}", name, e.data ?? "(none)");
                called.Set();
            });
            if (eRet != enReturnCode.eSuccess)
            {
                Console.WriteLine("Register {0} returned {1}", sEvent, eRet);
                return 1;
            }

            if (bHook)
            {
                int iCode = Number(args[iArg + 2]);
                if (args[iArg + 1] == "vk")
                {
                    PressKey(iCode, 0, 0);
                }
                else
                {
                    if (args.Length > iArg + 4)
                        CaslHotkey.WmiBIOSClient.ReportHotkey((ushort)Number(args[iArg + 3]), (ushort)Number(args[iArg + 4]));
                    PressKey(0, iCode, LLKHF_EXTENDED);
                }
            }
            else
            {
                // A hotkey comes after registration, once the event's thread waits on its object.
                Thread.Sleep(200);
                Registry.LocalMachine.CreateSubKey(DataKey).SetValue(sEvent, Number(args[iArg + 1]), RegistryValueKind.DWord);
                string sWaitObject = WaitObjectPrefix + sEvent + "." + Process.GetCurrentProcess().SessionId;
                EventWaitHandle.OpenExisting(sWaitObject).Set();
                if (!called.WaitOne(5000))
                    Console.WriteLine("The handler was not called.");
            }

            Console.WriteLine("Unregister {0} returned {1}", sEvent, plugin.Unregister(sEvent));
            return 0;
        }

        static int Number(string s)
        {
            return s.StartsWith("0x") ? Convert.ToInt32(s.Substring(2), 16) : int.Parse(s);
        }
    }
}
