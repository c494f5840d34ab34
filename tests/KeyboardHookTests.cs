using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CaslHotkey;
using hpCasl;
using Xunit;

namespace Tests
{
    // Hotkeys through the keyboard hook, on the keyboard, BIOS and hkutils stand-ins.
    public class KeyboardHookTests
    {
        const int VK_CAPITAL = 20;
        const int VK_SCROLL = 145;
        const int LLKHF_EXTENDED = 0x01;

        [DllImport("user32.dll")] static extern void PressKey(int vkCode, int scanCode, int flags);
        [DllImport("user32.dll")] static extern short GetKeyState(int vKey);
        [DllImport("hkutils.dll")] static extern void HotkeySetXPVolumeData(uint level);

        // One plug-in for all: the hook procedure is kept in one static field of KeyboardHook.
        static readonly EventPlugin Plugin = new EventPlugin();
        readonly List<string> m_calls = new List<string>();
        bool m_bThrow;

        private void Register(params string[] events)
        {
            using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(HotkeyEventTests.SettingsKey))
                rKey.SetValue("UseKeyboardHook", 1, RegistryValueKind.DWord);
            try
            {
                foreach (string sEvent in events)
                    Assert.Equal(enReturnCode.eSuccess, Plugin.Register(sEvent, enEventType.eHardwareEvent, (name, e) =>
                    {
                        m_calls.Add(name + "=" + e.data);
                        if (m_bThrow && m_calls.Count == 1)
                            throw new InvalidOperationException("first call");
                    }));
            }
            finally
            {
                using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(HotkeyEventTests.SettingsKey))
                    rKey.SetValue("UseKeyboardHook", 0, RegistryValueKind.DWord);
            }
        }

        private void Unregister(params string[] events)
        {
            foreach (string sEvent in events)
                Plugin.Unregister(sEvent);
        }

        [Fact]
        public void CapsLockGivesKeyState()
        {
            Register("Hotkey.CapsLock");
            int iState = GetKeyState(VK_CAPITAL);
            PressKey(VK_CAPITAL, 0x3A, 0);
            PressKey(VK_CAPITAL, 0x3A, 0);
            Unregister("Hotkey.CapsLock");
            Assert.Equal(new[] { "Hotkey.CapsLock=" + iState, "Hotkey.CapsLock=" + (1 - iState) }, m_calls);
        }

        [Fact]
        public void HandlerThatThrowsStillGetsLaterKeys()
        {
            Register("Hotkey.ScrollLock");
            m_bThrow = true;
            PressKey(VK_SCROLL, 0x46, 0);
            PressKey(VK_SCROLL, 0x46, 0);
            Unregister("Hotkey.ScrollLock");
            Assert.Equal(2, m_calls.Count);
        }

        [Fact]
        public void FnKeysReachTheirEventsWithData()
        {
            Register("Hotkey.Volume", "Hotkey.Brightness", "Hotkey.AmbientLightSensor");
            HotkeySetXPVolumeData(37);
            PressKey(0, 0x30, LLKHF_EXTENDED);
            WmiBIOSClient.ReportHotkey(438, 0x6428);
            PressKey(0, 1, LLKHF_EXTENDED);
            WmiBIOSClient.ReportHotkey(425, 0x1234);
            PressKey(0, 1, LLKHF_EXTENDED);
            Unregister("Hotkey.Volume", "Hotkey.Brightness", "Hotkey.AmbientLightSensor");
            Assert.Equal(new[] { "Hotkey.Volume=37", "Hotkey.Brightness=40", "Hotkey.AmbientLightSensor=52" }, m_calls);
        }

        [Fact]
        public void IgnoredKeysAndBiosErrorsReachNoHandler()
        {
            Register("Hotkey.Volume", "Hotkey.SystemInformation");
            PressKey(0, 0x30, 0);
            WmiBIOSClient.ReportHotkey(999, 1);
            PressKey(0, 1, LLKHF_EXTENDED);
            PressKey(0, 1, LLKHF_EXTENDED);
            Unregister("Hotkey.Volume", "Hotkey.SystemInformation");
            PressKey(0, 0x30, LLKHF_EXTENDED);
            Assert.Empty(m_calls);
        }
    }
}
