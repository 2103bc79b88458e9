using System;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Obrotro.ICA.MultimediaPolicies;
using Xunit;

namespace PolicyDataObjects.Tests
{
    /// <summary>The MultiMediaPoliciesDataObj assembly.</summary>
    public class MultiMediaPoliciesTests
    {
        [Theory]
        [InlineData(typeof(MultimediaAccelerationDefaultBufferSize), 1, 10, "Value must be in the range 1 to 10")]
        [InlineData(typeof(FlashLatencyThreshold), 0, 5000, "The setting must specify an integer greater than or equal to 0.")]
        public void Value_SetterKeepsItsRange(Type setting, int min, int max, string message)
        {
            Model.AssertRange(setting, min, max, message);
        }

        [Theory]
        [InlineData("a b", true)]
        [InlineData("a", false)]
        public void RewritingRules_AnEnabledCommitChecksEachRule(string rule, bool valid)
        {
            // The setting starts with one existing rule, which a failed commit must keep.
            var setting = new FlashClientContentURLRewritingRules(new TransactionalCollection<string> { "x y" });
            Action commit = () => TransactionalCommit.Run(() =>
            {
                // State 1 means Enabled; only then are rules checked at commit.
                Model.SetState(setting, 1);
                // A rule needs two space-separated parts: "a b" passes, "a" fails.
                setting.Values.Add(rule);
            });

            if (valid)
            {
                commit();
                Assert.Equal(StateDefault.Enabled, setting.State);
                Assert.Equal(new[] { "x y", rule }, setting.Values);
            }
            else
            {
                // The failed check rolls back both the state (back to NotConfigured) and the added
                // rule.
                var ex = Assert.Throws<InvalidOperationException>(commit);
                Assert.Equal("One or more of the URL Rewriting Rules violate constraints.", ex.Message);
                Assert.Equal(StateDefault.NotConfigured, setting.State);
                Assert.Equal(new[] { "x y" }, setting.Values);
            }
        }

        [Fact]
        public void RewritingRules_AreNotCheckedUnlessEnabled()
        {
            var setting = new FlashClientContentURLRewritingRules(new TransactionalCollection<string>());

            TransactionalCommit.Run(() =>
            {
                // State 2 means UseDefault, so even a malformed rule is kept without a check.
                Model.SetState(setting, 2);
                setting.Values.Add("malformed");
            });

            Assert.Equal(StateDefault.UseDefault, setting.State);
            Assert.Equal(new[] { "malformed" }, setting.Values);
        }
    }
}
