/*
 * Tests the service's log database configuration: SetDatabaseConfiguration refuses connect text
 * that already names credentials, appends Native credentials itself, needs an Integrated account
 * that can log on, and stays bound to the first farm it accepts. VerifyAndCreateConnectString,
 * LogSourceObject.TestConnection and a log object's property-list schema check are tested beside
 * it. The configuration lives in static fields, so tests that bind or read it first construct a
 * LogDatabaseConfiguration, some only for that side effect.
 */
using SolreLor;
using Xunit;

// The service keeps its configuration in static fields: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolreLor.Tests
{
    public class ConfigurationTests
    {
        private const string Farm = "TestFarm";

        /// <summary>
        /// Each text carries its own account or security setting, found whatever its case and with
        /// spaces around it.
        /// </summary>
        [Theory]
        [InlineData("Data Source=db;User ID=sa")]
        [InlineData("Data Source=db; password=secret")]
        [InlineData(" integrated security=SSPI;Data Source=db")]
        public void SetDatabaseConfiguration_RefusesConnectTextHoldingCredentials(string connectText)
        {
            LogDatabaseConfiguration configuration = new LogDatabaseConfiguration();

            // The credentials travel as separate arguments, so the connect text must not repeat
            // them.
            Assert.Equal(LogResult.InvalidConnectionString, configuration.SetDatabaseConfiguration(
                Farm, 1, LogDatabaseType.SQLServer, LogAuthenticationMode.Native, "farmlog", "pw", connectText));
            Assert.False(configuration.IsDatabaseConfigured());
            // The refused call bound no farm: a corrected call may name another.
            Assert.Equal(LogResult.Success, configuration.SetDatabaseConfiguration(
                "OtherFarm", 1, LogDatabaseType.SQLServer, LogAuthenticationMode.Native, "farmlog", "pw", "Data Source=db"));
        }

        [Fact]
        public void SetDatabaseConfiguration_Native_AddsQuotedCredentialsToConnectText()
        {
            LogDatabaseConfiguration configuration = new LogDatabaseConfiguration();

            Assert.Equal(LogResult.Success, configuration.SetDatabaseConfiguration(
                Farm, 1, LogDatabaseType.SQLServer, LogAuthenticationMode.Native, "farmlog", "a;b", "Data Source=db;Initial Catalog=Log"));
            Assert.True(configuration.IsDatabaseConfigured());
            // Worked case: "Data Source=db;Initial Catalog=Log" gets ";User
            // ID=farmlog;Password=\"a;b\";" appended. The password is in double quotes so its
            // semicolon stays inside the value. GetConnectString is static and reads what the call
            // stored.
            Assert.Equal("Data Source=db;Initial Catalog=Log;User ID=farmlog;Password=\"a;b\";", LogDatabaseConfiguration.GetConnectString());
        }

        [Fact]
        public void SetDatabaseConfiguration_Integrated_NeedsAnAccountThatLogsOn()
        {
            LogDatabaseConfiguration configuration = new LogDatabaseConfiguration();

            // An Integrated call with an empty account and password fails as
            // InvalidConnectionParameter, a different result from the logon failure below.
            Assert.Equal(LogResult.InvalidConnectionParameter, configuration.SetDatabaseConfiguration(
                Farm, 1, LogDatabaseType.SQLServer, LogAuthenticationMode.Integrated, "", "", "Data Source=db"));
            // No Windows logon on this machine: the account check fails and nothing is stored.
            Assert.Equal(LogResult.ImpersonateUserFailed, configuration.SetDatabaseConfiguration(
                Farm, 1, LogDatabaseType.SQLServer, LogAuthenticationMode.Integrated, @"DOMAIN\farmlog", "pw", "Data Source=db"));
            Assert.False(configuration.IsDatabaseConfigured());
            // The service's test of the configured connection (its reconnect) tries no connection then.
            Assert.Equal(LogResult.InvalidConfiguration, LogDatabaseConfiguration.TestConfiguredConnection());
        }

        [Fact]
        public void ConnectString_Integrated_PrefixDependsOnDatabaseType()
        {
            string oracleText = "Data Source=orcl";
            string sqlText = "Data Source=db";

            // The static helper rewrites the text through ref. For Integrated it adds no user or
            // password, puts the integrated-security key first with a value that depends on the
            // database type, and ends the text with a semicolon.
            Assert.Equal(LogResult.Success, LogDatabaseConfiguration.VerifyAndCreateConnectString(
                LogDatabaseType.Oracle, LogAuthenticationMode.Integrated, "farmlog", "pw", ref oracleText));
            Assert.Equal(LogResult.Success, LogDatabaseConfiguration.VerifyAndCreateConnectString(
                LogDatabaseType.SQLServer, LogAuthenticationMode.Integrated, "farmlog", "pw", ref sqlText));

            Assert.Equal("Integrated Security=True;Data Source=orcl;", oracleText);
            Assert.Equal("Integrated Security=SSPI;Data Source=db;", sqlText);
        }

        [Fact]
        public void SetDatabaseConfiguration_SecondFarm_IsRefused()
        {
            LogDatabaseConfiguration configuration = new LogDatabaseConfiguration();
            Assert.Equal(LogResult.Success, configuration.SetDatabaseConfiguration(
                Farm, 1, LogDatabaseType.SQLServer, LogAuthenticationMode.Native, "farmlog", "pw", "Data Source=db"));

            // Once Farm is bound, another farm name gives InvalidConfiguration, even with settings
            // that succeeded a moment before.
            Assert.Equal(LogResult.InvalidConfiguration, configuration.SetDatabaseConfiguration(
                "OtherFarm", 1, LogDatabaseType.SQLServer, LogAuthenticationMode.Native, "farmlog", "pw", "Data Source=db"));
        }

        [Fact]
        public void TestConnection_NoServer_ReportsOpenConnectionFailedWithProviderText()
        {
            // Constructed only for its effect on the static configuration; the object is not kept.
            new LogDatabaseConfiguration();
            LogSourceObject logSource = new LogSourceObject();
            Assert.Equal(LogResult.Success, logSource.Init("CfgLog_", ""));
            string error = "";

            // Port 1 of this machine: nothing listens there.
            LogResult result = logSource.TestConnection(Farm, LogDatabaseType.SQLServer, LogAuthenticationMode.Native,
                "farmlog", "pw", "Data Source=localhost,1;Connect Timeout=3", ref error);

            // The provider's refusal comes back as OpenConnectionFailed with its message in error.
            // The Connect Timeout=3 in the text keeps the wait short.
            Assert.Equal(LogResult.OpenConnectionFailed, result);
            Assert.NotEqual("", error);
        }

        [Fact]
        public void TestConnection_MalformedConnectText_ReportsInvalidConnectionString()
        {
            new LogDatabaseConfiguration();
            LogSourceObject logSource = new LogSourceObject();
            string error = "";

            LogResult result = logSource.TestConnection(Farm, LogDatabaseType.SQLServer, LogAuthenticationMode.Native,
                "farmlog", "pw", "Data Source", ref error);

            // A "Data Source" with no "=" cannot be parsed, so the result is
            // InvalidConnectionString, not OpenConnectionFailed, and error is still filled. No
            // Init call is needed for this.
            Assert.Equal(LogResult.InvalidConnectionString, result);
            Assert.NotEqual("", error);
        }

        [Fact]
        public void LogObject_PropertyListMustFollowTheSchema()
        {
            new LogDatabaseConfiguration();
            LogSourceObject logSource = new LogSourceObject();
            Assert.Equal(LogResult.Success, logSource.Init("CfgLog_", ""));
            LogResult result;
            ILogEntry logEntry = logSource.CreateLogEntry("admin", "S-1-5-21-1", "console", "S-1-5-21", out result);
            // The entry and the object exist only to reach SetPropertyList; their results are not
            // checked.
            ILogObject logObject = logEntry.CreateLogObject(LogAdminTaskType.Create, 3, "Server01", "{1}", 1201, out result);

            // An unknown child element and a wrong root element both fail. The accepted list has a
            // Version attribute and nests Property, ValueList, Value and ValInteger in that order.
            Assert.Equal(LogResult.XmlValidationFailed, logObject.SetPropertyList("<PropertyList><Unknown /></PropertyList>"));
            Assert.Equal(LogResult.XmlValidationFailed, logObject.SetPropertyList("<Properties />"));
            Assert.Equal(LogResult.Success, logObject.SetPropertyList(
                "<PropertyList Version=\"1\"><Property NameResID=\"7\"><ValueList><Value><ValInteger>3</ValInteger></Value></ValueList></Property></PropertyList>"));
            // An unfinished second argument to Init fails the same XML validation.
            Assert.Equal(LogResult.XmlValidationFailed, logSource.Init("CfgLog_", "<xs:schema"));
        }
    }
}
