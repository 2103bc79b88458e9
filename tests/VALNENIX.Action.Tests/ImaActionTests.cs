using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace VALNENIX.Action.Tests
{
    public class ImaActionTests
    {
        /// <summary>
        /// Records which wrapper calls ran; Hold keeps the first call open until Release is set.
        /// </summary>
        private class Wrapper : IImaWrapper
        {
            public readonly List<string> Calls = new List<string>();
            public Exception Throw;
            public ManualResetEventSlim Running = new ManualResetEventSlim();
            public ManualResetEventSlim Release;

            /// <summary>
            /// Running is set before any wait, so the test knows the call has started while it
            /// still holds the slot.
            /// </summary>
            private void Call(string name)
            {
                Calls.Add(name);
                Running.Set();
                if (Release != null)
                {
                    // Release is cleared before waiting, so only the first call blocks and later
                    // calls run straight through.
                    ManualResetEventSlim release = Release;
                    Release = null;
                    release.Wait();
                }
                // Throws after recording, so a failing call still shows in Calls.
                if (Throw != null)
                {
                    throw Throw;
                }
            }

            public void RestartServices(int timeout) { Call("restart"); }
            public void StopServices(int timeout) { Call("stop"); }
            public void RebootSystem() { Call("reboot"); }
            public void RemoveServer() { Call("remove"); }
        }

        private class Lines : TraceListener
        {
            public readonly List<string> Written = new List<string>();
            public override void Write(string message) { }
            /// <summary>
            /// Locked because trace lines may come from another thread.
            /// </summary>
            public override void WriteLine(string message) { lock (Written) Written.Add(message); }
        }

        [Fact]
        public void ExecuteAction_RemoveServer_TakesTheServerOutOfLoadBalancingAndLogsIt()
        {
            Lines lines = new Lines();
            Trace.Listeners.Add(lines);
            try
            {
                BaseAction action = new ImaAction();
                action.ExecuteAction(ActionID.REMOVE_SERVER);
            }
            finally
            {
                // Trace.Listeners is process-wide; removing in finally keeps this listener out of
                // other tests.
                Trace.Listeners.Remove(lines);
            }
            Assert.Contains("IMA: Host 1 load managed: False", lines.Written);
            Assert.Contains(lines.Written, l => l.EndsWith("The server was removed from load balancing."));
        }

        /// <summary>
        /// Rows are running action, requested action, expected call. NULL_ACTION admits anything,
        /// and a running action refuses itself. REMOVE_SERVER admits a restart, and STOP_SERVICES
        /// admits only a reboot. Unknown id 9 runs nothing.
        /// </summary>
        [Theory]
        [InlineData(ActionID.NULL_ACTION, ActionID.REMOVE_SERVER, "remove")]
        [InlineData(ActionID.REMOVE_SERVER, ActionID.REMOVE_SERVER, null)]
        [InlineData(ActionID.REMOVE_SERVER, ActionID.RESTART_SERVICES, "restart")]
        [InlineData(ActionID.STOP_SERVICES, ActionID.RESTART_SERVICES, null)]
        [InlineData(ActionID.STOP_SERVICES, ActionID.REBOOT_SERVER, "reboot")]
        [InlineData(ActionID.REBOOT_SERVER, ActionID.REBOOT_SERVER, null)]
        [InlineData(ActionID.NULL_ACTION, 9, null)]
        public void ExecuteAction_RunsOnlyWhatTheRunningActionLetsIn(int running, int requested, string expected)
        {
            Wrapper wrapper = new Wrapper();
            new ImaAction(wrapper, running).ExecuteAction(requested);
            Assert.Equal(expected == null ? new string[0] : new[] { expected }, wrapper.Calls);
        }

        [Fact]
        public void ExecuteAction_RefusesASecondActionWhileOneRuns_AndFreesTheSlotAfterAnActionFailure()
        {
            Wrapper wrapper = new Wrapper { Release = new ManualResetEventSlim() };
            ImaAction action = new ImaAction(wrapper, ActionID.NULL_ACTION);
            ManualResetEventSlim release = wrapper.Release;
            Task first = Task.Run(() => action.ExecuteAction(ActionID.STOP_SERVICES));
            // Waits until the first call is inside the wrapper, so the next request truly overlaps
            // it. Ten seconds bounds a hang.
            Assert.True(wrapper.Running.Wait(10000));
            // Refused while STOP_SERVICES runs: it returns without calling the wrapper.
            action.ExecuteAction(ActionID.RESTART_SERVICES);
            release.Set();
            Assert.True(first.Wait(10000));
            Assert.Equal(new[] { "stop" }, wrapper.Calls);

            Lines lines = new Lines();
            // The failure is logged, not rethrown, and the slot is freed: REMOVE_SERVER still runs
            // after it.
            wrapper.Throw = new VALNENIXActionException("no service");
            Trace.Listeners.Add(lines);
            try
            {
                action.ExecuteAction(ActionID.RESTART_SERVICES);
            }
            finally
            {
                Trace.Listeners.Remove(lines);
            }
            Assert.Contains(lines.Written, l => l.EndsWith("The recovery action failed: no service"));
            wrapper.Throw = null;
            action.ExecuteAction(ActionID.REMOVE_SERVER);
            Assert.Equal(new[] { "stop", "restart", "remove" }, wrapper.Calls);
        }
    }
}
