/*
 * Link record pairing one SpvPatrol with one SpvTask in the PatrolTasks table, with both
 * references marked as keys. The two properties are plain field accessors with no dirty tracking
 * or change events. Serialization and the by-name accessors read and write them under the same
 * names, and unknown names go to FxObject.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;


namespace CymeNix.Supervisor.Patrol
{
	#region SpvPatrolTask

	[Serializable]
	[FxClass (TableName="PatrolTasks", CanFilter = true, LogEvents = false, MatrixView=View.List, MatrixCommands = FxMatrixCommands.None)]
	public class SpvPatrolTask : FxObject
	{
		#region Private variables
		FxReference	patrol;
		FxReference	task;
		#endregion

		#region Serialization

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData (info, context);

			info.AddValue ("Patrol", Patrol, typeof (FxReference));
			info.AddValue ("Task", Task, typeof (FxReference));
		}


		public SpvPatrolTask (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
			// Serialization begin
			if (info != null)
			{
                Patrol = info.GetValue("Patrol", typeof(FxReference)) as FxReference;
                Task = info.GetValue("Task", typeof(FxReference)) as FxReference;
			}
			// Serialization end

			AfterSerializeConstructor (info, typeof (SpvPatrolTask));
		}
		#endregion

		public SpvPatrolTask () : base(){}
		#region Properties
		[FxProperty (ReferencedClass=typeof (SpvPatrol), Key = true)]
		public FxReference Patrol
		{
			get { return patrol;}
			// Assigning here does not call SetDirty, unlike the setters on the event and schedule
			// classes.
			set { patrol = value;}
		}

		/// <summary>
		/// Only this reference carries Cascade Remove; Patrol declares no cascade setting.
		/// </summary>
		[FxProperty (ReferencedClass=typeof (SpvTask), Cascade=FxReferenceCascadeType.Remove, Key = true)]
		public FxReference Task
		{
			get { return task;}
			set { task = value;}
		}

		#endregion

		#region FxPropertySupport
		public override object GetPropertyValue (string property, ref bool find)
		{
			find = true;
			object	v = null;

			switch (property)
			{
				case "Patrol":
					v = Patrol;
				break;
				case "Task":
					v = Task;
				break;

				default:
					find = false;
				break;
			}

			if (find == false)
				v = base.GetPropertyValue (property, ref find);

			return v;
		}

		/// <summary>
		/// Returns whether the name was handled. A value that is not an FxReference throws
		/// InvalidCastException, while null is accepted and clears the reference.
		/// </summary>
		public override bool SetPropertyValue (string property, object value)
		{
			bool	finded = true;


			switch (property)
			{
				case "Patrol":
					Patrol = (FxReference) value;
				break;

				case "Task":
					Task = (FxReference) value;
				break;

				default:
					finded = false;
				break;
			}

			if (finded == false)
				finded = base.SetPropertyValue (property, value);
	

			return finded;
		}
		#endregion


	}
	#endregion
}
