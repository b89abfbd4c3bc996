// Stand-in for SharePoint 2010, the host that runs the action and the feature and that does not
// run on .NET here: a web with lists in memory, CAML queries, workflow history on standard output
// and web.config modifications, with only the members that src/, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Microsoft.SharePoint
{
    public class SPUser
    {
    }

    public class SPSite
    {
        public string ServerRelativeUrl { get; set; }
    }

    public class SPWeb
    {
        public string ServerRelativeUrl { get; set; }
        public bool AllowUnsafeUpdates { get; set; }
        public SPUser CurrentUser { get; set; }
        public SPListCollection Lists { get; } = new SPListCollection();
    }

    public class SPListCollection : List<SPList>
    {
        /// <summary>
        /// The list with that id, or null where the web has none.
        /// </summary>
        public SPList this[Guid id]
        {
            get
            {
                return Find(list => list.ID == id);
            }
        }
    }

    /// <summary>
    /// An item holds its field values by field name.
    /// </summary>
    public class SPListItem : Dictionary<string, string>
    {
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public uint RowLimit { get; set; }
        public string ViewFields { get; set; }
    }

    public class SPList
    {
        public Guid ID { get; } = Guid.NewGuid();
        public List<SPListItem> Items { get; } = new List<SPListItem>();

        /// <summary>
        /// The items that the query's CAML matches, at most RowLimit of them where it is not 0.
        /// Malformed XML or an element this stand-in does not know throws.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            IEnumerable<SPListItem> matches = Items.Where(item => Matches(caml, item));
            if (query.RowLimit > 0)
            {
                matches = matches.Take((int)query.RowLimit);
            }
            return new SPListItemCollection(this, matches);
        }

        private static bool Matches(XElement node, SPListItem item)
        {
            switch (node.Name.LocalName)
            {
                // A query with no Where matches every item.
                case "Query":
                case "And":
                    return node.Elements().All(child => Matches(child, item));
                case "Or":
                    return node.Elements().Any(child => Matches(child, item));
                case "Where":
                    return Matches(node.Elements().Single(), item);
                case "Eq":
                case "Neq":
                case "Lt":
                case "Gt":
                case "Leq":
                case "Geq":
                    break;
                default:
                    throw new NotSupportedException("CAML element " + node.Name + " is not supported");
            }

            string value;
            if (!item.TryGetValue((string)node.Element("FieldRef").Attribute("Name"), out value))
            {
                return false;
            }

            // Numbers are compared as numbers, other values as text.
            string operand = node.Element("Value").Value;
            double number, operandNumber;
            int order = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                && double.TryParse(operand, NumberStyles.Float, CultureInfo.InvariantCulture, out operandNumber)
                ? number.CompareTo(operandNumber)
                : string.CompareOrdinal(value, operand);

            switch (node.Name.LocalName)
            {
                case "Eq":
                    return order == 0;
                case "Neq":
                    return order != 0;
                case "Lt":
                    return order < 0;
                case "Gt":
                    return order > 0;
                case "Leq":
                    return order <= 0;
                default:
                    return order >= 0;
            }
        }
    }

    public class SPListItemCollection : List<SPListItem>
    {
        private readonly SPList list;

        public SPListItemCollection(SPList list, IEnumerable<SPListItem> items) : base(items)
        {
            this.list = list;
        }

        /// <summary>
        /// Deletes the item at that index from the list itself, not only from this result.
        /// </summary>
        public void Delete(int index)
        {
            list.Items.Remove(this[index]);
            RemoveAt(index);
        }
    }

    public static class SPSecurity
    {
        public static void RunWithElevatedPrivileges(Action code)
        {
            code();
        }
    }

    public class SPFeatureReceiverProperties
    {
    }

    public abstract class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
    }
}

namespace Microsoft.SharePoint.Workflow
{
    public enum SPWorkflowHistoryEventType
    {
        None
    }

    public static class SPWorkflow
    {
        /// <summary>
        /// The stand-in's workflow history: one line an event on standard output.
        /// </summary>
        public static void CreateHistoryEvent(SPWeb web, Guid workflowId, int eventId, SPUser user, TimeSpan duration, string outcome, string description, string otherData)
        {
            Console.WriteLine(workflowId + " " + outcome + ": " + description);
        }
    }
}

namespace Microsoft.SharePoint.WorkflowActions
{
    public class WorkflowContext
    {
        public SPSite Site { get; set; }
        public SPWeb Web { get; set; }
        public Guid WorkflowInstanceId { get; set; }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode
        }

        public SPWebConfigModification(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }
    }

    public class SPWebService
    {
        public static SPWebService ContentService { get; } = new SPWebService();

        /// <summary>
        /// The web.config file that ApplyWebConfigModifications writes.
        /// </summary>
        public string WebConfigPath { get; set; } = "web.config";
        public List<SPWebConfigModification> WebConfigModifications { get; } = new List<SPWebConfigModification>();

        // The stand-in keeps the modifications in memory, so there is nothing to save.
        public void Update()
        {
        }

        /// <summary>
        /// Appends each modification's Value under the element at its Path, unless the element
        /// that its Name selects from there is already present.
        /// </summary>
        public void ApplyWebConfigModifications()
        {
            XDocument document = XDocument.Load(WebConfigPath);
            foreach (SPWebConfigModification modification in WebConfigModifications)
            {
                XElement parent = document.XPathSelectElement(modification.Path);
                if (parent.XPathSelectElement(modification.Name) == null)
                {
                    parent.Add(XElement.Parse(modification.Value));
                }
            }
            document.Save(WebConfigPath);
        }
    }
}

// The action imports this namespace but takes nothing from it; a placeholder makes it exist.
namespace Microsoft.SharePoint.Utilities
{
    internal class Placeholder
    {
    }
}
