/*
 * Logs action invocations as rows of an ActionInvocationDataTable. The constructor writes a Start
 * row, and each invocation row gets the next counter value, the model's current time slice and the
 * wall-clock time.
 */
using SynoLio.Entity;
using SynoLio.Model;
using static SynoLio.VLogger.ZenratorLogger;

namespace SynoLio.VLogger
{
    public class VE_ActionLog
	{
		public int TransactionNumber;
		public ActionInvocationDataTable ActionDataTable = new ActionInvocationDataTable();
		public VE_ActionLog()
		{
            // Post-increment in the Start row leaves the counter at 1, so invocation rows are
            // numbered 1, 2, 3 onward.
            TransactionNumber = 0;
			ActionDataTable = new ActionInvocationDataTable();
			ActionDataTable.AddActionInvocationRow(TransactionNumber++, 0, "Start", "", "", "", "", "", "", System.DateTime.Now);
		}

		public void AddInvocation(RuntimeModel runtimeModel, VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType)
		{
			ActionDataTable.AddActionInvocationRow(TransactionNumber++, runtimeModel.RTModel_CurrentTimeSlice, actionName,actionType, parent.GetEntityTypeName(), parent.Name, invoker.GetEntityTypeName(), invoker.Name, "", System.DateTime.Now);
		}

        /// <summary>
        /// Same row as AddInvocation, but its status column marks the parent entity as inactive.
        /// </summary>
        public void AddInActiveInvocation(RuntimeModel runtimeModel, VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType)
        {
            ActionDataTable.AddActionInvocationRow(TransactionNumber++, runtimeModel.RTModel_CurrentTimeSlice, actionName, actionType, parent.GetEntityTypeName(), parent.Name, invoker.GetEntityTypeName(), invoker.Name, "Inactive Parent Entity", System.DateTime.Now);
        }
    }
}
