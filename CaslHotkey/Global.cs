/*
 * Builds one shared logger for the hotkey code on first use of Global: a trace listener and a file
 * listener are added, a startup banner describing the executing assembly is written, and then the
 * LoggingType policy is read. The static constructor must assign log and add the listeners before
 * LogStartupInfo and PolicyCheck run, because both write through log. When PolicyCheck does not
 * return "File", the file listener is swapped for an event log listener, and the trace listener
 * stays.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using IXVEVO.Mobile.Shared;

namespace CaslHotkey
{
    public static class Global
    {
        #region log system
        /// <summary>
        /// Passed to both the file and the event log listener, each time with the value names
        /// MinLogLevel and MaxLogSize.
        /// </summary>
        private const string PolicySubKeyName = "IXVEVO Hotkey Support";
        /// <summary>
        /// Assigned once in the static constructor; every other member writes through it.
        /// </summary>
        public static hpLog log;

        private static void LogStartupInfo()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            log.Verbose("---------------------------------------------------------------------------------------------------");
            log.Verbose("Assembly Location  : {0}", assembly.Location);
            log.Verbose("Assembly Version   : {0}", assembly.GetName().Version);
            log.Verbose("File Version       : {0}", FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
            // LastWriteTime is in local time, so the banner shows the machine's local timestamp.
            log.Verbose("Assembly Timestamp : {0}", new FileInfo(assembly.Location).LastWriteTime);
            log.Verbose("---------------------------------------------------------------------------------------------------");
        }

        static Global()
        {
            // One level is given to every listener, so all three start at Verbose.
            Level level = Level.Verbose;

            log = new hpLog();
            if (log != null)
            {
                log.Listeners.Add(new LogListenerTrace(level));

                LogListenerFile logListenerFile = new LogListenerFile(level, PolicySubKeyName, "MinLogLevel", "CaslHotKey.log", "MaxLogSize");
                if (logListenerFile != null)
                {
                    log.Listeners.Add(logListenerFile);
                }

                LogStartupInfo();

                // PolicyCheck logs through log, so it must run after the listeners are added or
                // its messages are lost.
                if (PolicyCheck() == "Event")
                {
                    log.Verbose("Turning off file logging per LoggingType policy.  Switching to EventLog logging.");
                    if (logListenerFile != null)
                    {
                        log.Listeners.Remove(logListenerFile);
                    }

                    // The event log listener is added even when the file listener was never added,
                    // so the trace listener and the event log listener remain.
                    log.Listeners.Add(new LogListenerEvent(level, "CaslHotKey", PolicySubKeyName, "MinLogLevel", "MaxLogSize"));
                }
            }
        }

        private static string PolicyCheck()
        {
            string Policies = Properties.Resources.Policies;
            string PolicyName = string.Empty;
            string PolicyValue = string.Empty;
            // Event logging is the default; only a policy value of exactly "File" keeps file
            // logging, and a missing policy or an exception also means event logging.
            string LogType = "Event";

            Policy p = new Policy(Policies);
            PolicyName = "LoggingType";
            enPolicyType type = enPolicyType.enGlobal;
            enPolicyReturnCode enRetCode = enPolicyReturnCode.eInvalidPolicy;

            try
            {
                // Get fills PolicyValue and type through ref; only enSuccess leads on to the value
                // check.
                enRetCode = p.Get(PolicyName, ref PolicyValue, ref type);
                if (enRetCode.Equals(enPolicyReturnCode.enSuccess))
                {
                    log.Verbose("Policy: {0}, Value: {1}", PolicyName, PolicyValue);
                    // The comparison is case-sensitive, so a value of "file" still gives Event.
                    if (PolicyValue == "File")
                    {
                        LogType = "File";
                    }
                }
                else
                {
                    log.Verbose("Policy: {0} not found. Return code: {1}. Caller uses its own default value", PolicyName, enRetCode);
                }
            }
            catch (Exception e)
            {
                // Only the message text is kept, at Error level, unlike the Verbose lines above.
                log.Error(e.Message);
            }
            return LogType;
        }
        #endregion
    }
}
