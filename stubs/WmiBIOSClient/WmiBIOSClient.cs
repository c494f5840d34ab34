// Stand-in for the BIOS WMI interface: answers the hotkey read (Read / KbcHotkeyFunction) with the
// last Fn key that whoever pressed it reported through ReportHotkey; each report is read once.
using hpCasl;

namespace CaslHotkey
{
    public enum enBIOSCommands
    {
        Read = 1,
    }

    public enum enReadCmdType
    {
        KbcHotkeyFunction = 0x0A,
    }

    public enum enSizeOut
    {
        eSIZE_4 = 4,
    }

    public class WmiBIOSClient
    {
        private static readonly object oLock = new object();
        private static byte[] m_byLastHotkey;

        // Called by whoever presses an Fn key whose identity the BIOS keeps.
        public static void ReportHotkey(ushort iOrdinal, ushort iData)
        {
            lock (oLock)
            {
                m_byLastHotkey = new byte[] { (byte)iOrdinal, (byte)(iOrdinal >> 8), (byte)iData, (byte)(iData >> 8) };
            }
        }

        public enReturnCode ExecMethodClient(enBIOSCommands eCommand, enReadCmdType eType, byte[] byDataIn, int iSizeIn, ref byte[] byDataOut, enSizeOut eSizeOut)
        {
            if (eCommand != enBIOSCommands.Read || eType != enReadCmdType.KbcHotkeyFunction || eSizeOut != enSizeOut.eSIZE_4)
                return enReturnCode.eInvalidArg;
            lock (oLock)
            {
                if (m_byLastHotkey == null)
                    return enReturnCode.HOTKEY_ERROR_GETINFO;
                byDataOut = m_byLastHotkey;
                m_byLastHotkey = null;
            }
            return enReturnCode.SUCCESS;
        }
    }
}
