/*
 * Writes entries to the local Windows event log through the advapi32 event-source functions rather
 * than System.Diagnostics.EventLog. Three public helpers build an error, warning or information
 * message and pass it, with event id 1 and no raw data, to WriteEventLogTextEntryApi. That method
 * opens a source handle, reports one string and closes the handle again, so no handle or other
 * state is kept between writes.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ThirdPartySoftwareDetector
{
    public class EventLogManager
    {
        #region EventTypeValue
        /// <summary>
        /// Event type codes passed as wType to ReportEvent; each value matches the Win32 event log
        /// type constant of the same name.
        /// </summary>
        public const UInt16 EVENTLOG_INFORMATION_TYPE = 0x0004;
        public const UInt16 EVENTLOG_WARNING_TYPE = 0x0002;
        public const UInt16 EVENTLOG_ERROR_TYPE = 0x0001;
        #endregion

        #region Method To Perform Unmanaged code  Event logging using PInvoke
        [DllImport("advapi32.dll", EntryPoint = "RegisterEventSource")]
        static extern IntPtr RegisterEventSource(string lpUNCServerName, string lpSourceName);

        [DllImport("advapi32.dll", EntryPoint = "DeregisterEventSource")]
        static extern bool DeregisterEventSource(IntPtr hEventLog);

        /// <summary>
        /// Bound to the Unicode entry point and marshalled with CharSet.Unicode, so the strings in
        /// lpStrings are passed as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "ReportEventW", CharSet = CharSet.Unicode)]
        static extern bool ReportEvent(
        IntPtr hEventLog,
        UInt16 wType,
        UInt16 wCategory,
        Int32 dwEventID,
        IntPtr lpUserSid,
        UInt16 wNumStrings,
        UInt32 dwDataSize,
        string[] lpStrings,
        byte[] lpRawData
        );

        /// <summary>
        /// Function to Log Exception Event
        /// </summary>
        /// <param name="e"></param>
        public static void LogExceptionEvent(Exception e)
        {
            string exceptionToLog = string.Empty;
            // When present, the inner exception is added through its string form, which carries
            // its own type, message and stack trace.
            if (e.InnerException != null)
            {
                exceptionToLog = string.Format("Error Message {0}\n {1}\n {2}\n", e.Message, e.StackTrace, e.InnerException);
            }
            else
            {
                exceptionToLog = string.Format("Error Message {0}\n {1}\n", e.Message, e.StackTrace);
            }

            WriteEventLogTextEntryApi(exceptionToLog, EventLogManager.EVENTLOG_ERROR_TYPE, 1, null);
        }

        /// <summary>
        /// Function to Log Warning Event
        /// </summary>
        /// <param name="warningMessage"></param>
        public static void LogWarningEvent(string warningMessage)
        {
            WriteEventLogTextEntryApi(warningMessage, EventLogManager.EVENTLOG_WARNING_TYPE, 1, null);
        }

        /// <summary>
        /// Function to Log information Event
        /// </summary>
        /// <param name="infoMessage"></param>
        public static void LogInformationEvent(string infoMessage)
        {
            WriteEventLogTextEntryApi(infoMessage, EventLogManager.EVENTLOG_INFORMATION_TYPE, 1, null);
        }

        /// <summary>
        /// Function to Write Event Log Text Entry
        /// </summary>
        /// <param name="text"></param>
        /// <param name="logType"></param>
        /// <param name="logEventId"></param>
        /// <param name="rawData"></param>
        public static void WriteEventLogTextEntryApi(string text, UInt16 logType, int logEventId, byte[] rawData)
        {
            string appName = string.Empty;
            if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName))
            {
                appName = AppDomain.CurrentDomain.FriendlyName;
            }
            // A null server name targets the local machine; the source name is the app domain's
            // friendly name, or an empty string when that is empty.
            var handle = RegisterEventSource(null, appName);

            // dwDataSize must equal the raw data length, so null raw data gives 0 and a 16-byte
            // array gives 16.
            uint dataSize = (uint)(rawData != null ? rawData.Length : 0);
            // Category 0, no user SID, and exactly one insertion string holding the whole text.
            ReportEvent(handle, logType, 0, logEventId, IntPtr.Zero, 1, dataSize, new string[] { text }, rawData);

            DeregisterEventSource(handle);
        }
        #endregion
    }
}
