using System;
using System.IO;
using System.Linq;
using Obrotro.GroupPolicy.Filters;
using ScriptingLib;
using Xunit;

namespace Obrotro.GroupPolicy.DataModel.Tests
{
    public class ScopeTests
    {
        public ScopeTests()
        {
            Model.Create();
        }

        // Scope.Save and a scope's first read hand the engine's log to Marshal.ReleaseComObject, which
        // refuses the stand-in's plain objects; below that, the filter sets write and read the
        // document themselves.
        [Fact]
        public void FilterSet_SavesItsFiltersAndSettingsIntoTheDocumentAndReadsThemBack()
        {
            var scope = new Scope(new MemoryStream(), Phase.User, true);
            FilterSet branch = scope.CreateFilterSet();
            branch.Name = "Branch";
            branch.Description = "branch offices";
            branch.Commit();
            branch = scope.FilterSets.Single(fs => fs.Name == "Branch");
            branch.Filters.Add("pcs", "clientname", new OptionalStringParameters { FilterValue = "PC*" }).Filter.Enabled = false;
            SettingNode edit = branch.Settings().Single().BeginEdit();
            edit.State = State.Enabled;
            ((KeepAlive)edit.Setting).Value = 30;
            ((KeepAlive)edit.Setting).Servers.Add("srv1");
            edit.Commit();

            IGPFDocument document = new GPF().CreateDocument(GPFDocumentTarget.DocumentTargetAppliedPolicy);
            branch.SaveDocument(document, 1);
            FilterSet readBranch = new Scope(new MemoryStream(), Phase.User, true).CreateFilterSet("Read");
            readBranch.LoadDocument(document.Groups[1]);

            Assert.Equal("Branch", readBranch.Name);
            Assert.Equal("branch offices", readBranch.Description);
            var filter = (ClientNameFilter)readBranch.Filters.Single().Filter;
            Assert.Equal(new[] { "pcs", "PC*" }, new[] { filter.Name, filter.FilterValue });
            Assert.Same(Model.ClientName, readBranch.Filters.Single().Attribute);
            SettingNode node = readBranch.Settings().Single();
            var setting = (KeepAlive)node.Setting;
            Assert.Equal(KeepAliveState.Allowed, setting.State);
            Assert.Equal(30, setting.Value);
            Assert.Equal(new[] { "srv1" }, setting.Servers);
        }

        [Fact]
        public void FilterSetEdit_OpenWhileTheSetsChange_CommitsTheSetWhereItIs()
        {
            var scope = new Scope(new MemoryStream(), Phase.User, true);
            scope.CreateFilterSet("A");
            FilterSet branch = scope.CreateFilterSet("Branch");
            int priority = branch.Priority;
            FilterSet edit = branch.BeginEdit();
            scope.CreateFilterSet("C");

            edit.Description = "branch offices";
            edit.Commit();

            Assert.Equal(priority, branch.Priority);
        }
    }
}
