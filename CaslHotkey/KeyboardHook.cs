using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CaslHotkey
{
    public class KeyboardHook
    {
        #region Structs
        [StructLayout(LayoutKind.Sequential)]
        private class KeyboardHookStruct
        {
            // Refer to MSDN for the below values
            public int vkCode;      // Virtual Key Code - pressed
            public int scanCode;    // Hardware scan code
            public int flags;       // flags
            public int time;        // time stamp for the message
            public int dwExtraInfo; // extra info
            public KeyboardHookStruct()
            {
            }
        }
        #endregion

        // Win32 Declarations
        private const int WH_KEYBOARD_LL = 13;

        // keyboard messages for WM_KEYDOWN & WM_KEYUP events
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;

        // virtual keys
        private const byte VK_CAPITAL = 20;
        private const byte VK_NUMLOCK = 144;
        private const byte VK_SCROLL = 145;
        private const int KF_EXTENDED = 0x0100;    // extended key
        private const int LLKHF_EXTENDED = 0x01;    // extended keyboard event struct
        private delegate int HookProc(int nCode, int wParam, IntPtr lParam);
        private static HookProc KeyboardHookProcedure;
        private int m_hKeyboardHook = 0;
        private System.Collections.Generic.List<HotkeyEvent> m_hotkeyEventList;

        private bool m_bVistaOrLater;

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        private static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        private static extern int UnhookWindowsHookEx(int idHook);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern int CallNextHookEx(int idHook, int nCode, int wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int vKey);

        [DllImport("hkutils.dll")]
        private static extern UInt32 HotkeyGetXPVolumeData();
        


        // This is the correspondence between the hotkey ordinal as stored in the BIOS
        //  and the event names used by CASL/CASLX apps.

        private enum enHotkeyOrdinal : short
        {
            HK_ORDINAL_UNDEFINED = -1,
            HK_ORDINAL_SYSINFO = 305,
            HK_ORDINAL_BRIGHTNESS_DOWN = 438,
            HK_ORDINAL_BRIGHTNESS_UP = 439,
            HK_ORDINAL_VOLUME_MUTE = 1002,
            HK_ORDINAL_VOLUME_DOWN = 1001,
            HK_ORDINAL_VOLUME_UP = 1000,
            HK_ORDINAL_AMBIENT_LIGHT_SENSOR = 425,
            HK_ORDINAL_QUICK_LOOK = 622,
            HK_ORDINAL_QUICK_WEB = 623,
            HK_ORDINAL_QUICK_LOCK = 413,
            HK_ORDINAL_TOGGLE_DISPLAY = 430,
            HK_ORDINAL_POWER_OPTIONS = 414,
            HK_ORDINAL_HELP_AND_SUPPORT = 411,
            HK_ORDINAL_FUNCTION_B = 8604,
            HK_ORDINAL_MIC = 624,
        }

        /// <summary>
        /// Several ordinals map to one event name, such as up and down both mapping to
        /// Hotkey.Brightness. Subscribers tell them apart only through the data value.
        /// </summary>
        private Dictionary<enHotkeyOrdinal, string> dictOrdToEventName = new Dictionary<enHotkeyOrdinal, string>
        {
            { enHotkeyOrdinal.HK_ORDINAL_SYSINFO, "Hotkey.SystemInformation" },
            { enHotkeyOrdinal.HK_ORDINAL_BRIGHTNESS_DOWN, "Hotkey.Brightness" },
            { enHotkeyOrdinal.HK_ORDINAL_BRIGHTNESS_UP, "Hotkey.Brightness" },
            { enHotkeyOrdinal.HK_ORDINAL_VOLUME_MUTE, "Hotkey.Volume" },
            { enHotkeyOrdinal.HK_ORDINAL_VOLUME_DOWN, "Hotkey.Volume" },
            { enHotkeyOrdinal.HK_ORDINAL_VOLUME_UP, "Hotkey.Volume" },
            { enHotkeyOrdinal.HK_ORDINAL_AMBIENT_LIGHT_SENSOR, "Hotkey.AmbientLightSensor" },
            { enHotkeyOrdinal.HK_ORDINAL_QUICK_LOOK, "Hotkey.QuickLook" },
            { enHotkeyOrdinal.HK_ORDINAL_QUICK_WEB, "Hotkey.QuickWeb" },
            { enHotkeyOrdinal.HK_ORDINAL_QUICK_LOCK, "Hotkey.QuickLock" },
            { enHotkeyOrdinal.HK_ORDINAL_TOGGLE_DISPLAY, "Hotkey.DisplaySwitch" },
            { enHotkeyOrdinal.HK_ORDINAL_POWER_OPTIONS, "Hotkey.PowerOptions" },
            { enHotkeyOrdinal.HK_ORDINAL_HELP_AND_SUPPORT, "Hotkey.HelpAndSupport" },
            { enHotkeyOrdinal.HK_ORDINAL_FUNCTION_B, "Hotkey.FunctionB" },
            { enHotkeyOrdinal.HK_ORDINAL_MIC, "Hotkey.MIC" },
       };

        // This is the correspondence between the keyboard scancode, which is proxied by the BIOS,
        //  and the event names used by CASL/CASLX apps.

        private enum enHotkeyScancode
        {
            /// <summary>
            /// SINGLESCANCODE and SYSINFO share the value 1, so a lookup by either finds the same
            /// dictionary entry.
            /// </summary>
            HK_SCANCODE_SINGLESCANCODE = 1,
            HK_SCANCODE_SYSINFO = 1,
            HK_SCANCODE_BRIGHTNESS_DOWN = 0x12,
            HK_SCANCODE_BRIGHTNESS_UP = 0x17,
            HK_SCANCODE_VOLUME_MUTE = 0x20,
            HK_SCANCODE_VOLUME_DOWN = 0x2E,
            HK_SCANCODE_VOLUME_UP = 0x30,
            HK_SCANCODE_AMBIENT_LIGHT_SENSOR = 0x33,
            HK_SCANCODE_DEFAULT_EMAIL = 0x6C,
            HK_SCANCODE_DEFAULT_BROWSER = 0x32,
        }

        private Dictionary<enHotkeyScancode, string> dictScanCodeToEventName = new Dictionary<enHotkeyScancode, string>
        {
            { enHotkeyScancode.HK_SCANCODE_SINGLESCANCODE, "Hotkey.SystemInformation" },
            { enHotkeyScancode.HK_SCANCODE_BRIGHTNESS_DOWN, "Hotkey.Brightness" },
            { enHotkeyScancode.HK_SCANCODE_BRIGHTNESS_UP, "Hotkey.Brightness" },
            { enHotkeyScancode.HK_SCANCODE_VOLUME_MUTE, "Hotkey.Volume" },
            { enHotkeyScancode.HK_SCANCODE_VOLUME_DOWN, "Hotkey.Volume" },
            { enHotkeyScancode.HK_SCANCODE_VOLUME_UP, "Hotkey.Volume" },
            { enHotkeyScancode.HK_SCANCODE_AMBIENT_LIGHT_SENSOR, "Hotkey.AmbientLightSensor" },
            { enHotkeyScancode.HK_SCANCODE_DEFAULT_EMAIL, "Hotkey.QuickLook" },
            { enHotkeyScancode.HK_SCANCODE_DEFAULT_BROWSER, "Hotkey.QuickWeb" },
        };


        // Constructor:
        // Initialize the private variables and print out if this is Vista or later
        public KeyboardHook()
        {
            // Get the operating system version.  
            m_bVistaOrLater = (Environment.OSVersion.Platform == PlatformID.Win32NT) && (Environment.OSVersion.Version.Major >= 6);
            Global.log.Verbose("m_bVistaOrLater = {0}", m_bVistaOrLater.ToString());
        }

        // Destructor:
        ~KeyboardHook()
        {
            // The finalizer passes false so it never throws a Win32Exception on the finalizer
            // thread.
            StopHook(false);
        }


        public void UpdateEventList(System.Collections.Generic.List<HotkeyEvent> hotkeyEventList)
        {
            m_hotkeyEventList = hotkeyEventList;
        }

        // Install the keyboard hook process
        public int StartHook()
        {
            Global.log.TraceIn();
            int iReturn = 0;
            try
            {
                // A second StartHook while a hook is installed does nothing and returns 0, so at
                // most one hook handle is held at a time.
                if (m_hKeyboardHook == 0)
                {
                    // Create an instance of HookProc.
                    Global.log.Verbose("Install keyboard hook");
                    // The delegate is stored in a static field so the garbage collector cannot
                    // reclaim it while the native hook still holds a pointer to it. A local
                    // variable alone would let it be collected and the next keystroke would call
                    // freed code.
                    KeyboardHookProcedure = new HookProc(KeyboardHookProc);

                    // Note:
                    // You must specify the hInstance and threadId that identify
                    // the DLL containing the hook procedure.  The hInstance
                    // parameter can be a null value only if the dwThreadId parameter is zero 
                    // or specifies the identifier of a thread created by a different process.

                    m_hKeyboardHook =
                        SetWindowsHookEx(
                            WH_KEYBOARD_LL,
                            KeyboardHookProcedure,
                            Marshal.GetHINSTANCE(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0]),
                            0);

                    //If SetWindowsHookEx fails.
                    if (m_hKeyboardHook == 0)
                    {
                        // GetLastWin32Error is read right after the call, before any other
                        // P/Invoke can overwrite it. This depends on SetLastError = true on the
                        // import.
                        iReturn = Marshal.GetLastWin32Error();
                        Global.log.Verbose("SetWindowsHookEx fails " + iReturn);
                        StopHook(false);
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Global.log.Error("Exception: " + e.Message);
                iReturn = e.ErrorCode;
                // Do NOT rethrow
            }
            Global.log.TraceOut();
            return iReturn;
        }

        // Stop the keyboard hook process
        public void StopHook(bool ThrowExceptions)
        {
            Global.log.TraceIn();
            try
            {
                if (m_hKeyboardHook != 0)
                {
                    Global.log.Verbose("Unhooking keyboard...");
                    int iRetVal = UnhookWindowsHookEx(m_hKeyboardHook);
                    // The handle is cleared before the result is checked, so even after a failed
                    // unhook a later StopHook or StartHook never reuses the old handle.
                    m_hKeyboardHook = 0; // Always set this to 0
                    // If UnhookWindowsHookEx fails.
                    if (iRetVal == 0)
                    {
                        int iError = Marshal.GetLastWin32Error();
                        Global.log.Verbose("UnhookWindowsHookEx failed: " + iError);
                        if (ThrowExceptions)
                        {
                            throw new System.ComponentModel.Win32Exception(iError);
                        }
                        else
                        {
                            // Ignore exception so execution can continue
                        }
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Global.log.Error("Exception: " + e.Message);
                // Rethrown only when the caller asked for exceptions
                if (ThrowExceptions)
                    throw;
            }
            Global.log.TraceOut();
        }

        // Hotkey handler callback function
        // This is the procedure called when a keyboard event occurs.  
        private int KeyboardHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            // Messages with a negative nCode must go straight to CallNextHookEx without
            // processing. Only nCode >= 0 carries a keyboard event.
            Global.log.TraceIn("nCode = 0x{0:X8}. wParam = 0x{1:X8}. lParam = 0x{2:X8}", nCode, wParam, lParam);
            if (nCode >= 0)
            {

                // Marshall the data from the callback.
                KeyboardHookStruct kbHookStruct = (KeyboardHookStruct)Marshal.PtrToStructure(lParam, typeof(KeyboardHookStruct));

                Global.log.Verbose("scanCode = 0x{0:X8}, vkCode = 0x{1:X8}, flags = 0x{2:X8}", 
                    kbHookStruct.scanCode,
                    kbHookStruct.vkCode,
                    kbHookStruct.flags);

                // Only key-down is handled. Key-up and system-key messages fall through to the
                // next hook unchanged.
                if (wParam == WM_KEYDOWN)
                {
                    switch (kbHookStruct.vkCode)
                    {
                        case VK_CAPITAL:
                            Global.log.Verbose("VK_CAPITAL");
                            HandleCapsLock();
                            break;
                        case VK_NUMLOCK:
                            Global.log.Verbose("VK_NUMLOCK");
                            HandleNumLock();
                            break;
                        case VK_SCROLL:
                            Global.log.Verbose("VK_SCROLL");
                            HandleScrollLock();
                            break;
                        default:
                            ProcessKeyboardEvent(kbHookStruct);
                            break;
                    }
                }
            }

            // The event is always passed on to the next hook, so this component observes keys but
            // never swallows them.
            Global.log.TraceOut();
            //return next hook for other events
            return CallNextHookEx(m_hKeyboardHook, nCode, wParam, lParam);
        }


        // Process keyboard events
        private void ProcessKeyboardEvent(KeyboardHookStruct kbHookStruct)
        {
            Global.log.TraceIn();

            // Refer to MSDN for hotkey values, comments below reference MSDN
            int iScanCode = kbHookStruct.scanCode;
            //      Specifies a hardware scan code for the key.
            int iVKCode = kbHookStruct.vkCode;
            //      0x00-0xFF	  If vkCode =IME PROCESS(0x00E5) ie 229(DEC) meaning that a key 
            //                      stroke was passed to the IME associated to the hook thread's keyboard layout.
            int iFlags = kbHookStruct.flags;
            //     Specifies the extended-key flag, event-injected flag, context code, and transition-state flag.
            //     0x1 = Extended key 

            enHotkeyOrdinal eKeyOrdinal = enHotkeyOrdinal.HK_ORDINAL_UNDEFINED;
            short iKeyData = 0;

            hpCasl.enReturnCode eRetCode = 0;
            // The BIOS reports special function keys with the extended flag set. Keys without it
            // are ignored here.
            if ((iFlags & LLKHF_EXTENDED) > 0)
            {
                // It is a "special function key" e.g. "Toggle display" or "Mic mute"

                if (iScanCode == (int) enHotkeyScancode.HK_SCANCODE_SINGLESCANCODE)
                {
                    // Scan code 1 with the extended flag means the real key identity must be read
                    // from the BIOS. Every other extended scan code is mapped directly through
                    // dictScanCodeToEventName.
                    eRetCode = GetKeyOrdinalAndDataFromBIOS(ref eKeyOrdinal, ref iKeyData);
                    if (eRetCode == hpCasl.enReturnCode.SUCCESS)
                    {
                        eRetCode = ProcessKeyOrdinal(eKeyOrdinal, iKeyData);
                    }
                }
                else
                {
                    enHotkeyScancode eScanCode = (enHotkeyScancode)iScanCode;
                    eRetCode = ProcessScanCode(eScanCode);
                }
            }
            else
            {
                Global.log.Verbose("Not a Fn key. Nothing to do.");
                // not a special handled key.  Nothing special needed here.
            }

            Global.log.TraceOut();
        }


        private hpCasl.enReturnCode GetKeyOrdinalAndDataFromBIOS(ref enHotkeyOrdinal eKeyOrdinal, ref short iKeyData)
        {
            Global.log.TraceIn();
            hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.SUCCESS;
            try
            {
                // The lock serializes access to the shared wmiCallData block, so two hook
                // callbacks can never overwrite each other's input or output.
                lock (oLock)
                {
                    // We need to call the next bit of code using a thread because 
                    // (i) the existing thread is Global timerThread created in Util.cs - hence it runs with STA quality
                    // and (ii) since we are polling, adding a WMI call to this thread would impose a significant penalty.
                    // See this post in stackoverflow for a similar problem:
                    // http://stackoverflow.com/questions/8671400/createnonce-method-of-wmiconnection-to-be-stored-in-thread-local-variable

                    // Pass the input value to the thread
                    wmiCallData.m_eRetCode = hpCasl.enReturnCode.HOTKEY_ERROR_GETINFO;
                    // These fields are reset before each call so that if the worker fails before
                    // writing, the caller sees HOTKEY_ERROR_GETINFO and an undefined ordinal
                    // rather than data from an earlier key.
                    wmiCallData.m_eKeyOrdinal = enHotkeyOrdinal.HK_ORDINAL_UNDEFINED;
                    wmiCallData.m_iKeyData = 0;

                    // kick the thread off and wait for completion
                    System.Threading.Thread thrdInput = new System.Threading.Thread(WmiCallThread);
                    thrdInput.IsBackground = true;
                    Global.log.Verbose("Starting thread to make WMI call");
                    thrdInput.Start();
                    // Join blocks the hook callback until the BIOS read finishes. The result is
                    // ready when Join returns, but the keystroke is held up for the whole WMI
                    // round trip.
                    thrdInput.Join();
                    Global.log.Verbose("Returned from thread to make WMI call");

                    // collect the output
                    eRetCode = wmiCallData.m_eRetCode;
                    if (eRetCode == hpCasl.enReturnCode.SUCCESS)
                    {
                        eKeyOrdinal = wmiCallData.m_eKeyOrdinal;
                        iKeyData = wmiCallData.m_iKeyData;
                    }
                }
            }
            catch (System.Exception e)
            {
                Global.log.Error("Exception: {0}", e.Message);
                eRetCode = hpCasl.enReturnCode.INTERNAL_EXCEPTION;
            }
            Global.log.TraceOut("Completed with {0}, iKeyOrdinal = {1}, iKeyData = {2}", eRetCode.ToString(), eKeyOrdinal, iKeyData);
            return eRetCode;
        }

        

        private void WmiCallThread()
        {
            Global.log.TraceIn();
            hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.SUCCESS;

            // take a local copy of the input
            // currently no inputs, so not doing anything with it

            byte[] byData = null;
            // The thread needs to have its own copy of the WmiBIOSClient class.
            WmiBIOSClient bwClient = new WmiBIOSClient();
            // The result code is written to wmiCallData on both paths, so the waiting caller
            // always reads a value set by this run.
            if (bwClient != null )
            {
                eRetCode = bwClient.ExecMethodClient(enBIOSCommands.Read, enReadCmdType.KbcHotkeyFunction, null, 0, ref byData, enSizeOut.eSIZE_4);
                wmiCallData.m_eRetCode = eRetCode;
                if (eRetCode == hpCasl.enReturnCode.SUCCESS)
                {
                    // The 4 returned bytes are little-endian. Bytes 0 and 1 are the ordinal, so {
                    // 0xB6, 0x01, ... } gives 0x01B6 = 438, which is HK_ORDINAL_BRIGHTNESS_DOWN.
                    wmiCallData.m_eKeyOrdinal = (enHotkeyOrdinal)((byData[1] << 8) + byData[0]);
                    // Bytes 2 and 3 are the key data in the same order, so { .., .., 0x28, 0x64 }
                    // gives 0x6428.
                    wmiCallData.m_iKeyData = (short)((byData[3] << 8) + byData[2]);
                }
                else
                {
                    Global.log.Error("Error {0} from BIOS WMI call Read/0Ah while getting hotkey info", eRetCode);
                }
            }
            else
            {
                wmiCallData.m_eRetCode = hpCasl.enReturnCode.SEE_LOG;
                Global.log.Error("Instantiation of WmiBIOSClient returned null");
            }


            Global.log.TraceOut("Completed with {0}, iKeyOrdinal = {1}, iKeyData = {2}", eRetCode.ToString(), wmiCallData.m_eKeyOrdinal, wmiCallData.m_iKeyData);
        }

        private object oLock = new object();

        // Data block for WMI call thread.  The caller of the thread stuffs data in here.  On return from the 
        // thread, the caller can collect the output.
        private struct WmiCallData
        {
            public enHotkeyOrdinal m_eKeyOrdinal;
            public short m_iKeyData;
            public hpCasl.enReturnCode m_eRetCode;
        }
        /// <summary>
        /// This block is shared between the caller and the worker thread. It must only be touched
        /// while oLock is held.
        /// </summary>
        private WmiCallData wmiCallData;


        private hpCasl.enReturnCode ProcessKeyOrdinal(enHotkeyOrdinal eKeyOrdinal, short iKeyData)
        {
            Global.log.TraceIn("Started with eKeyOrdinal = {0}, iKeyData = {1}", eKeyOrdinal.ToString(), iKeyData);
            hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.SUCCESS;

            string sEventName = String.Empty;
            eRetCode = GetEventNameFromOrdinal(eKeyOrdinal, ref sEventName);
            if (eRetCode == hpCasl.enReturnCode.SUCCESS)
            {
                uint iData = 0;
                eRetCode = GetAdditionalData(sEventName, iKeyData, ref iData);
                if (eRetCode == hpCasl.enReturnCode.SUCCESS)
                {
                    eRetCode = InvokeCASLEventHandler(sEventName, iData);
                }
            }
            Global.log.TraceOut("Completed with {0}", eRetCode.ToString());
            return eRetCode;
        }


        // Get is any additional data needed for the event
        private hpCasl.enReturnCode GetAdditionalData(string sEventName, short iKeyData, ref uint iDataOut)
        {
            Global.log.TraceIn("Started with sEventName = '{0}', iKeyData = {1}", sEventName, iKeyData);
            hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.SUCCESS;

            switch (sEventName)
            {
                case "Hotkey.Brightness":
                    iDataOut = GetBrightnessData(iKeyData);
                    break;
                case "Hotkey.Volume":
                    iDataOut = GetVolumeData(iKeyData);
                    break;

                case "Hotkey.AmbientLightSensor":
                    // Low order byte has the value for the sensor for both in and out key presses
                    iDataOut = (uint)(iKeyData & 0xFF);
                    break;

                case "Hotkey.DisplaySwitch":
                    // For these values, send whatever was provided in the WMI call up to the application
                    iDataOut = (uint)iKeyData;
                    break;

                default:
                    // No additional data provided from WMI call to BIOS.  The byData value was probably 0x00000000.
                    iDataOut = (uint)iKeyData;
                    Global.log.Verbose("No additional data required for event '{0}'", sEventName);
                    eRetCode = hpCasl.enReturnCode.SUCCESS;
                    break;
            }
            Global.log.TraceOut("Completed with {0}, for event '{1}': iDataOut = {2}", eRetCode.ToString(), sEventName, iDataOut);
            return eRetCode;
        }


        private uint GetBrightnessData(short iKeyData)
        {
            Global.log.TraceIn("Started with iKeyData = {0}", iKeyData);
            uint iDataOut = (uint)iKeyData;
            // On Vista or later the raw key data is returned unchanged.
            if (m_bVistaOrLater)
            {
                Global.log.Warning("Vista or later not supported in this version.");
            }
            else
            {
                // Using legacy brightness data.
                byte low = (byte)(iKeyData & 0xFF);
                byte high = (byte)((iKeyData >> 8) & 0xFF);
                // On pre-Vista systems the low byte is divided by the high byte and expressed as a
                // percentage. For example, low 40 and high 100 gives 40. A high byte of 0, as from
                // a scan-code key, leaves the raw key data.
                if (high != 0)
                    iDataOut = (uint)(((float)low / (float)high) * 100.0);
            }
            Global.log.TraceOut("Completed with iDataOut: {0}", iDataOut);
            return iDataOut;
        }

        private uint GetVolumeData(short iKeyData)
        {
            Global.log.TraceIn("Started with iKeyData = {0}", iKeyData);
            uint iDataOut = (uint)iKeyData;
            // On Vista or later the raw key data is returned unchanged, and hkutils.dll is not
            // called.
            if (m_bVistaOrLater)
            {
                Global.log.Warning("Vista or later not supported in this version.");
            }
            else
            {
                iDataOut = HotkeyGetXPVolumeData();
                // The volume is read twice with a 300 ms pause between reads, and only the second
                // reading is kept. This blocks the hook callback for that time.
                System.Threading.Thread.Sleep(300);
                iDataOut = HotkeyGetXPVolumeData();
            }
            Global.log.TraceOut("Completed with iDataOut: {0}", iDataOut);
            return iDataOut;
        }

        // Invoke application provided event handler
        private hpCasl.enReturnCode InvokeCASLEventHandler(string sEventName, uint iData)
        {
            Global.log.TraceIn("Started with sEventName = {0}, iData = {1}", sEventName, iData);
            hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.SUCCESS;
            bool bMatchFound = false;

            // iterate through all events we are registered for
            // regardless who registered (a single class instance may want to respond to multiple hardware hot-key events)

            foreach (HotkeyEvent eventDetails in m_hotkeyEventList)
            {
                if (eventDetails.EventName == sEventName)
                {
                    Global.log.Verbose("Found match for '{0}' event.  Will invoke handler.", sEventName);
                    bMatchFound = true;

                    hpCasl.CaslEventArgs args = new hpCasl.CaslEventArgs();
                    if (eRetCode == hpCasl.enReturnCode.SUCCESS)
                    {
                        args.data = iData;
                        try
                        {
                            eventDetails.caslEventHandler(sEventName, args);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("Exception from handler of '{0}' event: {1}", sEventName, ex.Message);
                        }
                    }
                }
            }

            // Having no subscriber for an event counts as an error code here, but it is only
            // logged by the callers.
            if (!bMatchFound)
            {
                Global.log.Error("No match found for '{0}' event.  Will NOT invoke handler.", sEventName);
                eRetCode = hpCasl.enReturnCode.HOTKEY_ERROR_INVALID_REGISTER;
            }

            Global.log.TraceOut("Completed with {0}", eRetCode.ToString());
            return eRetCode;
        }

        private hpCasl.enReturnCode GetEventNameFromOrdinal(enHotkeyOrdinal eKeyOrdinal, ref string sEventName)
        {
            Global.log.TraceIn("Started with eKeyOrdinal = {0}", eKeyOrdinal.ToString());
            hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.SUCCESS;
            sEventName = string.Empty;
            // TryGetValue sets sEventName to null when the ordinal is not found, replacing the
            // empty string set just above.
            bool bFound = dictOrdToEventName.TryGetValue(eKeyOrdinal, out sEventName);
            if (!bFound)
            {
                eRetCode = hpCasl.enReturnCode.HOTKEY_ERROR_INVALID_REGISTER;
                Global.log.Warning("Did not find entry for ordinal: {0}", eKeyOrdinal.ToString());
            }
            Global.log.TraceOut("Completed with {0}, sEventName = {1}", eRetCode.ToString(), sEventName);
            return eRetCode;
        }

        private hpCasl.enReturnCode ProcessScanCode(enHotkeyScancode eScanCode)
        {
            Global.log.TraceIn();

            hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.SUCCESS;

            string sEventName = String.Empty;
            eRetCode = GetEventNameFromScanCode(eScanCode, ref sEventName);
            if (eRetCode == hpCasl.enReturnCode.SUCCESS)
            {
                uint iData = 0;
                // Scan-code events carry no BIOS data, so 0 is passed as the key data.
                eRetCode = GetAdditionalData(sEventName, 0, ref iData);
                if (eRetCode == hpCasl.enReturnCode.SUCCESS)
                {
                    eRetCode = InvokeCASLEventHandler(sEventName, iData);
                }
            }

            Global.log.TraceOut("Completed with {0}", eRetCode.ToString());
            return eRetCode;
        }

        private hpCasl.enReturnCode GetEventNameFromScanCode(enHotkeyScancode eScanCode, ref string sEventName)
        {
            Global.log.TraceIn("Started with eScanCode = {0}", eScanCode.ToString());
            hpCasl.enReturnCode eRetCode = hpCasl.enReturnCode.SUCCESS;
            sEventName = string.Empty;
            // TryGetValue sets sEventName to null when the scan code is not found.
            bool bFound = dictScanCodeToEventName.TryGetValue(eScanCode, out sEventName);
            if (!bFound)
            {
                eRetCode = hpCasl.enReturnCode.HOTKEY_ERROR_INVALID_REGISTER;
                Global.log.Warning("Did not find entry for ordinal: {0}", eScanCode.ToString()); 

            }
            Global.log.TraceOut("Completed with {0}, sEventName = {1}", eRetCode.ToString(), sEventName);
            return eRetCode;            
        }

        private void HandleCapsLock()
        {
            Global.log.TraceIn();
            //CAPSLOCK key 
            UInt32 iData = (UInt32)GetKeyState(VK_CAPITAL);

            bool bCapslockOn = (iData == 1) ? false : true;

            Global.log.Verbose("CAPS LOCK is " + (bCapslockOn ? "ON" : "OFF"));
            InvokeCASLEventHandler("Hotkey.CapsLock", iData);
            Global.log.TraceOut();
        }

        private void HandleNumLock()
        {
            Global.log.TraceIn();
            UInt32 iData = (UInt32) GetKeyState(VK_NUMLOCK);

            bool bNumlockOn = (iData == 1) ? false : true;

            Global.log.Verbose("NUM LOCK is " + (bNumlockOn ? "ON" : "OFF"));
            InvokeCASLEventHandler("Hotkey.NumLock", iData);
            Global.log.TraceOut();
        }

        private void HandleScrollLock()
        {
            Global.log.TraceIn();
            UInt32 iData = (UInt32) GetKeyState(VK_SCROLL);

            bool bScrolllockOn = (iData == 1) ? false : true;

            Global.log.Verbose("SCROLL LOCK is " + (bScrolllockOn ? "ON" : "OFF"));
            InvokeCASLEventHandler("Hotkey.ScrollLock", iData);
            Global.log.TraceOut();
        }

    }

}
