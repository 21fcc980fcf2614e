/*
 * Captures one pending call of an event handler: the target object, the handler's MethodInfo and
 * the record arguments, all fixed at construction. Invoke then calls the handler by reflection,
 * optionally writing a trace line first.
 */
using System.Text;
using System.Reflection;

namespace CymeNix.Framework
{
    internal class FxEventListenerInvocation
    {
        private object handlerTarget;
        private MethodInfo handlerMethod;
        private FxRecordUpdatedEventArgs record;

        internal FxEventListenerInvocation(object handlerTarget, MethodInfo handlerMethod, FxRecordUpdatedEventArgs record)
        {
            this.handlerTarget = handlerTarget;
            this.handlerMethod = handlerMethod;
            this.record = record;
        }

        internal FxRecordUpdatedEventArgs Record
        {
            get { return record; }
        }

        /// <summary>
        /// When event tracing is on, appends a line of the form "Server: Invoking &lt;target
        /// type&gt;.&lt;method&gt;(&lt;record&gt;)" to traceMessage, so the caller must pass a
        /// non-null builder in that case.
        /// </summary>
        internal void Invoke(object sender, StringBuilder traceMessage)
        {
            if (FxFramework.Traces.TraceEventInvocation == true)
            {
                traceMessage.Append(FxFramework.IsServer ? "Server" : "Client");
                traceMessage.Append(": Invoking ");
                traceMessage.Append(handlerTarget.GetType().Name);
                traceMessage.Append(".");
                traceMessage.Append(handlerMethod.Name);
                traceMessage.Append("(");
                traceMessage.Append(record.ToString());
                traceMessage.Append(")\n");
            }
            // The handler must accept exactly (sender, record); exceptions it throws reach the
            // caller wrapped in a TargetInvocationException.
            handlerMethod.Invoke(handlerTarget, new object[] { sender, record });
        }

        public override string ToString()
        {
            return
                GetType().Name +
                " {Handler: {" + handlerTarget.GetType().Name + "." + handlerMethod.Name +
                "}, Record: " + record.ToString() + "}";
        }
    }
}
