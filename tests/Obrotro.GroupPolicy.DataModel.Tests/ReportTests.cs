using Obrotro.GroupPolicy.DataModel.ContainerData;
using Unity;
using Xunit;

namespace Obrotro.GroupPolicy.DataModel.Tests
{
    public class ReportTests
    {
        private const string ComException = "The server {0} could not be reached. Verify that the server name is valid and that it runs version 6.5.5 or later of the farm server.";

        [Fact]
        public void GpoReport_TakesSubgroupsIntoTheirGroupAndTranslatesTokensNamesAndEnumValues()
        {
            IUnityContainer container = Model.Create();
            container.RegisterInstance(ExtensionAssemblies.Assemblies);
            container.RegisterInstance<IExtensionResources>(new ExtensionResources(ExtensionAssemblies.Assemblies));
            const string report = "<Report><TopGroup name=\"gpo\">" +
                "<Group level=\"2\" name=\"ctxgroup_00_4272616e6368\"><SettingsInHtmlFormat><GPMCTable>" +
                "<tr><td>#(Setting: Obrotro:GroupPolicy:DataModel:Tests:IcaKeepAlive__IcaKeepAlive)</td><td>1</td></tr></GPMCTable></SettingsInHtmlFormat></Group>" +
                "<Group level=\"2\" name=\"ctxgroup_00_4272616e6368/ctxgroup_01_436c69656e744e616d65\"><SettingsInHtmlFormat><GPMCTable>" +
                "<tr><td>#(Filter: Allow)</td><td>#(Obrotro.CMI.PSE: ComException)</td><td>#(Nowhere: Key)</td><td>#(Model: ReportHeader)</td><td>#(Obrotro.GroupPolicy.Schema: allowed)</td><td>#(Obrotro.GroupPolicy.Schema: AllowedLabel)</td></tr></GPMCTable></SettingsInHtmlFormat></Group>" +
                "</TopGroup></Report>";

            string translated = new CGPReportTranslator().TranslateGpoReport(report);

            Assert.Equal("<Report><TopGroup name=\"Group Policy\">" +
                "<Group level=\"2\" name=\"Branch\"><SettingsInHtmlFormat><GPMCTable>" +
                "<tr><td>Keep-alive timeout</td><td>Allowed</td></tr>" +
                "<tr><td>Allow</td><td>" + ComException + "</td><td>Key</td><td>Group Policy</td><td>Allowed</td><td>Allow (&amp;A)</td></tr></GPMCTable></SettingsInHtmlFormat></Group>" +
                "</TopGroup></Report>", translated);
        }

        [Fact]
        public void RsopHtmlReport_SplitsCellsOfSeveralFiltersDecodesGroupNamesAndDropsScripts()
        {
            const string report = "<html><head><script>run()</script><title>RSoP</title></head><body><h2>ctxgroup_00_4272616e6368</h2><table>" +
                "<tr><td>#(Filter: ClientNameReportingAllow , PC*)#(Filter: ClientNameReportingAllow , LAB\\,1) (user)</td><td>#(Filter: Allow)</td></tr></table></body></html>";

            string translated = CGPReportTranslator.TranslateRsopHtmlReport(report);

            Assert.Equal("<html><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><head><title>RSoP</title></head><body><h2>Branch</h2><table>" +
                "<tr><td>Applies when the client name matches PC* (user)</td><td>Allow</td></tr>" +
                "<tr><td>Applies when the client name matches LAB,1 (user)</td><td>Allow</td></tr></table></body></html>", translated);
        }
    }
}
