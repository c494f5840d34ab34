// Stand-in for the maker's CASL SDK (hpCasl): the members that the plug-in and the System
// Information window call, answered from this machine (/proc and /sys/class/dmi/id on Linux).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace hpCasl
{
    public enum enReturnCode
    {
        eSuccess = 0,
        SUCCESS = 0,
        eInvalidArg,
        eUnknownErrOccurred,
        eObjectNonExisting,
        SEE_LOG,
        INTERNAL_EXCEPTION,
        HOTKEY_ERROR_GETINFO,
        HOTKEY_ERROR_INVALID_REGISTER,
    }

    public enum enEventType
    {
        eHardwareEvent = 0,
    }

    public class CaslEventArgs : EventArgs
    {
        public object data;
    }

    public delegate void CaslEventHandler(string eventName, CaslEventArgs args);

    public static class Constants
    {
        public const string LogFile = "hpCasl.log";
    }

    public class CaslLog
    {
        public readonly string FileName;

        public CaslLog(string sFileName)
        {
            FileName = sFileName;
        }
    }

    public static class Command
    {
        // DMI chassis types of a tablet, a convertible and a detachable.
        private static readonly string[] TabletChassisTypes = { "30", "31", "32" };

        public static enReturnCode Get(string sCommand, ref object data)
        {
            if (sCommand != "Platform.IsTablet")
                return enReturnCode.eInvalidArg;
            string sChassis = Platform.Dmi("chassis_type");
            if (sChassis.Length == 0)
                return enReturnCode.eObjectNonExisting;
            data = TabletChassisTypes.Contains(sChassis);
            return enReturnCode.eSuccess;
        }
    }

    public static class Casl
    {
        public static string FileVersion
        {
            get { return FileVersionInfo.GetVersionInfo(typeof(Casl).Assembly.Location).FileVersion; }
        }
    }

    // Empty or 0 where the machine has no such value.
    public static class Platform
    {
        public static string ModelName { get { return Dmi("product_name"); } }
        public static string BIOSReleaseDate { get { return Dmi("bios_date"); } }
        public static string BIOSVersionShort { get { return Dmi("bios_version"); } }
        public static string KBCVersion { get { return Dmi("ec_firmware_release"); } }
        public static string SerialNumber { get { return Dmi("product_serial"); } }
        public static uint UMAMemory { get { return 0; } }

        public static uint TotalMemory
        {
            get
            {
                string sKb = ProcField("/proc/meminfo", "MemTotal").Split(' ')[0];
                return sKb.Length == 0 ? 0 : (uint)(ulong.Parse(sKb) / 1024);
            }
        }

        public static string ProcessorName { get { return ProcField("/proc/cpuinfo", "model name"); } }

        internal static string Dmi(string sName)
        {
            try { return File.ReadAllText("/sys/class/dmi/id/" + sName).Trim(); }
            catch (Exception) { return string.Empty; }
        }

        // The value of the first "name : value" line of a /proc file.
        private static string ProcField(string sFile, string sName)
        {
            if (!File.Exists(sFile))
                return string.Empty;
            string sLine = File.ReadLines(sFile).FirstOrDefault(l => l.Split(':')[0].Trim() == sName);
            return sLine == null ? string.Empty : sLine.Substring(sLine.IndexOf(':') + 1).Trim();
        }
    }
}
