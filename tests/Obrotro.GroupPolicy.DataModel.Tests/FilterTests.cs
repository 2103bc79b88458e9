using System;
using System.IO;
using System.Linq;
using Obrotro.GroupPolicy.Filters;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Xunit;

namespace Obrotro.GroupPolicy.DataModel.Tests
{
    public class FilterTests
    {
        private readonly FilterCollection _filters;

        public FilterTests()
        {
            Model.Create();
            _filters = new Scope(new MemoryStream(), Phase.User, true).CreateFilterSet("Branch").Filters;
        }

        [Fact]
        public void AvailableFilters_AreTheTypesOfTheScopesPhase()
        {
            FilterCollection computer = new Scope(new MemoryStream(), Phase.Computer, true).CreateFilterSet("Branch").Filters;

            Assert.Equal(new[] { Model.ClientName, Model.WorkerGroup }, _filters.AvailableFilters);
            Assert.Equal(new[] { Model.WorkerGroup }, computer.AvailableFilters);
        }

        [Fact]
        public void Add_BuildsTheNamedTypeFromItsParameters_RemoveAndCopyFromChangeOnlyTheirCollection()
        {
            FilterNode pcs = _filters.Add("pcs", "CLIENTname", new OptionalStringParameters { FilterValue = "PC*" });
            FilterNode group = _filters.Add(new ServerGroupFilter(new TransactionalPropertyBag(), new OptionalStringParameters { FilterValue = "WG1" }) { Name = "wg" });
            FilterCollection copy = new Scope(new MemoryStream(), Phase.User, true).CreateFilterSet("Copy").Filters;
            copy.Add("old", "WorkerGroup", null);

            copy.CopyFrom(_filters);
            copy.First().Filter.Name = "renamed";
            _filters.Remove(group);

            Assert.Equal(new object[] { typeof(ClientNameFilter), "pcs", "PC*", Model.ClientName }, new object[] { pcs.Filter.GetType(), pcs.Filter.Name, ((ClientNameFilter)pcs.Filter).FilterValue, pcs.Attribute });
            Assert.Same(Model.WorkerGroup, group.Attribute);
            Assert.Equal(new[] { "pcs" }, _filters.Select(n => n.Filter.Name));
            Assert.Equal(new[] { "renamed", "wg" }, copy.Select(n => n.Filter.Name));
            Assert.Equal("WG1", ((ServerGroupFilter)copy.Last().Filter).FilterValue);
        }

        [Fact]
        public void FilterEdit_CommitsIntoTheFilterOrThrowsItsValidationErrorAndLeavesItAsItWas()
        {
            FilterNode node = _filters.Add("PC 01", "ClientName", new OptionalStringParameters());
            FilterNode failing = node.BeginEdit();
            failing.Filter.Comment = "note";
            FilterNode renaming = node.BeginEdit();
            renaming.Filter.Name = "PC01";

            Assert.Equal("The client name contains characters that are not allowed.", Assert.Throws<InvalidOperationException>(() => failing.Commit()).Message);
            Assert.Equal(new[] { "PC 01", string.Empty }, new[] { node.Filter.Name, node.Filter.Comment });
            renaming.Commit();
            Assert.Equal(new[] { "PC01", "PC01" }, new[] { node.Filter.Name, ((ClientNameFilter)node.Filter).FilterValue });
        }
    }
}
