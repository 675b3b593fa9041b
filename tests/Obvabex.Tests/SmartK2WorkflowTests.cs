/*
 * Runs the SmartK2 service objects end to end through the broker host. Each test gets its own
 * temporary folder holding a copy of the example processes.xml, and K2_STANDIN_HOME names that
 * folder. Run turns name=value strings into the parameter dictionary for one object method and
 * returns the rows. Start and Serial build on Run to create an instance and to find a user's
 * serial number for it. The tests then walk instances through starting, moving between activities,
 * data updates, worklist item handling, actions and worklist filtering.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using ServiceHost;
using Xunit;

namespace Obvabex.Tests
{
    /// <summary>The SmartK2 workflow jobs through the broker, over the example process in a fresh K2 stand-in folder.</summary>
    public class SmartK2WorkflowTests : IDisposable
    {
        /// <summary>
        /// Passed to Run as an argument, this fills the ProcessFullName parameter. The part after
        /// the backslash is what ProcessName=ExpenseClaim matches in the management worklist test.
        /// </summary>
        private const string Process = @"ProcessFullName=Obvabex\ExpenseClaim";
        private readonly string _home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// The field initialiser creates the host before the constructor sets K2_STANDIN_HOME.
        /// DescribeSchema is only called once the variable points at the copied folder.
        /// </summary>
        private readonly BrokerHost _host = SmartK2ServiceTests.Host();

        public SmartK2WorkflowTests()
        {
            string dir = Path.GetDirectoryName(typeof(SmartK2WorkflowTests).Assembly.Location);
            string example = Path.Combine("examples", "ServiceHost", "K2Home", "processes.xml");
            // Walks up from the test assembly folder until an ancestor holds the examples tree. If
            // none does, GetDirectoryName eventually returns null and Path.Combine throws, so the
            // test setup fails.
            while (!File.Exists(Path.Combine(dir, example)))
                dir = Path.GetDirectoryName(dir);
            Directory.CreateDirectory(_home);
            File.Copy(Path.Combine(dir, example), Path.Combine(_home, "processes.xml"));
            Environment.SetEnvironmentVariable("K2_STANDIN_HOME", _home);
            Assert.True(_host.DescribeSchema());
        }

        public void Dispose()
        {
            // Clears the variable first; the recursive delete then removes the copied
            // processes.xml and anything else written into the folder.
            Environment.SetEnvironmentVariable("K2_STANDIN_HOME", null);
            Directory.Delete(_home, true);
        }

        private DataRow[] Run(string objectMethod, params string[] values)
        {
            // Each value is split at its first '=' only, so JSON after the name stays intact, and
            // "ProcessVariablesJson=" gives an empty string. Passing the same name twice makes
            // ToDictionary throw.
            DataTable table = _host.Execute(objectMethod, values.Select(v => v.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]));
            Assert.NotNull(table);
            return table.Rows.Cast<DataRow>().ToArray();
        }

        private string Start(string folio, string json = "")
        {
            // Start returns ProcessInstanceID as a string, while worklist rows return it as an
            // int. That is why the tests int.Parse it before comparing.
            DataRow row = Run("Workflow.Start", Process, "Synchronous=true", "ProcessVariablesJson=" + json, "Folio=" + folio).Single();
            Assert.Equal(true, row["Success"]);
            return (string)row["ProcessInstanceID"];
        }

        private string Serial(string user, string id)
        {
            // Single requires exactly one item for that user and instance. The serial has the form
            // id_1, so instance 1 gives 1_1.
            return (string)Run("UserWorklist.GetItems", "UserName=" + user, "ProcessInstanceID=" + id).Single()["SerialNumber"];
        }

        [Fact]
        public void StartAndStartAsGiveNewInstancesAndAnUnknownProcessFails()
        {
            string first = Start("F1", "{\"Amount\":\"10\"}");
            DataRow asJane = Run("Workflow.StartAs", Process, "Synchronous=false", "OriginatorFQN=jane").Single();
            Assert.Equal(true, asJane["Success"]);
            // Instance ids go up by one for each start, so if F1 got 1, the StartAs instance gets
            // 2.
            Assert.Equal((int.Parse(first) + 1).ToString(), asJane["ProcessInstanceID"]);
            // An unknown process returns a row with Success false instead of throwing an
            // exception.
            Assert.Equal(false, Run("Workflow.Start", @"ProcessFullName=Obvabex\Missing", "Synchronous=true").Single()["Success"]);
        }

        [Fact]
        public void GoToActivityMovesBySystemOrDisplayName()
        {
            string id = Start("F1");
            // By default ActivityName is read as the system name, so Payment moves the item onto
            // admin's list. Manager Approval below needs ActivityNameIsSystem=false to be matched
            // by display name, and it puts the item back with jane.
            Assert.Equal(true, Run("Workflow.GoToActivity", "ProcessInstanceID=" + id, "ActivityName=Payment").Single()["Success"]);
            Assert.Equal("Payment", Run("UserWorklist.GetItems", "UserName=admin").Single()["ActivityName"]);
            Assert.Equal(true, Run("Workflow.GoToActivity", "ProcessInstanceID=" + id, "ActivityName=Manager Approval", "ActivityNameIsSystem=false").Single()["Success"]);
            Assert.Equal("jane", Run("ManagementWorklist.GetItems").Single()["AllocatedUser"]);
            Assert.Equal(false, Run("Workflow.GoToActivity", "ProcessInstanceID=" + id, "ActivityName=Nowhere").Single()["Success"]);
        }

        [Fact]
        public void WorkflowDataReadShowsTheUpdate()
        {
            string id = Start("F1", "{\"Amount\":\"10\"}");
            // Update merges the values: Amount is kept, Decision is added and the Folio is
            // replaced, as the read below shows.
            Assert.Equal("Success", Run("WorkflowData.Update", "ProcessInstanceID=" + id, "ProcessVariablesJson={\"Decision\":\"Approved\"}", "Folio=F2").Single()["Result"]);
            DataRow read = Run("WorkflowData.Read", "ProcessInstanceID=" + id).Single();
            Assert.Equal("{\"Amount\":\"10\",\"Decision\":\"Approved\"}", read["ProcessVariablesJson"]);
            Assert.Equal("F2", read["Folio"]);
            // An unknown data field returns a message in Result instead of an error.
            Assert.Equal("Data field 'Colour' does not exist.", Run("WorkflowData.Update", "ProcessInstanceID=" + id, "ProcessVariablesJson={\"Colour\":\"red\"}").Single()["Result"]);
            DataRow missing = Run("WorkflowData.Read", "ProcessInstanceID=99").Single();
            // A missing instance still returns one row, with an empty Folio and the message in
            // Result.
            Assert.Equal(new object[] { "", "Process instance 99 was not found." }, new[] { missing["Folio"], missing["Result"] });
        }

        [Fact]
        public void WorklistItemOpensReleasesAndReachesDelegateAndRedirectUsers()
        {
            string id = Start("F1");
            string sn = Serial("jane", id);
            DataRow open = Run("WorklistItem.Open", "UserName=jane", "SerialNumber=" + sn).Single();
            // Opening with the default allocation sets Status to Open and allocates the item to
            // jane. Data is the form address carrying the serial number, and ViewFlow is the
            // address carrying the instance id.
            Assert.Equal(new object[] { "Open", "ManagerApproval", "F1", "jane", int.Parse(id), "http://localhost/Runtime/Form/ClaimApproval/?SN=" + sn, "http://localhost/Workflow/ViewFlow.aspx?ProcessID=" + id },
                new[] { open["Status"], open["ActivityName"], open["Folio"], open["AllocatedUser"], open["ProcessInstanceID"], open["Data"], open["ViewFlow"] });
            // StartDate comes back as a string, so it is parsed and checked to fall within the
            // last minute.
            Assert.True(DateTime.Parse((string)open["StartDate"]) > DateTime.Now.AddMinutes(-1));

            Assert.Equal("Success", Run("WorklistItem.Release", "UserName=jane", "SerialNumber=" + sn).Single()["Result"]);
            // Allocate=false opens the item without taking it, so after the release it is still
            // Available.
            Assert.Equal("Available", Run("WorklistItem.Open", "UserName=jane", "SerialNumber=" + sn, "Allocate=false").Single()["Status"]);
            Assert.Equal("Success", Run("WorklistItem.Delegate", "UserName=jane", "ToUserName=bob", "SerialNumber=" + sn).Single()["Result"]);
            Assert.Equal(sn, Serial("bob", id));
            Assert.Equal("Success", Run("WorklistItem.Redirect", "UserName=jane", "ToUserName=admin", "SerialNumber=" + sn).Single()["Result"]);
            Assert.Equal(sn, Serial("admin", id));
            // After the delegate to bob and the redirect to admin, the item no longer appears on
            // jane's list.
            Assert.Empty(Run("UserWorklist.GetItems", "UserName=jane"));
            Assert.Equal("Worklist item '9_9' was not found.", Run("WorklistItem.Release", "UserName=admin", "SerialNumber=9_9").Single()["Result"]);
            Assert.Equal("Worklist item '9_9' was not found.", Run("WorklistItem.Open", "UserName=admin", "SerialNumber=9_9").Single()["Result"]);
        }

        [Fact]
        public void ActionsMoveTheProcessOnAndFinishStepCompletesIt()
        {
            string id = Start("F1");
            string sn = Serial("jane", id);
            // The actions come back in the order Approve, then Reject.
            Assert.Equal(new[] { "Approve", "Reject" }, Run("WorklistItemAction.List", "UserName=jane", "SerialNumber=" + sn).Select(r => r["Action"]));
            Assert.Equal("Worklist item '9_9' was not found.", Run("WorklistItemAction.List", "UserName=jane", "SerialNumber=9_9").Single()["Result"]);
            Assert.Equal("Action 'Pay' is not available on worklist item " + sn + ".",
                Run("WorklistItemAction.Execute", "UserName=jane", "SerialNumber=" + sn, "Action=Pay", "ProcessSync=true").Single()["Result"]);
            // Approving moves the instance on to Payment, which lands on admin's list. That is why
            // the next lookup is for admin's serial.
            Assert.Equal("Success", Run("WorklistItemAction.Execute", "UserName=jane", "SerialNumber=" + sn, "Action=Approve", "ProcessSync=true").Single()["Result"]);

            string payment = Serial("admin", id);
            // FinishStep takes no UserName. It writes Decision and completes the step, after which
            // no item is left on the management worklist.
            Assert.Equal("Success", Run("WorklistItemAction.FinishStep", "SerialNumber=" + payment, "VariableName=Decision", "VariableValue=Paid").Single()["Result"]);
            Assert.Empty(Run("ManagementWorklist.GetItems"));
            Assert.Equal("{\"Amount\":\"0\",\"Decision\":\"Paid\"}", Run("WorkflowData.Read", "ProcessInstanceID=" + id).Single()["ProcessVariablesJson"]);
        }

        [Fact]
        public void UserWorklistFiltersAndLinksItems()
        {
            string first = Start("F1"), second = Start("F2");
            // Both instances wait at Manager Approval for jane, so without filters she sees two
            // items.
            Assert.Equal(2, Run("UserWorklist.GetItems", "UserName=jane").Length);
            DataRow item = Run("UserWorklist.GetItems", "UserName=jane", "Folio=F2", "ActivityDisplayName=Manager Approval", "Priority=1", "Status=Available").Single();
            Assert.Equal(int.Parse(second), item["ProcessInstanceID"]);
            // Link wraps the Data address in hyperlink and link elements.
            Assert.Equal("<hyperlink><link>" + item["Data"] + "</link></hyperlink>", item["Link"]);
            Assert.Equal(first + "_1", Serial("jane", first));
            // An unknown Status value yields one row whose SerialNumber is DBNull, not an empty
            // result.
            Assert.Equal(DBNull.Value, Run("UserWorklist.GetItems", "UserName=jane", "Status=Bogus").Single()["SerialNumber"]);
        }

        [Fact]
        public void ManagementWorklistAppliesItsFilters()
        {
            string first = Start("F1"), second = Start("F2");
            // Only the first instance's item is opened, so Status=Open picks that one out below.
            Run("WorklistItem.Open", "UserName=jane", "SerialNumber=" + Serial("jane", first));
            // ProcessFullName and ActivityName together still match both items.
            Assert.Equal(2, Run("ManagementWorklist.GetItems", Process, "ActivityName=ManagerApproval").Length);
            Assert.Equal(int.Parse(first), Run("ManagementWorklist.GetItems", "Status=Open").Single()["ProcessInstanceID"]);
            Assert.Equal(int.Parse(second), Run("ManagementWorklist.GetItems", "Folio=F2", "ProcessName=ExpenseClaim").Single()["ProcessInstanceID"]);
            Assert.Empty(Run("ManagementWorklist.GetItems", "ActivityName=Payment"));
            Assert.Empty(Run("ManagementWorklist.GetItems", @"ProcessFullName=Obvabex\Other"));
        }
    }
}
