// The example does SharePoint's part as host, and no more: it activates the feature against the
// web.config beside it, fills a list from standard input (one item a line, Field=Value;Field=Value),
// runs the action with the CAML query of the first argument and prints what the list keeps.
using System;
using System.IO;
using System.Linq;
using System.Workflow.ComponentModel;
using DorneVik.Features.deleteItemsByCAML;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            SPWebService.ContentService.WebConfigPath = Path.Combine(AppContext.BaseDirectory, "web.config");
            new deleteItemsByCAMLEventReceiver().FeatureActivated(new SPFeatureReceiverProperties());
            Console.WriteLine(File.ReadAllText(SPWebService.ContentService.WebConfigPath));

            SPSite site = new SPSite { ServerRelativeUrl = "/" };
            SPWeb web = new SPWeb { ServerRelativeUrl = "/", CurrentUser = new SPUser() };
            SPList list = new SPList();
            web.Lists.Add(list);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                SPListItem item = new SPListItem();
                foreach (string field in line.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] pair = field.Split('=', 2);
                    item[pair[0]] = pair[1];
                }
                list.Items.Add(item);
            }

            DorneVik.deleteItemsByCAML action = new DorneVik.deleteItemsByCAML();
            action.__Context = new WorkflowContext { Site = site, Web = web, WorkflowInstanceId = Guid.NewGuid() };
            action.VarCAML = args[0];
            action.ListTitle = args.Length > 1 ? args[1] : list.ID.ToString();
            Console.WriteLine("Status: " + new ActivityExecutionContext().ExecuteActivity(action));
            foreach (SPListItem item in list.Items)
            {
                Console.WriteLine(string.Join(";", item.Select(pair => pair.Key + "=" + pair.Value)));
            }
        }
    }
}
