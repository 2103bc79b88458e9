/*
 * Acts as a monitoring test that receives session change events from a host-supplied ILogonMonitor
 * service and feeds them into a logon table that decides pass or fail. The host offers the service
 * through GetInterfaces and SetInterface, sets Callback and Config, and then calls Run. Config
 * parses the session length, threshold and sample window. Run builds a configured LogonTable from
 * those values and registers this object as the service's callback. After that, each HandleEvent
 * call sends the event to Add or Update on the shared table under a lock, and the table reports
 * results straight to the callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALNENIX.Reporting;

namespace VALNENIX.Test.LogonMonitor {
    [Serializable]
    public class LogonMonitor : MarshalByRefObject, IHCATest, ILogonSubscriber {
        /// <summary>
        /// Switch prefixes matched at the start of each space-separated Config token; the text
        /// after the colon is the value.
        /// </summary>
        private const string SessionTime = "/SessionTime:";
        private const string SessionThreshold = "/SessionThreshold:";
        private const string SampleInterval = "/SampleInterval:";
        /// <summary>
        /// Defaults used whenever a switch is absent: session time in seconds, threshold count, and
        /// sample window in seconds.
        /// </summary>
        private const int DEFAULT_SESSION_TIME = 5;
        private const int DEFAULT_SESSION_THRESHOLD = 50;
        private const double DEFAULT_SAMPLE_INTERVAL = 600f;
        private IHCATestCallback m_callback = null;
        /// <summary>
        /// Starts as an unconfigured table, so HandleEvent has an object to lock and fill before
        /// Run; Run swaps in the configured one.
        /// </summary>
        private ILogonHashtable m_LogonTable;
        private ILogonMonitor m_service = null;
        private int m_session_time;
        private int m_session_threshold;
        private double m_sample_interval;
        private string m_args;
        private bool m_bRunning = false;
        public LogonMonitor()
            : base() {
            m_LogonTable = new LogonTable();
        }
        public override object InitializeLifetimeService() {
            // Returning null gives this remoted object an infinite lease, so the host's proxy does
            // not expire while events keep arriving.
            return null;
        }
        #region IHCATest Members
        public void Run() {
            // Both the service and the callback must have been supplied. The table is built from
            // fields set by the last Config assignment, and those fields hold zero if Config was
            // never set.
            if ((m_service != null) && (m_callback != null)) {
                Subscribe();
                lock (m_LogonTable) {
                    m_LogonTable = new LogonTable(m_session_time, m_session_threshold, m_sample_interval, 
                                                  m_callback);
                }
                m_bRunning = true;
            } else {
                VALNENIXLogger.Error("Could not find the needed Interface ILogonMonitor.");
                m_bRunning = false;
            }
        }
        public int Run(uint timeout) {
            // This monitor does not support the timed variant, so it always returns -1.
            return -1;
        }
        public void Reset() {
            // Only clears the running flag; the service subscription and the table are left as
            // they are.
            m_bRunning = false;
        }
        public bool IsRunning() {
            return m_bRunning;
        }
        public bool IsMonitor {
            get { return true; }
        }
        public IHCATestCallback Callback {
            get { return m_callback; }
            set { m_callback = value; }
        }
        public string Config {
            get { return m_args; }
            set {
                m_args = value;
                ProcessArgs();
            }
        }
        public ReadOnlyCollection<Type> GetInterfaces() {
            List<Type> InterfaceList = new List<Type>();
            InterfaceList.Add(typeof(ILogonMonitor));
            return new ReadOnlyCollection<Type>(InterfaceList);
        }
        public void SetInterface(Type objType, object obj) {
            // Matched by type name only. The as cast leaves m_service null if obj does not
            // implement ILogonMonitor.
            if (objType.Name == "ILogonMonitor") {
                m_service = obj as ILogonMonitor;
            }
        }
        #endregion
        private void ProcessArgs() {
            // Defaults are restored on every call, so a switch left out of a new Config reverts to
            // its default instead of keeping an earlier value.
            m_session_time = DEFAULT_SESSION_TIME;
            m_session_threshold = DEFAULT_SESSION_THRESHOLD;
            m_sample_interval = DEFAULT_SAMPLE_INTERVAL;
            String tmp_session_time = null;
            String tmp_session_threshold = null;
            String tmp_sample_interval = null;
            // Splitting on single spaces gives empty tokens for repeated spaces; those match no
            // prefix and are skipped. Convert throws FormatException on a non-numeric value, and
            // that exception escapes the Config setter.
            String[] args = m_args.Split(' ');
            VALNENIXLogger.Debug("Processing args...");
            foreach (String arg in args) {
                VALNENIXLogger.Trace("Found arg: " + arg);
                if (arg.StartsWith(SessionTime)) {
                    tmp_session_time = arg.Substring(SessionTime.Length, arg.Length - SessionTime.Length);
                    m_session_time = Convert.ToInt32(tmp_session_time);
                } else if (arg.StartsWith(SessionThreshold)) {
                    tmp_session_threshold = arg.Substring(SessionThreshold.Length, 
                                                          arg.Length - SessionThreshold.Length);
                    m_session_threshold = Convert.ToInt32(tmp_session_threshold);
                } else if (arg.StartsWith(SampleInterval)) {
                    tmp_sample_interval = arg.Substring(SampleInterval.Length, arg.Length - SampleInterval.Length);
                    m_sample_interval = Convert.ToDouble(tmp_sample_interval);
                }
            }
            // Rewrites m_args into a normalized form, so Config reads back all three switches. The
            // interval is rounded to a whole number here: /SampleInterval:90.5 reads back as 90,
            // while the field keeps 90.5.
            m_args = SessionTime + Convert.ToInt32(m_session_time) + " /SessionThreshold:" + 
                     Convert.ToInt32(m_session_threshold) + " /SampleInterval:" + Convert.ToInt32(m_sample_interval);
        }
        public void Subscribe() {
            VALNENIXLogger.TraceEntry();
            if (m_service != null) {
                // Hands this instance to the service as its callback, which is how session events
                // reach HandleEvent.
                m_service.Callback = this;
                VALNENIXLogger.Trace("Registered for session change events.");
            } else {
                VALNENIXLogger.Error("Failed to register for session change event - no available ILogonMonitor interface.");
            }
            VALNENIXLogger.TraceExit();
        }
        public void HandleEvent(LogonMonitorEventArgs e) {
            lock (m_LogonTable) {
                // A session not yet in the table whose event is not a logoff is added, which also
                // runs the pass check. Everything else goes to Update: a repeat logon overwrites
                // the stored entry, and a logoff for an unknown session finds no matching logon
                // there and is ignored.
                if (!m_LogonTable.ContainsKey(e.SessionId) && (e.Reason != SessionAction.SESSION_LOGOFF)) {
                    VALNENIXLogger.Trace("LogonMonitor.SessionChanged: Adding to logon table " + e.ToString());
                    m_LogonTable.Add(e.SessionId, e);
                } else {
                    VALNENIXLogger.Trace("LogonMonitor.SessionChanged: Updating logon table " + e.ToString());
                    m_LogonTable.Update(e);
                }
            }
        }
    }
}
