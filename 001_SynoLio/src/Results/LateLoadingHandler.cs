/*
 * Starts a control's data loading on a background task and keeps that task, so callers can ask
 * whether loading has finished.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SynoLio.Results
{
	public class LateLoadingHandler
	{
		private readonly TaskScheduler _taskScheduler;
		private readonly ILateLoadingControl _control;
		public List<Task> DataLoadingTaskList { get; }

		public Task LatestTask => DataLoadingTaskList.LastOrDefault();
		
		public CancellationToken Cancelation { get; }
		public TaskFactory TaskFactory { get; }


		public bool DataLoadingIsComplete
		{
			get
			{
				if (DataLoadingTaskList != null && DataLoadingTaskList.Any())
				{
					// An empty or null task list counts as not complete, so this stays false until
					// StartLateDataLoading has added a task and that task has finished.
					return DataLoadingTaskList.All(t => t != null && t.IsCompleted);
				}
				return false;
			}
		}

		public LateLoadingHandler(ILateLoadingControl control)
		{
			Cancelation = new CancellationToken();
			TaskFactory = new TaskFactory(Cancelation);
			DataLoadingTaskList = new List<Task>();
			_control = control;
			_taskScheduler = TaskScheduler.Default;
		}

		public void StartLateDataLoading()
		{
			_control.UseWaitCursor = true;
			// Clearing first means completion reflects only the latest start.
			DataLoadingTaskList.Clear();
			var t = TaskFactory.StartNew(() => { _control.LoadDataAsync(); },Cancelation, TaskCreationOptions.None, _taskScheduler);
			DataLoadingTaskList.Add(t);
		}

	}
}
