using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using hpCasl;
using Xunit;

namespace Tests
{
    // The event plug-in as the framework loads it and the monitor service signals it.
    public class HotkeyEventTests
    {
        internal const string BaseKey = @"SOFTWARE\Policies\MellaDor\IXVEVO HotKey Support\{3569DBE5-FA4F-4e7e-96EC-540202073739}";
        internal const string SettingsKey = @"SOFTWARE\MellaDor\IXVEVO Hotkey Support";

        private readonly List<string> m_calls = new List<string>();
        private readonly Semaphore m_called = new Semaphore(0, 100);

        private void Handler(string name, CaslEventArgs args)
        {
            lock (m_calls)
                m_calls.Add(name + "=" + (args.data ?? "none"));
            m_called.Release();
        }

        private static EventPlugin NewPlugin()
        {
            using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(SettingsKey))
                rKey.SetValue("UseKeyboardHook", 0, RegistryValueKind.DWord);
            return new EventPlugin();
        }

        private void Register(EventPlugin plugin, string sEvent)
        {
            Assert.Equal(enReturnCode.eSuccess, plugin.Register(sEvent, enEventType.eHardwareEvent, Handler));
            // A hotkey comes after registration, once the event's thread waits on its object.
            Thread.Sleep(200);
        }

        // As the monitor does: the data value (or none), then the event's wait object.
        private static void Signal(string sEvent, int? iData)
        {
            using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(BaseKey + @"\Data"))
            {
                if (iData.HasValue)
                    rKey.SetValue(sEvent, iData.Value, RegistryValueKind.DWord);
                else
                    rKey.DeleteValue(sEvent, false);
            }
            EventWaitHandle.OpenExisting(@"Global\{3569DBE5-FA4F-4E7E-96EC-540202073739}" + sEvent + "." + Process.GetCurrentProcess().SessionId).Set();
        }

        [Fact]
        public void SignalledEventReachesHandlerWithRegistryData()
        {
            EventPlugin plugin = NewPlugin();
            Register(plugin, "Hotkey.Volume");
            Signal("Hotkey.Volume", 7);
            Assert.True(m_called.WaitOne(5000));
            Signal("Hotkey.Volume", null);
            Assert.True(m_called.WaitOne(5000));
            Assert.Equal(enReturnCode.eSuccess, plugin.Unregister("Hotkey.Volume"));
            Assert.Equal(new[] { "Hotkey.Volume=7", "Hotkey.Volume=none" }, m_calls);
        }

        [Fact]
        public void HandlerThatThrowsStillGetsLaterEvents()
        {
            EventPlugin plugin = NewPlugin();
            Assert.Equal(enReturnCode.eSuccess, plugin.Register("Hotkey.Volume", enEventType.eHardwareEvent, (name, e) =>
            {
                Handler(name, e);
                if (m_calls.Count == 1)
                    throw new InvalidOperationException("first call");
            }));
            Thread.Sleep(200);
            Signal("Hotkey.Volume", 1);
            Assert.True(m_called.WaitOne(5000));
            Signal("Hotkey.Volume", 2);
            Assert.True(m_called.WaitOne(5000));
            plugin.Unregister("Hotkey.Volume");
            Assert.Equal(new[] { "Hotkey.Volume=1", "Hotkey.Volume=2" }, m_calls);
        }

        [Theory]
        [InlineData("Hotkey.QuickLock", 1)]
        [InlineData("Hotkey.Volume", 2)]
        public void RepeatWithin500msIsSuppressedUnlessAllowed(string sEvent, int iExpected)
        {
            EventPlugin plugin = NewPlugin();
            Register(plugin, sEvent);
            Signal(sEvent, 1);
            Assert.True(m_called.WaitOne(5000));
            Signal(sEvent, 2);
            m_called.WaitOne(300);
            plugin.Unregister(sEvent);
            Assert.Equal(iExpected, m_calls.Count);
        }

        // The plug-in's log, built in a fresh domain as in a newly loaded plug-in.
        [Theory]
        [InlineData("File", "LogListenerTrace,LogListenerFile")]
        [InlineData("Event", "LogListenerTrace,LogListenerEvent")]
        [InlineData(null, "LogListenerTrace,LogListenerEvent")]
        public void LoggingTypePolicyChoosesFileOrEventLog(string sPolicy, string sExpected)
        {
            using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\MellaDor\IXVEVO Hotkey Support"))
            {
                if (sPolicy == null)
                    rKey.DeleteValue("LoggingType", false);
                else
                    rKey.SetValue("LoggingType", sPolicy);
            }
            AppDomain domain = AppDomain.CreateDomain("plug-in", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(ListListeners);
                Assert.Equal(sExpected, domain.GetData("listeners"));
            }
            finally
            {
                AppDomain.Unload(domain);
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\MellaDor\IXVEVO Hotkey Support").DeleteValue("LoggingType", false);
            }
        }

        private static void ListListeners()
        {
            AppDomain.CurrentDomain.SetData("listeners", string.Join(",", CaslHotkey.Global.log.Listeners.Select(l => l.GetType().Name)));
        }

        [Fact]
        public void EventListComesFromRegistryElseDefaults()
        {
            string[] defaults = NewPlugin().SupportedEvents();
            Assert.Contains("Hotkey.Volume", defaults);
            Assert.Contains("Hotkey.SystemInformation", defaults);
            try
            {
                using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(BaseKey))
                {
                    rKey.SetValue("Standard", "Hotkey.A,Hotkey.B");
                    rKey.SetValue("Detected", "Hotkey.C,Hotkey.A");
                }
                string[] events = NewPlugin().SupportedEvents();
                Assert.Equal(new[] { "Hotkey.A", "Hotkey.B", "Hotkey.C", "Hotkey.QuickLock", "Hotkey.FunctionB", "Hotkey.MIC" }, events.Take(6));
                Assert.DoesNotContain("Hotkey.Volume", events);
                Assert.Contains("Hotkey.CapsLock", events);
            }
            finally
            {
                using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(BaseKey))
                {
                    rKey.DeleteValue("Standard", false);
                    rKey.DeleteValue("Detected", false);
                }
            }
        }

        [Fact]
        public void RegisterRefusesUnsupportedNullAndSecond()
        {
            EventPlugin plugin = NewPlugin();
            Assert.Equal(enReturnCode.eInvalidArg, plugin.Register("Hotkey.Unknown", enEventType.eHardwareEvent, Handler));
            Assert.Equal(enReturnCode.eInvalidArg, plugin.Register("Hotkey.MIC", enEventType.eHardwareEvent, null));
            Assert.Equal(enReturnCode.eSuccess, plugin.Register("Hotkey.MIC", enEventType.eHardwareEvent, Handler));
            Assert.Equal(enReturnCode.eUnknownErrOccurred, plugin.Register("Hotkey.MIC", enEventType.eHardwareEvent, Handler));
            plugin.Unregister("Hotkey.MIC");
        }

        [Fact]
        public void UnregisterFailsForUnregisteredAndStopsCalls()
        {
            EventPlugin plugin = NewPlugin();
            Assert.Equal(enReturnCode.eUnknownErrOccurred, plugin.Unregister("Hotkey.Brightness"));
            Register(plugin, "Hotkey.Brightness");
            Assert.Equal(enReturnCode.eSuccess, plugin.Unregister("Hotkey.Brightness"));
            using (EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\{3569DBE5-FA4F-4E7E-96EC-540202073739}Hotkey.Brightness." + Process.GetCurrentProcess().SessionId))
                ewh.Set();
            Assert.False(m_called.WaitOne(300));
        }
    }
}
