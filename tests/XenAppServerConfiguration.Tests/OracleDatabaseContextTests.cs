using System;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;
using Xunit;

namespace XenAppServerConfiguration.Tests
{
    /// <summary>
    /// The Oracle datastore the wizard's Oracle connection provider configures.
    /// </summary>
    public class OracleDatabaseContextTests
    {
        [Fact]
        public void Dsn_NamesTheDriverServiceAndUserAndNeedsTheUser()
        {
            var container = new UnityContainer();
            // The context takes the container; NullLogger keeps log output out of the test.
            container.RegisterInstance<ILogger>(NullLogger.Instance);
            var context = new OracleDatabaseContext(container) { DriverName = "Oracle in OraHome92", TnsServiceName = "FARM" };

            // A DSN without a user id is refused.
            Assert.Throws<InvalidOperationException>(() => context.CreateDsnContent());
            context.UserId = "ima";
            string dsn = context.CreateDsnContent();

            // DSN lines are CRLF-separated; DBQ carries the TNS service name.
            Assert.Contains("\r\nDRIVER=Oracle in OraHome92\r\nDBQ=FARM\r\nUID=ima\r\n", dsn);
            Assert.Equal("ImaOracle.dll", context.ImaDatabaseDriverName);
            Assert.False(context.IsDbmsOwnedByObrotro);
        }
    }
}
