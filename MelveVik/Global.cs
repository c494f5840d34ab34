/*
 * Provides the process-wide logger shared as Global.log, which the static constructor builds once,
 * on the first use of Global. The constructor attaches a trace listener and a file listener, then
 * writes assembly startup details. It then asks PolicyCheck for the LoggingType policy, and when
 * the answer is "Event" it swaps the file listener for an event-log listener. LogStartupInfo and
 * PolicyCheck both write through log, so the field must be assigned before either is called.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using HP.Mobile.Shared;

namespace MelveVik
{
    public static class Global
    {
        public static hpLog log;
        private const string PolicySubKeyName = "HP Hotkey Support";

        static Global()
        {
            // One level, Verbose, is passed to every listener created here.
            Level log_level = Level.Verbose;

            log = new hpLog();
            if (log != null)   // Check if object was created
            {
                // ALWAYS enable trace logging
                LogListenerTrace log_trace = new LogListenerTrace(log_level);
                log.Listeners.Add(log_trace);

                // Adding file listeners by default
                LogListenerFile log_file = new LogListenerFile(log_level, PolicySubKeyName, "MinLogLevel", "MelveVik.log", "MaxLogSize");
                if (log_file != null)
                {
                    // The file listener writes to MelveVik.log and is given the policy subkey plus
                    // the MinLogLevel and MaxLogSize value names.
                    log.Listeners.Add(log_file);
                }

                // Log startup information
                LogStartupInfo();

                // Switch to Event logging if FILE logging is NOT allowed by policy
                if (PolicyCheck() == "Event")
                {
                    // This message is written while the file listener is still attached, just
                    // before that listener is removed.
                    log.Verbose("Turning off file logging per LoggingType policy.  Switching to EventLog logging.");
                    // Disable file logging
                    if (log_file!=null) 
                    {
                        log.Listeners.Remove(log_file);
                    }
					// The event-log listener gets the source name and the same subkey and value
					// names as the file listener; the trace listener stays attached in both cases.
					log.Listeners.Add(new LogListenerEvent(log_level, "MelveVik", PolicySubKeyName, "MinLogLevel", "MaxLogSize"));
                }
            }
        }

        private static void LogStartupInfo()
        {
            // Location, version, file version and last write time all come from the running
            // assembly's file, framed by separator lines.
            Assembly assembly = Assembly.GetExecutingAssembly();

            log.Verbose("---------------------------------------------------------------------------------------------------");
            log.Verbose("Assembly Location  : {0}", assembly.Location);
            log.Verbose("Assembly Version   : {0}", assembly.GetName().Version);
            log.Verbose("File Version       : {0}", FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
            log.Verbose("Assembly Timestamp : {0}", new System.IO.FileInfo(assembly.Location).LastWriteTime);
            log.Verbose("---------------------------------------------------------------------------------------------------");
        }
        /// <summary>
        /// Check policy to see if LoggingType is set to file or event, if not set, default to event.
        /// </summary>
        /// <returns>Event or File</returns>
        private static string PolicyCheck()
        {
            string PolicyName = String.Empty;
            string PolicyValue = String.Empty;
            // Starts as "Event" and changes only when the read succeeds with exactly "File"; a
            // missing policy, any other value, a different casing such as "file", or an exception
            // all leave "Event".
            string LoggingType = "Event";

            // The policy definitions come from this assembly's Policies resource.
            Policy myPolicy = new Policy(Properties.Resources.Policies);
            PolicyName = "LoggingType";
            enPolicyType PolicyType = enPolicyType.Folder;
            enPolicyReturnCode PolicyReturnCode = enPolicyReturnCode.NotFound;

            try
            {
                PolicyReturnCode = myPolicy.Get(PolicyName, out PolicyValue, out PolicyType);
                if (PolicyReturnCode.Equals(enPolicyReturnCode.SUCCESS))
                {
                    log.Verbose("Policy: {0}, Value: {1}", PolicyName, PolicyValue);
                    if (PolicyValue == "File")
                    {
                        LoggingType = "File";
                    }
                }
                else
                {
                    log.Verbose("Policy: {0} not found. Return code: {1}. Caller uses its own default value", PolicyName, PolicyReturnCode);
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, at Verbose, and the default is returned.
                Global.log.Verbose(e.Message);
            }
            return LoggingType;
        }
    }
}
