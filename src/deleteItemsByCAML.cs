/*
 * Defines a custom workflow activity that deletes every item of one list matched by a CAML query.
 * The workflow binds __Context, ListTitle and VarCAML through dependency properties. Execute
 * parses ListTitle as a GUID to find the list, queries only the ID field and deletes the results
 * from last to first. Unsafe updates on the web are switched on for the deletion and restored in a
 * finally block. Any exception is written to the workflow history, and the activity returns
 * Faulting.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;


namespace DorneVik
{
    public class deleteItemsByCAML : Activity
    {

        /// <summary>
        /// Backing store for __Context. Execute reads Site, Web and WorkflowInstanceId from it, so
        /// it must be bound before the activity runs.
        /// </summary>
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(deleteItemsByCAML));


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Context")]
        [Browsable(true)]
        public WorkflowContext __Context
        {
            get
            {
                return ((WorkflowContext)(base.GetValue(deleteItemsByCAML.__ContextProperty)));
            }
            set
            {
                base.SetValue(deleteItemsByCAML.__ContextProperty, value);
            }
        }


        /// <summary>
        /// Execute passes ListTitle to new Guid, so it must hold the list's ID as a GUID string.
        /// Any other text throws, is caught and makes the activity fault.
        /// </summary>
        public static DependencyProperty ListTitleProperty = DependencyProperty.Register("ListTitle", typeof(string), typeof(deleteItemsByCAML));

        [Description("List Title")]
        [Category("WeldaLix")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public string ListTitle
        {
            get
            {
                return ((string)(base.GetValue(deleteItemsByCAML.ListTitleProperty)));
            }
            set
            {
                base.SetValue(deleteItemsByCAML.ListTitleProperty, value);
            }
        }


        /// <summary>
        /// Holds the CAML text that becomes SPQuery.Query and selects which items are deleted.
        /// </summary>
        public static DependencyProperty VarCAMLProperty = DependencyProperty.Register("VarCAML", typeof(string), typeof(deleteItemsByCAML));

        /// <summary>
        /// CAML variable
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("WeldaLix")]
        [Browsable(true)]
        [Description("CAML variable")]
        public string VarCAML
        {
            get
            {
                return ((string)(base.GetValue(deleteItemsByCAML.VarCAMLProperty)));
            }
            set
            {
                base.SetValue(deleteItemsByCAML.VarCAMLProperty, value);
            }
        }


        public static void WriteDebugInfoToHistoryLog(SPWeb web, Guid workflow, string description)
        {
        }

        public static void WriteInfoToHistoryLog(SPWeb web, Guid workflow, string description)
        {
            // A zero TimeSpan is passed as the history event's duration.
            TimeSpan ts = new TimeSpan();

            // The history entry is written inside RunWithElevatedPrivileges, using the web passed
            // in and that web's current user as the entry's user.
            SPSecurity.RunWithElevatedPrivileges
            (
                delegate()
                {
                    SPWorkflow.CreateHistoryEvent(web, workflow, (int)SPWorkflowHistoryEventType.None, web.CurrentUser, ts, "deleteItemsByCAML", description, string.Empty);
                }
            );
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="executionContext"></param>
        /// <returns></returns>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            SPSite site = null;
            SPWeb web = null;

            site = this.__Context.Site;

            web = this.__Context.Web;

            WriteDebugInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "Site.ServerRelativeUrl=" + site.ServerRelativeUrl);
            WriteDebugInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "Web.ServerRelativeUrl=" + web.ServerRelativeUrl);

            WriteDebugInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "ListTitle=" + this.ListTitle);

            WriteDebugInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "VarCAML=" + this.VarCAML);

            SPList list = null;

            SPListItemCollection listItemCollection = null;

            SPQuery query = new SPQuery();

            // Captured before the try so the finally block has a value to compare with even if the
            // list lookup throws.
            bool allowUnsafeUpdates = web.AllowUnsafeUpdates;

            try
            {
                list = web.Lists[new Guid(ListTitle)];

                // Returning here still runs the finally block, which leaves AllowUnsafeUpdates
                // unchanged because it has not been touched yet.
                if (list == null)
                {
                    WriteInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "list title(" + this.ListTitle + ") is invalid");

                    return ActivityExecutionStatus.Faulting;
                }

                allowUnsafeUpdates = web.AllowUnsafeUpdates;

                if (!allowUnsafeUpdates)
                {
                    web.AllowUnsafeUpdates = true;
                }

                query.Query = this.VarCAML;

                query.RowLimit = 0;

                // Only the ID field is fetched, because deletion needs no other columns.
                query.ViewFields = "<FieldRef Name='ID' />";

                listItemCollection = list.GetItems(query);

                WriteDebugInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "objSPListItemCollection.Count=" + listItemCollection.Count.ToString());

                // Deleting by index removes the item from the collection and shifts later ones
                // down, so the loop runs from the end. With Count 3 it deletes index 2, then 1,
                // then 0, and every index stays valid.
                for (int i = listItemCollection.Count - 1; (i > -1); i--)
                {
                    listItemCollection.Delete(i);
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace go to the history as two info entries, and the
                // activity returns Faulting instead of rethrowing.
                WriteInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "ex.Message=" + ex.Message);

                WriteInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "ex.StackTrace=" + ex.StackTrace);

                return ActivityExecutionStatus.Faulting;
            }
            finally
            {
                // Runs after the early return, the catch and normal completion alike, and resets
                // AllowUnsafeUpdates only if this method changed it.
                if (allowUnsafeUpdates != web.AllowUnsafeUpdates)
                {
                    web.AllowUnsafeUpdates = allowUnsafeUpdates;
                }
            }

            WriteDebugInfoToHistoryLog(this.__Context.Web, this.__Context.WorkflowInstanceId, "activity completed.");

            // Closed tells the runtime the activity finished synchronously.
            return ActivityExecutionStatus.Closed;
        }
    }
}
