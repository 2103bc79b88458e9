/*
 * Tests the shadow policy settings: each timer or port setting's Value setter keeps its range, and
 * ShadowDenyList keeps its stored SIDs (Values) and account names (DisplayValues) in step. The
 * deny-list tests cover adds, removes, edits made on either side, a rolled-back commit and a name
 * that cannot be mapped. Each deny-list test builds its list over a new TransactionalCollection,
 * so the tests share no state.
 */
using System;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Obrotro.ICAPolicies;
using Xunit;

namespace PolicyDataObjects.Tests
{
    /// <summary>The Obrotro.ShadowPolicyUI assembly.</summary>
    public class ShadowPolicyUITests
    {
        private const string Negative = "The value is out of range; negative values are not allowed.";

        /// <summary>
        /// A null max leaves the top open: AssertRange then checks that int.MaxValue is kept and
        /// refuses only min - 1. For IcaKeepAliveTimeout, 0 and 3600 are kept, while -1 and 3601
        /// both give the Negative message.
        /// </summary>
        [Theory]
        [InlineData(typeof(IcaKeepAliveTimeout), 0, 3600)]
        [InlineData(typeof(IdleTimerInterval), 0, null)]
        [InlineData(typeof(SessionConnectionTimerInterval), 0, null)]
        [InlineData(typeof(SessionIdleTimerInterval), 0, null)]
        [InlineData(typeof(SessionReliabilityTimeout), 0, null)]
        [InlineData(typeof(SessionReliabilityPort), 1, null)]
        public void Value_SetterKeepsItsRange(Type setting, int min, int? max)
        {
            Model.AssertRange(setting, min, max, Negative);
        }

        [Fact]
        public void DenyList_KeepsSidsAndNamesInStepForWellKnownAccounts()
        {
            var list = new ShadowDenyList(new TransactionalCollection<string>());

            list.Values.Add("S-1-1-0");                           // a stored SID, as the model loads it
            Assert.Equal(new[] { "Everyone" }, list.DisplayValues);

            Assert.True(list.AddUser(@"BUILTIN\Administrators"));  // a picked name, as the editor adds it
            // Everyone's SID is already stored: AddUser still returns true but adds no second
            // entry, as the next assert shows.
            Assert.True(list.AddUser("Everyone"));
            Assert.Equal(new[] { "S-1-1-0", "S-1-5-32-544" }, list.Values);
            Assert.Equal(new[] { "Everyone", @"BUILTIN\Administrators" }, list.DisplayValues);

            Assert.True(list.RemoveUser("Everyone"));
            // A name that is no longer in the list gives false.
            Assert.False(list.RemoveUser("Everyone"));
            Assert.Equal(new[] { "S-1-5-32-544" }, list.Values);

            // Edits made straight on Values reach DisplayValues too.
            list.Values.Remove("S-1-5-32-544");
            Assert.Empty(list.DisplayValues);
        }

        [Fact]
        public void DenyList_ResetsOnEitherSideReachTheOther()
        {
            var list = new ShadowDenyList(new TransactionalCollection<string>());
            list.Values.Add("S-1-1-0");

            // A failed commit rolls Values back (a Reset): the names are rebuilt from the SIDs kept.
            Assert.Throws<InvalidOperationException>(() => TransactionalCommit.Run(() =>
            {
                // The add happens inside the transaction that the throw below rolls back.
                list.AddUser(@"NT AUTHORITY\SYSTEM");
                throw new InvalidOperationException();
            }));
            Assert.Equal(new[] { "S-1-1-0" }, list.Values);
            Assert.Equal(new[] { "Everyone" }, list.DisplayValues);

            // Clearing the names clears the SIDs as well.
            list.DisplayValues.Clear();
            Assert.Empty(list.Values);
        }

        [Fact]
        public void DenyList_AnUnmappableNameStoresNoSid()
        {
            var list = new ShadowDenyList(new TransactionalCollection<string>());

            // The failed lookup throws some SystemException subtype and stores nothing in Values.
            Assert.ThrowsAny<SystemException>(() => list.AddUser(@"NOSUCHDOMAIN\nosuchuser"));

            Assert.Empty(list.Values);
            // Stored SIDs still reach the names after the failure.
            list.Values.Add("S-1-1-0");
            Assert.Contains("Everyone", list.DisplayValues);
        }
    }
}
