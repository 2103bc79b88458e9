using System;
using System.Collections.Generic;
using Xunit;

namespace VALNENIX.Test.LogonMonitor.Tests
{
    public class LogonMonitorTests
    {
        private class Results : IHCATestCallback
        {
            /// <summary>
            /// Only the result codes are kept. These tests expect 4 on failure and 0 on pass.
            /// </summary>
            public readonly List<int> Received = new List<int>();

            public void ResultCallback(int result, string message)
            {
                Received.Add(result);
            }
        }

        private class Service : ILogonMonitor
        {
            public ILogonSubscriber Subscriber;

            public ILogonSubscriber Callback
            {
                // The monitor hands its subscriber in through this setter; the tests keep it to
                // feed events.
                set { Subscriber = value; }
            }
        }

        /// <summary>
        /// Only the offsets in seconds from this base time matter.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 1, 1);

        private static LogonMonitorEventArgs Logon(int session, double second)
        {
            return new LogonMonitorEventArgs(session, SessionAction.SESSION_LOGON, Start.AddSeconds(second));
        }

        private static LogonMonitorEventArgs Logoff(int session, double second)
        {
            return new LogonMonitorEventArgs(session, SessionAction.SESSION_LOGOFF, Start.AddSeconds(second));
        }

        /// <summary>
        /// Sessions of the given lengths, one after another, each logged off before the next logs on.
        /// </summary>
        private static void Sessions(Action<LogonMonitorEventArgs> handle, double from, params double[] lengths)
        {
            // Session ids restart at 1 on each call. Each session starts 1 s after the previous
            // logoff: from 0 with lengths 1, 1 gives logon 0, logoff 1, logon 2, logoff 3.
            int session = 1;
            foreach (double length in lengths)
            {
                handle(Logon(session, from));
                handle(Logoff(session, from + length));
                from += length + 1;
                session++;
            }
        }

        /// <summary>
        /// A monitor started with the given Config; returns where the service hands it events.
        /// </summary>
        private static Action<LogonMonitorEventArgs> Started(string config, Results results)
        {
            Service service = new Service();
            LogonMonitor test = new LogonMonitor();
            test.Config = config;
            test.Callback = results;
            // Only ILogonMonitor is set here; without it Run does not start (see
            // Run_WithoutTheServiceInterface_DoesNotStart).
            test.SetInterface(typeof(ILogonMonitor), service);
            test.Run();
            return service.Subscriber.HandleEvent;
        }

        [Fact]
        public void Run_AsTheServiceLoadsIt_ReportsFailureForShortSessions()
        {
            IHCATest test = new LogonMonitor();
            Results results = new Results();
            Service service = new Service();
            // Two short sessions give no result; the third, at the threshold of 3, reports
            // failure.
            test.Config = "/SessionTime:5 /SessionThreshold:3";
            test.Callback = results;
            // Sets every interface the test asks for, as the service does when it loads it.
            foreach (Type type in test.GetInterfaces())
            {
                test.SetInterface(type, service);
            }
            test.Run();

            Assert.True(test.IsRunning());
            Sessions(service.Subscriber.HandleEvent, 0, 1, 1);
            Assert.Empty(results.Received);
            Sessions(service.Subscriber.HandleEvent, 10, 1);
            Assert.Equal(new[] { 4 }, results.Received);
        }

        [Fact]
        public void Run_WithoutTheServiceInterface_DoesNotStart()
        {
            LogonMonitor test = new LogonMonitor();
            test.Config = "";
            test.Callback = new Results();
            test.SetInterface(typeof(IHCATest), new Service());
            test.Run();
            Assert.False(test.IsRunning());
        }

        [Fact]
        public void Config_RestoresDefaultsAndNormalizes_AndThrowsOnANonNumber()
        {
            LogonMonitor test = new LogonMonitor();
            test.Config = "/SessionThreshold:7 /SampleInterval:90.4 /Other:1";
            // SessionTime is restored to its default 5, 90.4 becomes 90, the unknown /Other is
            // dropped, and the order is fixed.
            Assert.Equal("/SessionTime:5 /SessionThreshold:7 /SampleInterval:90", test.Config);
            test.Config = "/SessionTime:2";
            // Switches left out go back to their defaults (50 and 600); earlier values are not
            // kept.
            Assert.Equal("/SessionTime:2 /SessionThreshold:50 /SampleInterval:600", test.Config);
            Assert.Throws<FormatException>(() => test.Config = "/SessionTime:five");
        }

        [Fact]
        public void Thresholds_FailAtTheThreshold_PassOnlyAboveIt_AndASessionOfExactlySessionTimeIsGood()
        {
            Results results = new Results();
            Action<LogonMonitorEventArgs> handle = Started("/SessionTime:5 /SessionThreshold:2", results);

            // Threshold 2: one 4.9 s session is below 5 s and gives nothing; the second short one
            // reaches the threshold and fails (4).
            Sessions(handle, 0, 4.9);
            Assert.Empty(results.Received);
            Sessions(handle, 10, 4.9);
            Assert.Equal(new[] { 4 }, results.Received);

            results.Received.Clear();
            // Two sessions of exactly 5 s are good but only equal the threshold; a third exceeds
            // it and passes (0).
            Sessions(handle, 100, 5, 5);
            Assert.Empty(results.Received);
            Sessions(handle, 200, 5);
            Assert.Equal(new[] { 0 }, results.Received);

            // Open sessions older than the session time count toward a pass, as finished good ones do.
            results.Received.Clear();
            Sessions(handle, 300, 5, 5);
            // At 406 this logon from 400 is 6 s old, over SessionTime, so it is the third good
            // session.
            handle(Logon(10, 400));
            handle(Logon(11, 406));
            Assert.Equal(new[] { 0 }, results.Received);
        }

        [Fact]
        public void SampleWindow_DropsLogoffsOlderThanTheIntervalFromTheNewEvent()
        {
            Results results = new Results();
            Action<LogonMonitorEventArgs> handle = Started("/SessionThreshold:2 /SampleInterval:60", results);

            // Interval 60: the logoff at 1 is 62 s before the logoff at 63 and drops out, leaving
            // one short session. The logoff at 65 joins 63, making two and a failure.
            Sessions(handle, 0, 1);
            Sessions(handle, 62, 1);
            Assert.Empty(results.Received);
            Sessions(handle, 64, 1);
            Assert.Equal(new[] { 4 }, results.Received);

            // A logoff exactly the interval earlier stays in the window.
            results.Received.Clear();
            // Logoffs at 1001 and 1061 are exactly 60 s apart and both count.
            Sessions(handle, 1000, 1);
            Sessions(handle, 1060, 1);
            Assert.Equal(new[] { 4 }, results.Received);

            // A logoff without its logon counts for nothing.
            results.Received.Clear();
            handle(Logoff(20, 2000));
            handle(Logoff(21, 2001));
            Assert.Empty(results.Received);
        }
    }
}
