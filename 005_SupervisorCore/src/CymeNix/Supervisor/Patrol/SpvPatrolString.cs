/*
 * Immutable trace record from patrol processing: a trace level, its message, the task type that
 * produced it and the unit it concerns. All four are set by the constructor and exposed read-only,
 * so a listener cannot alter a message after it is created.
 */
using System.Diagnostics;
using CymeNix.Framework;

namespace CymeNix.Supervisor.Patrol
{
	/// <summary>
	/// Trace message produced while running a patrol task.
	/// </summary>
	public class SpvPatrolString
	{
		//info de la tarea
		private TraceLevel		traceType;
		private string			traceString;
		private SpvTaskType		taskType;
		private FxReference		traceUnit;
				
		//constructor
		public SpvPatrolString(TraceLevel traceType, string traceString, SpvTaskType taskType, FxReference traceUnit)
		{
			this.traceType = traceType;
			this.traceString = traceString;
			this.taskType = taskType;
			this.traceUnit = traceUnit;
		}

		public TraceLevel TraceType
		{
			get
			{
				return traceType;
			} 
		}
		
		public string TraceString
		{
			get
			{
				return traceString;
			} 
		}

		public SpvTaskType TaskType
		{
			get
			{
				return taskType;
			} 
		}

		public FxReference TraceUnit
		{
			get
			{
				return traceUnit;
			} 
		}
	}
}
