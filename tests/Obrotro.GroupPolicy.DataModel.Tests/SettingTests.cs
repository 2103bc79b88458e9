using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Obrotro.GroupPolicy.Filters;
using ScriptingLib;
using Xunit;

namespace Obrotro.GroupPolicy.DataModel.Tests
{
    public class SettingTests
    {
        private readonly FilterSet _unfiltered;

        public SettingTests()
        {
            Model.Create();
            _unfiltered = new Scope(new MemoryStream(), Phase.User, true).FilterSets.Single();
        }

        private SettingNode Node
        {
            get { return _unfiltered.Settings().Single(); }
        }

        private KeepAlive Setting
        {
            get { return (KeepAlive)Node.Setting; }
        }

        [Fact]
        public void Tree_HoldsTheSchemasSettingsUnderTheirCategoriesWithTheirStrings()
        {
            SettingNode ica = _unfiltered.SettingRootNode().Children.Single();
            SettingNode timers = ica.Children.Single();

            Assert.Equal(new[] { "ICA", "ICA", "Timers", "IcaKeepAlive", "Keep-alive timeout" }, new[] { ica.Name, ica.DisplayName, timers.Name, Node.Name, Node.DisplayName });
            Assert.Equal("Seconds between keep-alive messages.", Node.LocalizedExplanation);
            Assert.Equal("Adaptive interval", Node.StringTables[typeof(KeepAliveMode)][KeepAliveMode.Adaptive]);
            Assert.Equal("Prohibited", Node.StringTables[typeof(KeepAliveState)][KeepAliveState.Prohibited]);
            Assert.Empty(new Scope(new MemoryStream(), Phase.Computer, true).FilterSets.Single().Settings());
        }

        [Fact]
        public void Edit_IsAnIndependentCopyUntilCommitWritesItBack()
        {
            var changed = new List<string>();
            Setting.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            SettingNode edit = Node.BeginEdit();
            SettingNode other = Node.BeginEdit();

            edit.State = State.Enabled;
            ((KeepAlive)edit.Setting).Value = 30;
            ((KeepAlive)edit.Setting).Servers.Add("srv1");
            Assert.Equal(new object[] { KeepAliveState.NotConfigured, 60, 0 }, new object[] { Setting.State, Setting.Value, Setting.Servers.Count });

            edit.Commit();

            Assert.Equal(new object[] { KeepAliveState.Allowed, 30, "srv1" }, new object[] { Setting.State, Setting.Value, Setting.Servers.Single() });
            Assert.True(Node.Configured);
            Assert.Equal(new[] { "State", "Value" }, changed);
            Assert.Equal(60, ((KeepAlive)other.Setting).Value);
        }

        [Fact]
        public void Commit_ThatFailsValidationThrowsTheSettingsErrorAndLeavesItAsItWas()
        {
            SettingNode edit = Node.BeginEdit();
            edit.State = State.Disabled;
            ((KeepAlive)edit.Setting).Value = 4000;
            ((KeepAlive)edit.Setting).Servers.Add("srv1");

            Assert.Equal("The timeout must lie between 0 and 3600.", Assert.Throws<InvalidOperationException>(() => edit.Commit()).Message);
            Assert.Equal(new object[] { KeepAliveState.NotConfigured, 60, 0 }, new object[] { Setting.State, Setting.Value, Setting.Servers.Count });
        }

        [Fact]
        public void SetToDefaults_PutsTheClassDefaultsBack()
        {
            SettingNode edit = Node.BeginEdit();
            edit.State = State.Enabled;
            ((KeepAlive)edit.Setting).Value = 30;
            ((KeepAlive)edit.Setting).Mode = KeepAliveMode.Adaptive;
            ((KeepAlive)edit.Setting).Servers.Add("srv1");
            edit.Commit();

            _unfiltered.SettingRootNode().SetToDefaults();

            Assert.False(Node.Configured);
            Assert.Equal(new object[] { KeepAliveState.NotConfigured, 60, KeepAliveMode.Fixed, 0 }, new object[] { Setting.State, Setting.Value, Setting.Mode, Setting.Servers.Count });
        }

        [Fact]
        public void SettingOfATypeNotInstalled_IsKeptAsReadAndCannotBeChanged()
        {
            IGPFDocument document = new GPF().CreateDocument(GPFDocumentTarget.DocumentTargetAppliedPolicy);
            IGPFGroup group = document.CreateGroup("ctxgroup_00_556e66696c7465726564");
            IGPFInput input = group.CreateSetting("RemovedSetting", null).Inputs[1];
            input.CreateParameter("State").SetIntegerValue(2);
            input.CreateParameter("Value").SetStringValue("x");

            _unfiltered.LoadDocument(group);
            SettingNode node = _unfiltered.Settings().Single(n => !n.InstalledSettingType);

            Assert.Equal(new[] { "RemovedSetting", "Type block to view details of this setting." }, new[] { node.Name, node.LocalizedExplanation });
            Assert.Equal(State.Disabled, node.State);
            Assert.Equal("The Group Policy Management Components are not installed on this machine.",
                Assert.Throws<InvalidOperationException>(() => node.State = State.Default).Message);
            IGPFDocument saved = new GPF().CreateDocument(GPFDocumentTarget.DocumentTargetAppliedPolicy);
            _unfiltered.SaveDocument(saved, 1);
            var parameter = (GPFParameter)saved.Groups[1].Settings["RemovedSetting"].Inputs[1].Parameters["Value"];
            Assert.Equal("x", parameter.Value);
            Assert.Null(saved.Groups[1].Settings["IcaKeepAlive"]);
        }
    }
}
