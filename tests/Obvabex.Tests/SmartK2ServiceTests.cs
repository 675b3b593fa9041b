/*
 * Loads the SmartK2 service assembly from the test output folder into a BrokerHost and checks what
 * it registers and describes: its default settings, its seven service objects in order, the
 * failure on a non-numeric port, and a licensing table with no rows. Host builds the configured
 * broker that the workflow tests also use.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceHost;
using Xunit;

namespace Obvabex.Tests
{
    public class SmartK2ServiceTests
    {
        /// <summary>
        /// GetConfigSection registers the settings with their defaults (localhost and 5252, as the
        /// first test shows), and ApplySetting then overrides the port, authentication mode and
        /// user name. The port is a parameter so that a test can pass one that is not a number.
        /// </summary>
        internal static BrokerHost Host(string port = "5252")
        {
            var host = new BrokerHost(Path.Combine(Path.GetDirectoryName(typeof(SmartK2ServiceTests).Assembly.Location), "Obvabex.Services.SmartK2.dll"));
            host.Broker.GetConfigSection();
            host.ApplySetting("WorkflowServer Port", port);
            host.ApplySetting("AuthenticationMode", "Service");
            host.ApplySetting("UserName", "admin");
            return host;
        }

        [Fact]
        public void RegistersSettingsAndDescribesSevenServiceObjects()
        {
            var host = new BrokerHost(Path.Combine(Path.GetDirectoryName(typeof(SmartK2ServiceTests).Assembly.Location), "Obvabex.Services.SmartK2.dll"));
            host.Broker.GetConfigSection();
            Assert.Equal("localhost", host.Broker.Service.ServiceConfiguration["WorkflowServer Name"]);
            Assert.Equal("5252", host.Broker.Service.ServiceConfiguration["WorkflowServer Port"]);

            Assert.True(host.DescribeSchema());
            Assert.Equal("Obvabex.Service.SmartK2", host.Broker.Service.Name);
            // Assert.Equal on two sequences compares them element by element, so this also fixes
            // the order of the seven display names.
            Assert.Equal(new[] { "LicensingInfo", "Workflow", "WorkflowData", "WorklistItem", "WorklistItemAction", "UserWorklist", "ManagementWorklist" },
                host.Broker.Service.ServiceObjects.Select(so => so.MetaData.DisplayName));
        }

        [Fact]
        public void PortThatIsNotANumberFailsDescribeSchema()
        {
            var host = Host("port");
            Assert.False(host.DescribeSchema());
            Assert.Contains(host.Messages, m => m.StartsWith("Error:"));
        }

        [Fact]
        public void LicensingInfoHasNoRowsWhileNoLicenceIsHeld()
        {
            var host = Host();
            Assert.True(host.DescribeSchema());
            var table = host.Execute("LicensingInfo.GetInfo", new Dictionary<string, string>());
            Assert.NotNull(table);
            Assert.Equal(new[] { "Parameter", "Value" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            // The table keeps its two columns even when it has no rows, so a caller still gets the
            // shape of the result when no licence is held.
            Assert.Empty(table.Rows.Cast<System.Data.DataRow>());
        }
    }
}
