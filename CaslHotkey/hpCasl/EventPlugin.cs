/*
 * Exposes hotkey and related system events to subscribers. EventPlugin is the outer entry point
 * and forwards each request to the first plugin in its list that supports the event name;
 * EventHotkey is that plugin. EventHotkey builds its list of event names once, in its constructor,
 * from two comma-separated registry values, built-in defaults, fixed names and, on tablets, rotate
 * events. Registering a name creates a HotkeyEvent, which opens a named machine-wide wait handle
 * for that name and session and runs a background thread that calls the handler on each signal,
 * optionally suppressing repeats and attaching a number read from the registry. Unregister stops
 * and joins that thread before closing the handles, and only after that can the same name be
 * registered again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using hpCasl;

namespace hpCasl
{
    /// <summary>
    /// Contract every event plugin meets: report the names it handles, say whether one name is
    /// among them, and attach or detach one handler per name, reporting the outcome as an
    /// enReturnCode.
    /// </summary>
    internal abstract class BasePluginEvent
    {
        /// <summary>
        /// Each subclass instance gets its own log object writing to Constants.LogFile.
        /// </summary>
        protected CaslLog log = new CaslLog(Constants.LogFile);

        public abstract string[] SupportedEvents();
        public abstract Boolean IsEventSupported(string eventName);
        public abstract enReturnCode Register(string eventName, CaslEventHandler onEventHandler);
        public abstract enReturnCode Unregister(string eventName);
    }
}

namespace CaslHotkey
{
    /// <summary>
    /// Plugin that serves hotkey event names. Its name list is fixed at construction, and it keeps
    /// one HotkeyEvent per registered name plus at most one keyboard hook shared by all
    /// registrations.
    /// </summary>
    class EventHotkey : hpCasl.BasePluginEvent
    {
        /// <summary>
        /// Created by the first Register that reaches the hook step while UsingKbdHook returns
        /// true, then reused; each later Register only passes it the updated hotkeyEventList.
        /// </summary>
        KeyboardHook oHook = null;

        /// <summary>
        /// Builds hotkeyEventNameList in a fixed order: registry names, defaults for any missing
        /// registry value, duplicate removal, fixed hotkeys, tablet rotate events, then lock keys.
        /// </summary>
        private void InitializeHotkeyEventNameList()
        {
            Global.log.TraceIn();
            // OpenSubKey returns null when the key is absent; then both strings stay null and only
            // the defaults below feed the list.
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(HotkeyEvent.CaslHotKeyRegistryBase);

            string sDetectedEventNames = null;
            string sStandardEventNames = null;

            if (rKey != null)
            {
                object obj = rKey.GetValue("Standard");

                if (obj != null)
                {
                    try
                    {
                        // A value of another registry type, such as a DWORD, makes the cast throw,
                        // which is handled like a missing value so the defaults are used.
                        sStandardEventNames = (string)obj;
                    }
                    catch { sStandardEventNames = null; }
                }

                // A value that is present but blank leaves the string non-null, so nothing is
                // added from it and its defaults are skipped as well. Split does not trim, so "A,
                // B" yields "A" and " B".
                if (sStandardEventNames != null && sStandardEventNames.Trim().Length > 0)
                {
                    try { hotkeyEventNameList.AddRange(sStandardEventNames.Split(',')); }
                    catch { sStandardEventNames = null; }
                }

                obj = rKey.GetValue("Detected");

                if (obj != null)
                {
                    try
                    {
                        sDetectedEventNames = (string)obj;
                    }
                    catch { sDetectedEventNames = null; }
                }

                if (sDetectedEventNames != null && sDetectedEventNames.Trim().Length > 0)
                {
                    try { hotkeyEventNameList.AddRange(sDetectedEventNames.Split(',')); }
                    catch { sDetectedEventNames = null; }
                }
                rKey.Close();
            }

            // If either or both were not found, add the default values...
            if (sStandardEventNames == null)
                hotkeyEventNameList.AddRange(defaultStandardEventNameList);
            // Example: a key with Standard = "Hotkey.Volume,Hotkey.Mute" and no Detected value
            // gives those two names followed by all twelve default detected names.
            if (sDetectedEventNames == null)
                hotkeyEventNameList.AddRange(defaultDetectedEventNameList);

            // Remove duplicates...
            hotkeyEventNameList = hotkeyEventNameList.Distinct().ToList();


            // These names are added after Distinct, so the Contains checks are what keep each of
            // them present only once.
            if (!hotkeyEventNameList.Contains("Hotkey.QuickLock"))
            {
                Global.log.Verbose("Adding Hotkey.QuickLock to event list");
                hotkeyEventNameList.Add("Hotkey.QuickLock");
            }

            if (!hotkeyEventNameList.Contains("Hotkey.FunctionB"))
            {
                Global.log.Verbose("Adding Hotkey.FunctionB to event list");
                hotkeyEventNameList.Add("Hotkey.FunctionB");
            }

            if (!hotkeyEventNameList.Contains("Hotkey.MIC"))
            {
                Global.log.Verbose("Adding Hotkey.MIC to event list");
                hotkeyEventNameList.Add("Hotkey.MIC");
            }

            object retData = new object();
            bool isTablet = false;

            // Command.Get fills retData on success. Any failure, or a value that cannot be
            // converted, leaves isTablet false, so the rotate events are offered only when the
            // platform query answers true.
            enReturnCode ret = Command.Get("Platform.IsTablet", ref retData);
            if (ret == enReturnCode.eSuccess)
            {
                try
                {
                    isTablet = Convert.ToBoolean(retData);
                }
                catch { isTablet = false; }
            }

            if (isTablet == true)
            {
                // add tablet only hotkeys (rotate)
                if (!hotkeyEventNameList.Contains("Hotkey.ScreenRotate"))
                {
                    hotkeyEventNameList.Add("Hotkey.ScreenRotate");
                }

                if (!hotkeyEventNameList.Contains("RotateButton.Pressed"))
                {
                    hotkeyEventNameList.Add("RotateButton.Pressed");
                }

                if (!hotkeyEventNameList.Contains("RotateButton.PressAndHold"))
                {
                    hotkeyEventNameList.Add("RotateButton.PressAndHold");
                }
            }

            // add virtual key locks...
            hotkeyEventNameList.Add("Hotkey.CapsLock");
            // The lock-key names are appended without a Contains check and after duplicate
            // removal.
            hotkeyEventNameList.Add("Hotkey.NumLock");
            hotkeyEventNameList.Add("Hotkey.ScrollLock");

            Global.log.TraceOut();
        }

        /// <summary>
        /// Reads the UseKeyboardHook value. Any positive number turns the hook on; a missing key, a
        /// missing value (default 0), zero, a negative number or a non-DWORD value (the Int32 cast
        /// throws and is caught) turns it off. Register calls this each time, so the registry is
        /// read again on every registration.
        /// </summary>
        private Boolean UsingKbdHook()
        {
            Boolean bUseHook = false;
            Global.log.TraceIn();

            try
            {
                using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MellaDor\IXVEVO Hotkey Support", false))
                if (rKey != null)
                {
                    Int32 iUseHook = (Int32)rKey.GetValue("UseKeyboardHook", 0);
                    Global.log.Verbose("UseKeyboardHook: {0}", iUseHook.ToString());

                    if (iUseHook > 0)
                    { bUseHook = true; }
                }
            }
            catch (Exception ex)
            { bUseHook = false;
              Global.log.Warning("Exception received: '{0}'. Will not use keyboard hook events.", ex.Message);
            }

            Global.log.TraceOut("Exited with '{0}'", bUseHook.ToString());
            return bUseHook;
        }

        // public constructors...
        //
        public EventHotkey(){
                // Field initializers run before this body, so the name list and default arrays
                // already exist when the registry is read.
                InitializeHotkeyEventNameList();
        }

        /// <summary>
        /// One entry per registered event name; Register refuses a second entry for the same name,
        /// and Unregister removes it.
        /// </summary>
        List<HotkeyEvent> hotkeyEventList = new List<HotkeyEvent>();
        List<string> hotkeyEventNameList = new List<string>();

        string[] defaultStandardEventNameList = { "Hotkey.Volume" };
        string[] defaultDetectedEventNameList = { "Hotkey.SystemInformation", "Hotkey.HelpAndSupport", "Hotkey.PowerOptions", "Hotkey.AmbientLightSensor", "Hotkey.DisplaySwitch", "Hotkey.Brightness", "Hotkey.Presentation", "Hotkey.InfoCenter", "Hotkey.QuickLook", "Hotkey.QuickWeb", "Wireless.GlobalChanged.2.0", "DockState.Changed" };
        /// <summary>
        /// Names listed here get allowRepeat = true, so their HotkeyEvent skips the 500 ms repeat
        /// suppression, for example while a volume key is held down.
        /// </summary>
        string[] allowRepeatEventNameList = { "Hotkey.Volume", "Hotkey.Brightness" };

        public override string[] SupportedEvents()
        {
            // Returns a copy, so callers cannot change the plugin's own list.
            return hotkeyEventNameList.ToArray();
        }

        public override Boolean IsEventSupported(string eventName)
        {
            // Exact, case-sensitive match against a fresh copy of the name list. No entry is null,
            // so a null name is never found.
            return ((Array.IndexOf(SupportedEvents(), eventName) == -1) ? false : true);
        }

        public override enReturnCode Register(string eventName, CaslEventHandler onEventHandler)
        {
            Global.log.TraceIn();

            enReturnCode eRetCode = enReturnCode.eSuccess;

            // Outcomes in order: eInvalidArg for an unknown name or a null handler,
            // eUnknownErrOccurred if the name already has a HotkeyEvent, otherwise whatever
            // HotkeyEvent.Register returns.
            if (!(IsEventSupported(eventName)) || onEventHandler == null)
                eRetCode = enReturnCode.eInvalidArg;

            if (eRetCode == enReturnCode.eSuccess)
            {
                foreach (HotkeyEvent hotkeyEvent in hotkeyEventList)
                {
                    if (hotkeyEvent.EventName == eventName)
                    {
                        eRetCode = enReturnCode.eUnknownErrOccurred;
                        break;
                    }
                }
            }

            if (eRetCode == enReturnCode.eSuccess)
            {
                // disable auto-repeat of certain events...
                Boolean allowRepeat = Array.Exists(allowRepeatEventNameList, element => element == eventName);

                HotkeyEvent hotkeyEvent = new HotkeyEvent();
                eRetCode = hotkeyEvent.Register(eventName, onEventHandler, allowRepeat);
                if (eRetCode == enReturnCode.eSuccess)
                {
                    // Only a successfully registered HotkeyEvent is kept, but the hook step below
                    // still runs with the list as it now stands.
                    hotkeyEventList.Add(hotkeyEvent);
                }

                if (UsingKbdHook())
                {
                    if (oHook == null) // hook is not installed
                    {
                        Global.log.Verbose("Installing keyboard hook and initializing hotkeyEventList...");
                        oHook = new KeyboardHook();
                        if (oHook != null)
                        {
                            // A nonzero StartHook result is only logged. eRetCode stays as
                            // HotkeyEvent.Register left it, and the hook still receives the event
                            // list.
                            int nError = oHook.StartHook();
                            if (nError != 0)
                            { Global.log.Error("Unabled to capture keyboard events. Error: {0}", nError); }

                            oHook.UpdateEventList(hotkeyEventList);
                        }

                        else
                        {
                            Global.log.Error("Could not allocate new KeyboardHook object.");
                            eRetCode = enReturnCode.eObjectNonExisting;
                        }
                    }

                    else // hook is already installed
                    {
                        Global.log.Verbose("Keyboard hook already installed -- just updating event list.");
                        // The hook receives the whole current list each time, not just the new
                        // entry.
                        oHook.UpdateEventList(hotkeyEventList);
                    }
                }
            }

            Global.log.TraceOut();
            return eRetCode;
        }

        public override enReturnCode Unregister(string eventName)
        {
            Global.log.TraceIn();

            enReturnCode eRetCode = enReturnCode.eSuccess;

            if (!IsEventSupported(eventName))
                eRetCode = enReturnCode.eInvalidArg;
            if (eRetCode == enReturnCode.eSuccess)
            {
                // Starts as eUnknownErrOccurred, so a supported name that was never registered
                // returns that code when no entry matches.
                eRetCode = enReturnCode.eUnknownErrOccurred;
                foreach (HotkeyEvent hotkeyEvent in hotkeyEventList)
                {
                    if (hotkeyEvent.EventName == eventName)
                    {
                        // If HotkeyEvent.Unregister fails, the entry stays in the list and its
                        // code is returned.
                        eRetCode = hotkeyEvent.Unregister();
                        if (eRetCode != enReturnCode.eSuccess)
                        {
                            break;
                        }
                        // Remove is followed directly by break, so the foreach never advances over
                        // the changed list.
                        hotkeyEventList.Remove(hotkeyEvent);
                        break;
                    }
                }
            }

            Global.log.TraceOut();
            return eRetCode;
        }
    }

    /// <summary>
    /// Serves one event name: a named wait handle signaled from outside this code, a private stop
    /// handle, and a background thread that turns each signal into a handler call. One instance
    /// holds one registration at a time.
    /// </summary>
    public class HotkeyEvent
    {
        // Constant, delay timeout in millisecond to disable key repeat...
        //
        const int repeatTimeout = 500;

        /// <summary>
        /// Base key shared by EventHotkey (its Standard and Detected values) and GetData (its Data
        /// subkey).
        /// </summary>
        static internal String CaslHotKeyRegistryBase = @"SOFTWARE\Policies\MellaDor\IXVEVO HotKey Support\{3569DBE5-FA4F-4e7e-96EC-540202073739}";

        /// <summary>
        /// Non-null exactly while registered; Register refuses when it is set, and Unregister
        /// clears it last.
        /// </summary>
        internal CaslEventHandler caslEventHandler = null;
        internal string eventName = null;
        /// <summary>
        /// Unnamed and local to this process; only Unregister sets it, to end the thread.
        /// </summary>
        EventWaitHandle hotkeyStopEvent = null;
        Thread eventThread = null;
        EventWaitHandle hotkeyEvent = null;            // Event handle for hotkey...
        Boolean allowRepeat = false;
        /// <summary>
        /// Environment.TickCount of the last signal seen while repeats are disallowed; 0 means none
        /// has been seen yet.
        /// </summary>
        int lastHotkeyEvent = 0;

        /// <summary>
        /// Read by EventHotkey to find the entry for a name.
        /// </summary>
        internal string EventName { get { return eventName; } }

        // This was added as a place to get the Data value from the registry.
        // This Data specifies the brightness delta value, volume delta value, etc
        // prior to sending off to the subscribing applications.
        // Using this avoids yet another IPC... the registry has all we need...
        //
        private Boolean GetData(String EventName, out UInt32 Data)
        {
                Global.log.TraceIn();
                Boolean bRet = false;

                Data = 0;
                RegistryKey rKey;
                // The value is looked up by event name inside the Data subkey, for example a value
                // named "Hotkey.Volume".
                rKey = Registry.LocalMachine.OpenSubKey(CaslHotKeyRegistryBase + @"\Data");
                if (rKey != null)
                {
                        Global.log.Verbose("Found reg key: " + CaslHotKeyRegistryBase + @"\Data");
                        object objData = rKey.GetValue(EventName);
                        if (objData != null)
                        {
                                Global.log.Verbose("Successfully read value of: " + EventName);
                                try
                                {
                                        // Unboxing to int works only for a DWORD value; anything
                                        // else throws, is logged, and leaves Data at 0 with false
                                        // returned. The conversion to UInt32 is unchecked, so a
                                        // stored -5 becomes 4294967291.
                                        Data = (UInt32)((int)objData);
                                        Global.log.Verbose("Data: " + Data.ToString());
                                        bRet = true;
                                }
                                catch (Exception ex)
                                {
                                        Global.log.Error("Exception: " + ex.Message);
                                }
                        }
                        rKey.Close();
                }
                Global.log.TraceOut("Exited, result: " + bRet.ToString());
                return bRet;
        }

        // Put any calculation based on the Data read from the registry here.
        //
        private object ProcessData(string EventName, UInt32 Data)
        {
                Global.log.TraceIn();
                Global.log.TraceOut();
                // Returns the value unchanged, boxed as an object, which becomes
                // CaslEventArgs.data.
                return Data;
        }

        //
        // Event thread handler...
        //
        private void HotkeyEventThread()
        {
            // Runs on the thread that Register starts, until hotkeyStopEvent is set. An exception
            // outside the handler call ends the loop and the thread.
            Global.log.TraceIn("Entered, EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));

            try
            {
                //
                // Arrays of event handles...
                //
                EventWaitHandle[] ewh = { hotkeyEvent, hotkeyStopEvent };
                Int32 index;

                //
                // Reset all the events...
                //
                hotkeyEvent.Reset();

                #region primary thread loop

                while (true)
                {
                    //
                    // Wait for one of the events...
                    //
                    index = WaitHandle.WaitAny(ewh);

                    //
                    // Exiting...
                    //
                    hotkeyEvent.Reset();
                    // Both handles are manual-reset. The hotkey handle is cleared just above so
                    // the next wait blocks until a new signal, while the stop handle stays set and
                    // ends the loop.
                    if (index == 1)
                    {
                        Global.log.Verbose("Signaled from hotkeyStopEvent - quit, EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));
                        break;
                    }

                    if (caslEventHandler != null)
                    {
                        // Set this event to the signaled state...
                        // Disable repeated hotkey events to the caller due to user key repeat,
                        // for example, fn+f5.
                        Boolean signalEvent = true;
                        if (allowRepeat == false)
                        {
                            if (lastHotkeyEvent != 0)
                            {
                                // With the 500 ms window, signals at ticks 1000, 1300 and 1700
                                // fire only the first, because each gap is under 500 and the
                                // timestamp is updated even for suppressed signals; a further
                                // signal at 2300 fires again.
                                if (((Environment.TickCount - lastHotkeyEvent) < repeatTimeout))
                                {
                                    Global.log.Verbose("suppressing event because System.Environment.TickCount - lastHotkeyEvent less than repeatTimeout, EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));
                                    signalEvent = false;
                                }
                            }

                            lastHotkeyEvent = Environment.TickCount;
                        }

                        if (signalEvent)
                        {
                            Global.log.Verbose("signalEvent is TRUE, EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));
                            // A fresh argument object is built for each delivered signal.
                            CaslEventArgs evArgs = new CaslEventArgs();
                            UInt32 data;

                            // When no usable Data value is found, evArgs.data is left as the
                            // object was constructed.
                            if (GetData(EventName, out data))
                            {
                                Global.log.Verbose("Data: " + data.ToString() + ", EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));
                                evArgs.data = ProcessData(EventName, data);
                            }

                            // The handler runs on this background thread; an exception from it
                            // is logged and the loop goes on waiting for the next event.
                            try
                            {
                                caslEventHandler(EventName, evArgs);
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("Exception from handler: " + ex.Message + " EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));
                            }
                        }
                    }
                }

                #endregion
            }

            catch (Exception ex)
            {
                // Logs the message and one level of inner exception; the thread then ends, and no
                // further signals for this name are delivered.
                Global.log.Error("Exception: " + ex.Message + " EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName) + " InnerEx: " + ((ex.InnerException != null) ? ex.InnerException.Message : String.Empty));
            }

            Global.log.TraceOut("Exited, EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));
        }

        // Main interface to caller...
        // Initialize event and start thread to wait for event...
        //
        public enReturnCode Register(string eventName, CaslEventHandler onEventHandler, Boolean allowRepeat)
        {
            Global.log.TraceIn("Entered: eventName: " + ((String.IsNullOrEmpty(eventName)) ? "<EMPTY>" : eventName));
            // Returns eUnknownErrOccurred when this instance is already registered. The same
            // instance can be registered again once Unregister has cleared caslEventHandler.
            enReturnCode eRetCode = enReturnCode.eSuccess;

            // Do not allow duplicate events...
            if (caslEventHandler != null)
            {
                Global.log.Error("caslEventHandler is NOT null. Registration already occurred!!!! eventName: " + ((String.IsNullOrEmpty(eventName)) ? "<EMPTY>" : eventName));
                eRetCode = enReturnCode.eUnknownErrOccurred;
            }

            if (eRetCode == enReturnCode.eSuccess)
            {
                this.eventName = eventName;
                this.allowRepeat = allowRepeat;
                // These fields are set before the thread starts, so HotkeyEventThread sees the
                // name, repeat flag and handler.
                this.caslEventHandler = onEventHandler;

                // Name is "Global\" plus a fixed GUID, the event name, a dot and the session id,
                // e.g. ending "Hotkey.Volume.1" in session 1. The side that signals must build the
                // same name for the same session, and the Global prefix puts it in the
                // machine-wide namespace.
                String hotkeyEventName = @"Global\{3569DBE5-FA4F-4E7E-96EC-540202073739}" + eventName + "." + Process.GetCurrentProcess().SessionId.ToString();       // Global event -- eventName...
                // Opens the named event if it exists or creates it unsignaled; as a manual-reset
                // handle it stays set until the thread resets it.
                hotkeyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, hotkeyEventName);
                Global.log.Verbose("HKS event '" + ((String.IsNullOrEmpty(eventName)) ? "<EMPTY>" : eventName) + "' Wait object name: " + hotkeyEventName);

                hotkeyStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset);       // Stop thread event...
                eventThread = new Thread(new ThreadStart(this.HotkeyEventThread));
                // Background, so the thread does not keep the process alive if Unregister is never
                // called.
                eventThread.IsBackground = true;
                eventThread.Start();
            }

            Global.log.TraceOut("Exited, eRetCode: " + eRetCode.ToString() + ", eventName: " + ((String.IsNullOrEmpty(eventName)) ? "<EMPTY>" : eventName));
            return eRetCode;
        }

        /// <summary>
        /// Returns eUnknownErrOccurred when not registered. Otherwise it stops the thread, waits
        /// for it and releases both handles.
        /// </summary>
        public enReturnCode Unregister()
        {
            Global.log.TraceIn("Entered, EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));
            enReturnCode eRetCode = enReturnCode.eSuccess;

            if (caslEventHandler == null)
                eRetCode = enReturnCode.eUnknownErrOccurred;

            if (eRetCode == enReturnCode.eSuccess)
            {

                    #region close events and join thread

                    if (hotkeyStopEvent != null)
                    {
                        // Stop is signaled before Join, and the handles are closed only after
                        // Join, so the thread never waits on a closed handle. Join has no timeout,
                        // so it also waits for a handler call in progress to return.
                        hotkeyStopEvent.Set();
                    }

                    if (eventThread != null)
                    {
                        eventThread.Join();
                        eventThread = null;
                    }

                    if (hotkeyStopEvent != null)
                    {
                        hotkeyStopEvent.Close();
                        hotkeyStopEvent = null;
                    }

                    if (hotkeyEvent != null)
                    {
                        hotkeyEvent.Close();
                        hotkeyEvent = null;
                    }

                    #endregion

                    // Clear the event handler...
                    //
                    caslEventHandler = null;
            }

            Global.log.TraceOut("Exited, eRetCode: " + eRetCode.ToString() + ", EventName: " + ((String.IsNullOrEmpty(EventName)) ? "<EMPTY>" : EventName));
            return eRetCode;
        }
    }
}

namespace hpCasl
{
    /// <summary>
    /// Entry point that sends each request to the plugins in eventList. With its one EventHotkey
    /// entry, every call is forwarded to that plugin.
    /// </summary>
    public class EventPlugin
    {
        // Make a new list of events from the union of those of the two arrays...
        string[] Merge(string[] Array1, string[] Array2)
        {
            // A null array counts as empty, and Array2 is appended after Array1 with duplicates
            // kept: Merge(null, {"A"}) gives {"A"}, and Merge({"A"}, {"A"}) gives {"A","A"}.
            System.Int32 Array1Length = 0;
            System.Int32 Array2Length = 0;

            if (Array1 != null)
                Array1Length = Array1.Length;

            if (Array2 != null)
                Array2Length = Array2.Length;

            string[] Array3 = new string[Array1Length + Array2Length];

            if (Array1Length != 0)
                Array1.CopyTo(Array3, 0);

            if (Array2Length != 0)
                Array2.CopyTo(Array3, Array1Length);

            return Array3;
        }

        CaslLog log = new CaslLog(Constants.LogFile);
        /// <summary>
        /// Constructing EventPlugin constructs EventHotkey, which reads the registry and queries
        /// Platform.IsTablet at that moment.
        /// </summary>
        BasePluginEvent[] eventList = { new CaslHotkey.EventHotkey() };

        public string[] SupportedEvents()
        {
            // Starts null, so the first Merge returns a copy of the first plugin's list; with no
            // plugins the result would stay null.
            string[] events = null;

            foreach (BasePluginEvent plugin in eventList)
            {
                events = Merge(events, plugin.SupportedEvents());
            }

            return events;
        }

        public Boolean IsEventSupported(string eventName)
        {
            // Rebuilds the merged list on every call.
            return ((Array.IndexOf(SupportedEvents(), eventName) == -1) ? false : true);
        }

        public enReturnCode Register(string eventName, enEventType eEventType, CaslEventHandler onEventHandler)
        {
            CaslHotkey.Global.log.TraceIn("Started [eventName:" + eventName + "] [eEventType:" + (eEventType).ToString() + "]");

            enReturnCode eRetCode = enReturnCode.eSuccess;

            // eEventType must be a defined enEventType value, but it is only checked here and not
            // passed on to the plugin.
            if (!IsEventSupported(eventName) || !Enum.IsDefined(typeof(enEventType), eEventType) || onEventHandler == null)
                eRetCode = enReturnCode.eInvalidArg;

            if (eRetCode == enReturnCode.eSuccess)
            {
                foreach (BasePluginEvent plugin in eventList)
                {
                    // The first plugin claiming the name handles it, and later plugins are not
                    // asked.
                    if (plugin.IsEventSupported(eventName))
                    {
                        eRetCode = plugin.Register(eventName, onEventHandler);
                        break;
                    }
                }
            }

            CaslHotkey.Global.log.TraceOut();
            return eRetCode;
        }

        public enReturnCode Unregister(string eventName)
        {
            CaslHotkey.Global.log.TraceIn("Started [eventName:" + eventName + "]");

            enReturnCode eRetCode = enReturnCode.eSuccess;

            // Only the name is checked here; a supported name that was never registered gets the
            // plugin's own error code.
            if (!IsEventSupported(eventName))
                eRetCode = enReturnCode.eInvalidArg;
            if (eRetCode == enReturnCode.eSuccess)
            {
                foreach (BasePluginEvent plugin in eventList)
                {
                    if (plugin.IsEventSupported(eventName))
                    {
                        eRetCode = plugin.Unregister(eventName);
                        break;
                    }
                }
            }

            CaslHotkey.Global.log.TraceOut();
            return eRetCode;
        }
    }
}
