// Stand-in for the maker's shared logging library: the log and its listeners, written once and
// compiled into both spellings of the library (IXVEVO.Mobile.Shared and HP.Mobile.Shared).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

#if HP_SPELLING
namespace HP.Mobile.Shared
#else
namespace IXVEVO.Mobile.Shared
#endif
{
    public enum Level
    {
        Verbose = 0,
        Warning = 1,
        Error = 2,
    }

    public abstract class LogListener
    {
        protected const string PolicyRoot = @"SOFTWARE\Policies\MellaDor\";
        protected Level m_eMinLevel;
        protected int m_iMaxSize;

        // The min-level and max-size value names refer to the policy subkey; a value present
        // there overrides the level given by the caller.
        protected LogListener(Level level, string sPolicySubKey, string sMinLevelName, string sMaxSizeName)
        {
            m_eMinLevel = level;
            RegistryKey rKey = sPolicySubKey == null ? null : Registry.LocalMachine.OpenSubKey(PolicyRoot + sPolicySubKey);
            if (rKey != null)
            {
                object oLevel = rKey.GetValue(sMinLevelName);
                if (oLevel is int)
                    m_eMinLevel = (Level)(int)oLevel;
                object oSize = rKey.GetValue(sMaxSizeName);
                if (oSize is int)
                    m_iMaxSize = (int)oSize;
                rKey.Close();
            }
        }

        public void Log(Level level, string sMessage)
        {
            if (level >= m_eMinLevel)
                Write(level, sMessage);
        }

        protected abstract void Write(Level level, string sMessage);
    }

    public class LogListenerTrace : LogListener
    {
        public LogListenerTrace(Level level) : base(level, null, null, null) { }

        protected override void Write(Level level, string sMessage)
        {
            Trace.WriteLine(level + ": " + sMessage);
        }
    }

    public class LogListenerFile : LogListener
    {
        private readonly string m_sFile;

        // The file is kept in the temporary folder; past the policy's MaxLogSize it is started anew.
        public LogListenerFile(Level level, string sPolicySubKey, string sMinLevelName, string sFileName, string sMaxSizeName)
            : base(level, sPolicySubKey, sMinLevelName, sMaxSizeName)
        {
            m_sFile = Path.Combine(Path.GetTempPath(), sFileName);
        }

        protected override void Write(Level level, string sMessage)
        {
            lock (this)
            {
                if (m_iMaxSize > 0 && File.Exists(m_sFile) && new FileInfo(m_sFile).Length > m_iMaxSize)
                    File.Delete(m_sFile);
                File.AppendAllText(m_sFile, DateTime.Now.ToString("s") + " " + level + ": " + sMessage + Environment.NewLine);
            }
        }
    }

    public class LogListenerEvent : LogListener
    {
        private readonly string m_sSource;

        public LogListenerEvent(Level level, string sSource, string sPolicySubKey, string sMinLevelName, string sMaxSizeName)
            : base(level, sPolicySubKey, sMinLevelName, sMaxSizeName)
        {
            m_sSource = sSource;
        }

        protected override void Write(Level level, string sMessage)
        {
            EventLogEntryType type = level == Level.Error ? EventLogEntryType.Error
                : level == Level.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
            EventLog.WriteEntry(m_sSource, sMessage, type);
        }
    }

    public class hpLog
    {
        public List<LogListener> Listeners = new List<LogListener>();

        public void Verbose(string sMessage, params object[] args) { Log(Level.Verbose, sMessage, args); }
        public void Warning(string sMessage, params object[] args) { Log(Level.Warning, sMessage, args); }
        public void Error(string sMessage, params object[] args) { Log(Level.Error, sMessage, args); }
        public void TraceIn(string sMessage = "Entered", params object[] args) { Log(Level.Verbose, "> " + sMessage, args); }
        public void TraceOut(string sMessage = "Exited", params object[] args) { Log(Level.Verbose, "< " + sMessage, args); }

        // A message given without arguments is written as it is, since some hold braces.
        private void Log(Level level, string sMessage, object[] args)
        {
            string sText = (args == null || args.Length == 0) ? sMessage : string.Format(sMessage, args);
            foreach (LogListener listener in Listeners.ToArray())
                listener.Log(level, sText);
        }
    }
}
