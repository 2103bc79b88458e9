using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Obrotro.GarbeVio.Tools;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Utils;
using Xunit;

namespace XenAppServerConfigurationConsole.Tests
{
    public class ServerConfigurationRuleTests
    {
        [Fact]
        public void SqlDsn_WritesTheKeywordsInOrderWithYesNoFlags()
        {
            var builder = new SqlDsnBuilder
            {
                Driver = "SQL Server",
                Database = "farm",
                UserId = "admin",
                Server = "db01\\FARM",
                TrustedConnection = true
            };

            Assert.Equal("[ODBC]\r\nDRIVER=SQL Server\r\nDATABASE=farm\r\nUID=admin\r\nSERVER=db01\\FARM\r\nTrusted_Connection=Yes\r\n",
                         builder.ToString());
        }

        [Fact]
        public void OracleDsn_NeedsItsRequiredSettingsAndWritesOracleFlags()
        {
            var builder = new OracleDsnBuilder { Driver = "Oracle in OraHome", UserID = "ima" };
            var missing = Assert.Throws<InvalidOperationException>(() => builder.ToString());
            Assert.Contains("TnsServiceName", missing.Message);

            builder.TnsServiceName = "FARM";
            string text = builder.ToString();

            // The CRLFs on both sides make each check match a whole line.
            Assert.Contains("\r\nDBQ=FARM\r\n", text);
            Assert.Contains("\r\nNUM=NLS\r\n", text);
            Assert.Contains("\r\nMTS=T\r\n", text);
            Assert.Contains("\r\nCSR=F\r\n", text);
            Assert.Contains("\r\nDBA=W\r\n", text);
        }

        [Fact]
        public void CredentialBlob_KeepsThePasswordEncryptedForThisMachine()
        {
            var blob = new CredentialBlob("admin", "FARM", "p@ss");

            Assert.Equal("p@ss", blob.GetClearTextPassword);
            Assert.Equal("FARM\\admin", Unprotect(blob.EncryptedFullUserName));
            Assert.Equal("p@ss", Unprotect(blob.EncryptedPassword));
            // An empty domain yields the bare user name, with no backslash.
            Assert.Equal("admin", Unprotect(new CredentialBlob("admin", "", "").EncryptedFullUserName));
        }

        private static string Unprotect(byte[] data)
        {
            // No entropy and machine scope must match how the blob encrypts, or Unprotect throws.
            return Encoding.Unicode.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine));
        }

        [Fact]
        public void Logging_BeginAndEndNestWithTheReturnValue()
        {
            string file = Path.GetTempFileName();
            using (var logger = new FileLogger(file))
            {
                using (var outer = logger.LogFunction<string>("Model", "Outer", (object)"x", 5))
                {
                    string account = "root";
                    // This overload takes the captured variable's name as the argument label,
                    // giving "account = \"root\"" in the Begin line.
                    using (logger.LogFunction("Model", "Inner", () => account))
                    {
                        logger.LogInfo("step {0}", 1);
                    }
                    // Set before Dispose, so the End line carries "= \"done\""; Inner sets nothing
                    // and ends bare.
                    outer.ReturnValue = "done";
                }
            }

            // The logger writes UTF-16, so reading with another encoding breaks the suffix checks.
            string[] lines = File.ReadAllLines(file, Encoding.Unicode);
            // Each nesting level adds three spaces: Outer 1, Inner 4, Info 7.
            Assert.EndsWith(" Begin Model.Outer(\"x\", 5)", lines[0]);
            Assert.EndsWith("    Begin Model.Inner(account = \"root\")", lines[1]);
            Assert.EndsWith("       Info: step 1", lines[2]);
            Assert.EndsWith("    End Model.Inner", lines[3]);
            Assert.EndsWith(" End Model.Outer = \"done\"", lines[4]);
            Assert.Equal(' ', lines[4][11]);
        }

        [Fact]
        public void RunProcess_ReadsMoreOutputThanAPipeHolds()
        {
            // 100000 lines overflow an OS pipe buffer, so this only finishes inside the timeout if
            // output is read while the child still runs.
            ShellResults results = ShellUtil.RunProcess("seq", "100000", null, TimeSpan.FromSeconds(20));

            Assert.Equal(0, results.ExitCode);
            Assert.EndsWith("\n100000\n", results.StdOut);
        }
    }
}
