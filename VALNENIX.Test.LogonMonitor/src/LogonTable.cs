/*
 * Tracks open sessions by id together with their logon event, and turns logon/logoff pairs into a
 * pass or fail result for the test. Update measures each logoff against its stored logon. Sessions
 * at least SessionTime seconds long go to the good list, shorter ones to the bad list, and the
 * session leaves the table either way. Each list keeps only timestamps within the sample window of
 * the current event. When good logoffs plus open sessions older than SessionTime exceed the
 * threshold, the table reports success and clears the good list. When bad logoffs reach the
 * threshold, it reports failure and empties everything.
 */
using System;
using System.Collections.Generic;
using VALNENIX.Reporting;

namespace VALNENIX.Test.LogonMonitor {
    /// <summary>
    /// The operations LogonMonitor uses on its table. Calling Add through this interface reaches
    /// LogonTable's own Add, not the hidden Dictionary one.
    /// </summary>
    public interface ILogonHashtable {
        void Update(LogonMonitorEventArgs entry);
        void Add(int key, LogonMonitorEventArgs value);
        bool ContainsKey(int key);
    }
    [Serializable]
    public class LogonTable : Dictionary<int, LogonMonitorEventArgs>, ILogonHashtable {
        /// <summary>
        /// Result codes passed to the callback: success, and the bad-logoff threshold being
        /// reached.
        /// </summary>
        private const int VALNENIX_TEST_SUCCESS = 0;
        private const int VALNENIX_THRESHOLD_MET = 4;
        private List<DateTime> m_badLogoffs = null;
        private List<DateTime> m_goodLogoffs = null;
        private int m_logoninterval;
        private int m_threshold;
        private double m_monitorinterval;
        private IHCATestCallback m_callback;
        /// <summary>
        /// Leaves the intervals and threshold at zero and the callback null.
        /// </summary>
        public LogonTable() {
            m_badLogoffs = new List<DateTime>();
            m_goodLogoffs = new List<DateTime>();
        }
        public LogonTable(int logoninterval, int threshold, double monitorinterval, IHCATestCallback callback) {
            m_logoninterval = logoninterval;
            m_threshold = threshold;
            m_monitorinterval = monitorinterval;
            m_callback = callback;
            VALNENIXLogger.Trace(String.Format("/SessionTime:{0} /SessionThreshold:{1} /SessionInterval:{2}", logoninterval, 
                                         threshold, monitorinterval));
            m_badLogoffs = new List<DateTime>();
            m_goodLogoffs = new List<DateTime>();
        }
        public void Update(LogonMonitorEventArgs entry) {
            switch (entry.Reason) {
                case SessionAction.SESSION_LOGOFF: {
                        LogonMonitorEventArgs matchingLogon;
                        if (TryGetValue(entry.SessionId, out matchingLogon)) {
                            DateTime Timestamp = entry.EventTime;
                            TimeSpan diff = Timestamp.Subtract(matchingLogon.EventTime);
                            // With SessionTime 5, a logon at 0 s and a logoff at 3 s gives 3 < 5,
                            // a bad logoff. A logoff at exactly 5 s counts as good.
                            if (diff.TotalSeconds >= m_logoninterval)
                                ProcessGoodLogoff(entry);
                            else
                                ProcessBadLogoff(entry);
                        }
                        // A logoff with no stored logon is dropped without changing either list.
                        break;
                    }
                case SessionAction.SESSION_LOGON: {
                        // A repeat logon replaces the stored entry, so that session's duration
                        // restarts from the new event time.
                        this[entry.SessionId] = entry;
                        break;
                    }
                default: {
                        VALNENIXLogger.Trace(String.Format("LogonHashtable.Update: Received an unknown event at {0}", entry.EventTime.ToString()));
                        break;
                    }
            }
        }
        /// <summary>
        /// Hides Dictionary.Add, so it runs only through this type or ILogonHashtable. base.Add
        /// throws ArgumentException on a duplicate key; HandleEvent avoids this by checking
        /// ContainsKey first.
        /// </summary>
        public new void Add(int key, LogonMonitorEventArgs value) {
            base.Add(key, value);
            CheckLogonTableSuccess(value);
        }
        private void CheckLogonTableSuccess(LogonMonitorEventArgs entry) {
            lock (m_goodLogoffs) {
                AgeLogoffList(entry, m_goodLogoffs);
                int num_good_logons = CountGoodLogonsInTable(entry);
                // With threshold 50, 45 good logoffs still in the window plus 6 open sessions
                // older than SessionTime gives 51 > 50, a pass. A total of exactly 50 does not
                // pass.
                if (m_goodLogoffs.Count + num_good_logons > m_threshold) {
                    VALNENIXLogger.Trace("The LogonMonitor test passed with {0} LogonLogoffs in {1} seconds.", m_threshold, 
                                   m_monitorinterval);
                    m_callback.ResultCallback(VALNENIX_TEST_SUCCESS, null);
                    // Clearing starts a fresh count, so another pass needs a new run of good
                    // logoffs. Open sessions stay in the table and count again.
                    m_goodLogoffs.Clear();
                }
            }
        }
        private int CountGoodLogonsInTable(LogonMonitorEventArgs entry) {
            int num_good_logons = 0;
            DateTime Timestamp = entry.EventTime;
            foreach (LogonMonitorEventArgs e in Values) {
                TimeSpan diff = Timestamp.Subtract(e.EventTime);
                // Strictly greater, so a session exactly SessionTime old is not counted while
                // open. The entry just added has a difference of zero and is never counted.
                if (diff.TotalSeconds > m_logoninterval) {
                    num_good_logons++;
                }
            }
            return num_good_logons;
        }
        private void ProcessGoodLogoff(LogonMonitorEventArgs entry) {
            lock (m_goodLogoffs) {
                m_goodLogoffs.Add(entry.EventTime);
                // Removed before counting, so the finished session is counted once in the good
                // list and not again as an open session.
                this.Remove(entry.SessionId); //remove regardless of good or bad
                AgeLogoffList(entry, m_goodLogoffs);
                int num_good_logons = CountGoodLogonsInTable(entry);
                if (m_goodLogoffs.Count + num_good_logons > m_threshold) {
                    VALNENIXLogger.Trace("The LogonMonitor test passed with {0} LogonLogoffs in {1} seconds.", m_threshold, m_monitorinterval);
                    m_callback.ResultCallback(VALNENIX_TEST_SUCCESS, null);
                    m_goodLogoffs.Clear();
                }
            }
        }
        private void ProcessBadLogoff(LogonMonitorEventArgs entry) {
            lock (m_badLogoffs) {
                m_badLogoffs.Add(entry.EventTime);
                this.Remove(entry.SessionId);   //remove regardless of good or bad
                AgeLogoffList(entry, m_badLogoffs);
                // Bad logoffs trip at the threshold itself, while the good check needs more than
                // the threshold.
                if (m_badLogoffs.Count >= m_threshold) {
                    VALNENIXLogger.Trace(String.Format("LogonHashtable.Update: Test failed with {0} Logon/Logoffs in under {1} seconds.", m_threshold, m_monitorinterval));
                    m_callback.ResultCallback(VALNENIX_THRESHOLD_MET, null);
                    // Failure clears both lists and every open session, so counting restarts from
                    // nothing.
                    this.Reset();
                }
            }
        }
        private void Reset() {
            m_badLogoffs.Clear();
            m_goodLogoffs.Clear();
            this.Clear();
        }
        private void AgeLogoffList(LogonMonitorEventArgs entry, List<DateTime> logoffList) {
            // Timestamps are collected first and removed afterwards, because removing from a List
            // while enumerating it throws InvalidOperationException.
            List<DateTime> removeList = new List<DateTime>();
            foreach (DateTime t in logoffList) {
                DateTime Timestamp = entry.EventTime;
                TimeSpan diff = Timestamp.Subtract(t);
                // With a 600 s window and an event at 1000 s, a logoff at 300 s (700 s old) is
                // dropped and one at 500 s (500 s old) is kept. Timestamps later than the event
                // give negative differences and stay.
                if (diff.TotalSeconds > m_monitorinterval) {
                    removeList.Add(t);
                }
            }
            foreach (DateTime t in removeList) {
                logoffList.Remove(t);
            }
        }
    }
}
