// Stand-in for the .NET workflow runtime (System.Workflow.ComponentModel), the host that runs the
// action and that does not run on .NET here: only what the action and the example call.
using System;
using System.Collections.Generic;

namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus
    {
        Closed,
        Faulting
    }

    public class DependencyProperty
    {
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return new DependencyProperty();
        }
    }

    public class Activity
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty property)
        {
            object value;
            values.TryGetValue(property, out value);
            return value;
        }

        public void SetValue(DependencyProperty property, object value)
        {
            values[property] = value;
        }

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }
    }

    public class ActivityExecutionContext
    {
        /// <summary>
        /// Runs the activity in this context and returns the status it ends in.
        /// </summary>
        public ActivityExecutionStatus ExecuteActivity(Activity activity)
        {
            return activity.Execute(this);
        }
    }
}

// The action imports these namespaces but takes nothing from them; a placeholder makes each exist.
namespace System.Workflow.ComponentModel.Compiler
{
    internal class Placeholder
    {
    }
}

namespace System.Workflow.ComponentModel.Serialization
{
    internal class Placeholder
    {
    }
}

namespace System.Workflow.ComponentModel.Design
{
    internal class Placeholder
    {
    }
}

namespace System.Workflow.Runtime
{
    internal class Placeholder
    {
    }
}
