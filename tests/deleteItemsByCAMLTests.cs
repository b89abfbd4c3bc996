using System;
using System.IO;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Xml.Linq;
using DorneVik.Features.deleteItemsByCAML;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;
using Xunit;

namespace DorneVik.Tests
{
    public class deleteItemsByCAMLTests
    {
        private const string DoneQuery = "<Where><Eq><FieldRef Name='Status'/><Value Type='Text'>Done</Value></Eq></Where>";

        private readonly SPWeb web = new SPWeb { CurrentUser = new SPUser() };
        private readonly SPList list = new SPList();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from these three items
        /// and sees no other test's deletions.
        /// </summary>
        public deleteItemsByCAMLTests()
        {
            web.Lists.Add(list);
            foreach (string status in new string[] { "Done", "Open", "Done" })
            {
                list.Items.Add(new SPListItem { { "Status", status } });
            }
        }

        // Runs the action as the host does; a null listTitle stands for the list's own id.
        private ActivityExecutionStatus Run(string listTitle, string caml)
        {
            DorneVik.deleteItemsByCAML action = new DorneVik.deleteItemsByCAML();
            action.__Context = new WorkflowContext { Site = new SPSite(), Web = web, WorkflowInstanceId = Guid.NewGuid() };
            action.ListTitle = listTitle ?? list.ID.ToString();
            action.VarCAML = caml;
            return new ActivityExecutionContext().ExecuteActivity(action);
        }

        [Fact]
        public void DeletesTheMatchedItems()
        {
            // DoneQuery's Eq matches both Done items, so only Open should remain, and
            // AllowUnsafeUpdates should end false as it began.
            Assert.Equal(ActivityExecutionStatus.Closed, Run(null, DoneQuery));
            Assert.Equal(new string[] { "Open" }, list.Items.Select(item => item["Status"]));
            Assert.False(web.AllowUnsafeUpdates);
        }

        [Theory]
        [InlineData("00000000-0000-0000-0000-000000000001", DoneQuery, false)]
        [InlineData("Tasks", DoneQuery, true)]
        [InlineData(null, "<Where><Eq><FieldRef Name='Status'/></Where>", false)]
        public void FaultsAndKeepsEveryItem(string listTitle, string caml, bool allowUnsafeUpdates)
        {
            web.AllowUnsafeUpdates = allowUnsafeUpdates;
            Assert.Equal(ActivityExecutionStatus.Faulting, Run(listTitle, caml));
            Assert.Equal(3, list.Items.Count);
            Assert.Equal(allowUnsafeUpdates, web.AllowUnsafeUpdates);
        }

        [Fact]
        public void ActivatingTwiceAuthorizesTheNamespaceOnce()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<configuration><System.Workflow.ComponentModel.WorkflowCompiler><authorizedTypes /></System.Workflow.ComponentModel.WorkflowCompiler></configuration>");
            // ContentService is static, so this path stays set for later tests in the same
            // process.
            SPWebService.ContentService.WebConfigPath = path;

            deleteItemsByCAMLEventReceiver receiver = new deleteItemsByCAMLEventReceiver();
            receiver.FeatureActivated(new SPFeatureReceiverProperties());
            receiver.FeatureActivated(new SPFeatureReceiverProperties());

            // Single fails the test unless the two activations left exactly one authorizedType.
            XElement authorizedType = XDocument.Load(path).Descendants("authorizedType").Single();
            File.Delete(path);
            Assert.Equal(typeof(DorneVik.deleteItemsByCAML).Assembly.FullName, (string)authorizedType.Attribute("Assembly"));
            Assert.Equal("DorneVik", (string)authorizedType.Attribute("Namespace"));
        }
    }
}
