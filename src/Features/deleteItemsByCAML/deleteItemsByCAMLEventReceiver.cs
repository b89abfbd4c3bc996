/*
 * Registers the workflow activity's namespace as an authorized type in the web.config files
 * managed by the farm's content web service, so that workflows can use the activity. On activation
 * it builds one modification, adds it to the service's collection, saves the service and then
 * applies the collection. The save must come before the apply.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;
using System.Runtime.InteropServices;

namespace DorneVik.Features.deleteItemsByCAML
{
    /// <summary>
    /// This class handles the event raised during feature activation.
    /// </summary>

    [Guid("0cde7e81-cd0f-4fba-b0ff-95b5bd92ef84")]
    public class deleteItemsByCAMLEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWebService contentService = SPWebService.ContentService;
            contentService.WebConfigModifications.Add(GetConfigModification());
            contentService.Update();
            // Applying pushes every stored modification in the collection to the web.config files,
            // not only the one just added.
            contentService.ApplyWebConfigModifications();
        }

        public SPWebConfigModification GetConfigModification()
        {
            String assemblyName = typeof(DorneVik.deleteItemsByCAML).Assembly.FullName;
            String namespaceName = typeof(DorneVik.deleteItemsByCAML).Namespace;

            // The XPath names the exact authorizedType node, so EnsureChildNode adds Value under
            // the authorizedTypes parent only when no matching node exists, and repeated
            // activations add no duplicates.
            String path = String.Format("authorizedType[@Assembly='{0}'][@Namespace='{1}'][@TypeName='*'][@Authorized='True']", assemblyName, namespaceName);

            SPWebConfigModification modification = new SPWebConfigModification(path, @"configuration/System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes");
            // The Owner string tags this modification within the service's shared collection.
            modification.Owner = "DorneVik";
            modification.Sequence = 0;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;

            // TypeName "*" authorizes every type in the activity's namespace, not just this one
            // class.
            modification.Value = Environment.NewLine + String.Format(" <authorizedType Assembly=\"{0}\" Namespace=\"{1}\" TypeName=\"*\" Authorized=\"True\" /> ", assemblyName, namespaceName);

            return modification;
        }
    }

}
