/*
 * Defines a persisted supervisor task record, mapped by its FxClass attribute to the Tasks table,
 * that adds a TaskType to the framework object base. The same TaskType value moves through three
 * paths: binary serialization (GetObjectData and the matching constructor), name-based access
 * (GetPropertyValue and SetPropertyValue, which defer unknown names to the base), and the typed
 * property. AssertExistence looks a task up by its type and then either creates it in install mode
 * or re-saves its localized name and description when they differ.
 */
using System;
using System.Runtime.Serialization;
using CymeNix.Framework;

namespace CymeNix.Supervisor.Patrol
{
	[Serializable()]
	[FxClass(TableName="Tasks")]
	public class SpvTask : FxDBObject
	{
		/// <summary>
		/// Task type of the answer to a request of the unit's traces log.
		/// </summary>
		public const int GetTraceLogs = (int)SpvTaskType.Log;

		#region Serialization

		/// <summary>
		/// Deserialization constructor: it resets State to 0 and reads TaskType under the same
		/// "TaskType" key that GetObjectData writes, so both keys must stay identical.
		/// </summary>
		public SpvTask(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if(info != null)
			{
				this.State = 0;
				this.TaskType = (SpvTaskType)info.GetValue("TaskType", typeof(SpvTaskType));
			}
			// Runs whether or not info was null.
			base.AfterSerializeConstructor(info, typeof(SpvTask));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("TaskType", this.TaskType, typeof(SpvTaskType));
		}
		#endregion

		private SpvTaskType taskType;
		public SpvTask()
		{
			this.State = 0;
		}

		#region Properties
		[FxProperty(NoUI=true)]
		public SpvTaskType TaskType
			{
				get { return this.taskType; }
				// Only a real change marks the object dirty, so assigning the current type leaves
				// it clean.
				set { if(this.taskType != value)
						{
							this.taskType = value;
							this.SetDirty();
						}
					}
		}

		#endregion // Properties

		/// <summary>
		/// Loads every task and searches them by TaskType. It returns null when no task is found
		/// and installmode is false.
		/// </summary>
		public static SpvTask AssertExistence(string name, string description, SpvTaskType taskType, bool installmode)
		{
			FxCollection coll = new FxCollection(typeof(SpvTask));
			coll.GetObjects();
			SpvTask task = (SpvTask)coll.SearchObject("TaskType", FxOperator.Equal, (object)taskType);
			// For example, on a fresh install with no log task, calling this with SpvTaskType.Log
			// and true creates and saves a task.
			if(task == null && installmode == true)
			{
				task = new SpvTask();
				task.Name = Framework.FxFramework.Framework.Translator.GetLocalizedString(name);
				task.Description = Framework.FxFramework.Framework.Translator.GetLocalizedString(description);
				task.TaskType = taskType;
				task.Save();
			}
			else if(task != null && ((task.Name != Framework.FxFramework.Framework.Translator.GetLocalizedString(name))
				|| (task.Description != Framework.FxFramework.Framework.Translator.GetLocalizedString(description))))
			{
				// Edits go through an edit clone, and the method returns the looked-up instance
				// rather than this clone.
				SpvTask modified = task.GetEditClone() as SpvTask;
				modified.Name = Framework.FxFramework.Framework.Translator.GetLocalizedString(name);
				modified.Description = Framework.FxFramework.Framework.Translator.GetLocalizedString(description);
				modified.Save();
			}
			return task;
		}

		#region IFxTransferable Members

		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts as true, and the default branch clears it so unknown names fall through
			// to the base lookup.
			find = true;
			object ret = null;
			switch (property)
			{
				case "TaskType":
					ret = this.TaskType;
					break;
				default:
					find = false;
					break;
			}
			if(find == false)
				ret = base.GetPropertyValue (property,  ref find);
			return ret;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool ret = true;
			switch(property)
			{
				case "TaskType":
					// A boxed value that is not an SpvTaskType makes this cast throw.
					this.TaskType=(SpvTaskType)value;
					break;
				default:
					ret = false;
					break;
			}
			if(ret == false)
				ret = base.SetPropertyValue (property, value);
			return ret;
		}
		#endregion
	}
}
