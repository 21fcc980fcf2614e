/*
 * Holds one queued piece of supervisor work: the task kinds to perform, the unit and patrol
 * references, the time it was sent and two sample image times. After construction, only SendTime
 * and the sample times can be changed.
 */
using System;
using CymeNix.Framework;

namespace CymeNix.Supervisor.Patrol
{
	/// <summary>
	/// Get task added to supervisor working queue
	/// </summary>
	public class SpvGetTask
	{
		//info de la tarea
		private SpvTaskType tasksToDo;

		private FxReference		unit;
		private FxReference		patrol;
		/// <summary>
		/// Starts at DateTime.MinValue (year 1), which ToString reports as not sent.
		/// </summary>
		private DateTime		sendTime = DateTime.MinValue;
		private DateTime		firstSampleRecImage;
		private DateTime		secondSampleRecImage;

		//constructor
		public SpvGetTask(SpvTaskType tasksToDo, FxReference unit, FxReference patrol, 
								DateTime firstSampleRecImage, DateTime secondSampleRecImage)
		{
			this.tasksToDo = tasksToDo;
			this.unit = unit;
			this.patrol = patrol;
			this.firstSampleRecImage = firstSampleRecImage;
			this.secondSampleRecImage = secondSampleRecImage;
		}

		public SpvTaskType TasksToDo
		{
			get
			{
				return tasksToDo;
			}
		}

		public FxReference Unit
		{
			get
			{
				return unit;
			}
		}


		public FxReference Patrol
		{
			get
			{
				return patrol;
			}
		}

		public DateTime	SendTime
		{
			get
			{
				return sendTime;
			}
			set
			{
				sendTime =	value;
			}
		}

		public DateTime FirstSampleRecImage
		{
			get
			{
				return firstSampleRecImage;
			}
			set
			{
				firstSampleRecImage = value;
			}
		}

		public DateTime SecondSampleRecImage
		{
			get
			{
				return secondSampleRecImage;
			}
			set
			{
				secondSampleRecImage = value;
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public override bool Equals ( object obj )
		{
			bool ret = false;
			SpvGetTask st = obj as SpvGetTask;

			if ( st != null )
			{
				// Two tasks are equal when both their patrol and unit references are equal; task
				// kinds and times are ignored.
				ret = Patrol.Equals ( st.Patrol ) &&
						Unit.Equals ( st.Unit );
			}

			return ret;
		}

		public override string ToString()
		{
			FxDBObject dbo = null;
			
			if ( Unit != null )
			{
				dbo = Unit.GetDBObject();
			}
			
			string ret = "Task Info.";

			if ( dbo != null )
				ret	+= " Unit: " + dbo.Name + ".";

			ret += "tasks to do: " + tasksToDo + ".";
			
			// Any year of 2000 or earlier counts as not sent; for example the initial MinValue
			// prints "NO Send this item."
			if ( SendTime.Year > 2000 )
				ret += " Send time: " + SendTime + ".";
			else
				ret += " NO Send this item.";

			return ret;
		}
    }
}
