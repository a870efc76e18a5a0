using System;
using System.Data;

namespace SynoLio.VLogger
{
    public static class ZenratorLogger
    {
        /// <summary>
        /// One row per logged action invocation, in the order they were logged.
        /// </summary>
        public class ActionInvocationDataTable : DataTable
        {
            public ActionInvocationDataTable() : base("ActionInvocations")
            {
                Columns.Add("TransactionNumber", typeof(int));
                Columns.Add("TimeSlice", typeof(int));
                Columns.Add("ActionName", typeof(string));
                Columns.Add("ActionType", typeof(string));
                Columns.Add("ParentEntityType", typeof(string));
                Columns.Add("ParentEntityName", typeof(string));
                Columns.Add("InvokerEntityType", typeof(string));
                Columns.Add("InvokerEntityName", typeof(string));
                Columns.Add("Note", typeof(string));
                Columns.Add("LoggedAt", typeof(DateTime));
            }

            public DataRow AddActionInvocationRow(int transactionNumber, int timeSlice, string actionName, string actionType,
                string parentEntityType, string parentEntityName, string invokerEntityType, string invokerEntityName,
                string note, DateTime loggedAt)
            {
                return Rows.Add(transactionNumber, timeSlice, actionName, actionType, parentEntityType, parentEntityName,
                    invokerEntityType, invokerEntityName, note, loggedAt);
            }
        }
    }
}
