/*
 * Carries database-change notifications and shared session settings as serializable objects. An
 * FxRecordUpdatedEventArgs records one operation on one record, and keeps the changed object
 * unless the record was deleted. FxDBUpdatedEventData bundles one or more of these into an array.
 * Before event args are serialized, an edit clone is swapped for its cached version, so receivers
 * get that version rather than the clone. FxSessionCommonData holds three plain session values
 * with no logic.
 */
using System;

namespace CymeNix.Framework
{
	[Serializable]
	public class FxSessionCommonData
	{
		private string workstationName;
		private int maximumDatabaseSize;
		private int keepVAVInMonitor;
		
		public String WorkstationName
		{
			get{
				return this.workstationName;
			}
			set{
				this.workstationName = value;
			}
		}

		public int MaximumDatabaseSize
		{
			get
			{
				return this.maximumDatabaseSize;
			}
			set
			{
				this.maximumDatabaseSize = value;
			}
		}

		public int KeepVAVInMonitor
		{
			get
			{
				return this.keepVAVInMonitor;
			}
			set
			{
				this.keepVAVInMonitor = value;
			}
		}
	}

	#region FxRecordUpdatedEventArgs

	[Serializable]
	public class FxRecordUpdatedEventArgs : System.EventArgs, System.Runtime.Serialization.ISerializable
	{
		private FxDBOperation operation;
		private FxReference record;
		private FxObject updatedObject;
		private Boolean dontGetCachedVersion = false;

		/// <summary>
		/// For a deletion only the reference is kept, so updatedObject stays null and
		/// GetUpdatedObject returns null.
		/// </summary>
		public FxRecordUpdatedEventArgs(FxReference record)
		{
			this.operation = FxDBOperation.RecordDeleted;
			this.record = record;
		}

		public FxRecordUpdatedEventArgs(FxDBOperation operation, FxObject _object)
		{
			this.operation = operation;
			this.record = new FxReference(_object);
			this.updatedObject = _object;
		}

		public FxDBOperation Operation
		{
			get
			{
				return this.operation;
			}
		}

		public FxReference Record
		{
			get
			{
				return this.record;
			}
		}

		/// <summary>
		/// An edit clone of a saved, not-new object is swapped for its cached version, and the
		/// result is stored, so later calls return the cached object without fetching it again.
		/// Setting DontGetCachedVersion before the first call keeps the clone instead.
		/// </summary>
		public FxObject GetUpdatedObject()
		{
			if (this.updatedObject != null && 
				this.updatedObject.IsEditClone &&
				this.updatedObject.IsPersistent && 
				!this.updatedObject.IsNew &&
				!this.dontGetCachedVersion)
			{
				FxObject cachedVersion = this.updatedObject.GetCachedVersion();
				this.updatedObject = cachedVersion;
			}
			return this.updatedObject;
		}

		public bool DontGetCachedVersion
		{
			get
			{
				return this.dontGetCachedVersion;
			}
			set
			{
				this.dontGetCachedVersion = value;
			}
		}

		public override String ToString()
		{
			return this.GetType().Name + " {Operation: " + this.operation.ToString() + " - Record: " + this.record.ToString() + "}";
		}

		#region ISerializable Members

		/// <summary>
		/// updatedObject must be read under the same condition GetObjectData used to write it,
		/// because reading a key that was never added throws. DontGetCachedVersion is not stored,
		/// so it is false after deserialization.
		/// </summary>
		public FxRecordUpdatedEventArgs(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			this.operation = (FxDBOperation)info.GetValue("operation", typeof(FxDBOperation));
			this.record = (FxReference)info.GetValue("record", typeof(FxReference));

			if (this.operation != FxDBOperation.RecordDeleted)
				this.updatedObject = (FxObject)info.GetValue("updatedObject", typeof(FxObject));
		}

		void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("operation", this.operation);
			info.AddValue("record", this.record);

			if (this.operation != FxDBOperation.RecordDeleted)
			{
				// Called for its side effect, which may replace the clone in updatedObject before
				// it is written.
				this.GetUpdatedObject();
				info.AddValue("updatedObject", this.updatedObject);
			}
		}

		#endregion
	}
	#endregion

	// to simplify data serialization using .NET Remoting, we create a special class containing the list of FxRecordUpdatedEventArgs
	[Serializable]
	public class FxDBUpdatedEventData
	{
		private FxRecordUpdatedEventArgs[] recordUpdatedLogs;

		internal FxDBUpdatedEventData(FxReference record) : this(new FxRecordUpdatedEventArgs(record))
		{
		}

		internal FxDBUpdatedEventData(FxDBOperation operation, FxObject _object) : this(new FxRecordUpdatedEventArgs(operation, _object))
		{
		}

		public FxDBUpdatedEventData(FxRecordUpdatedEventArgs recordUpdatedLog)
		{
			this.recordUpdatedLogs = new FxRecordUpdatedEventArgs[]{recordUpdatedLog};
		}

		/// <summary>
		/// Each element is cast, so a list holding anything other than FxRecordUpdatedEventArgs
		/// throws InvalidCastException. An empty list gives an empty array.
		/// </summary>
		internal FxDBUpdatedEventData(System.Collections.IList recordUpdatedLogs)
		{
			this.recordUpdatedLogs = new FxRecordUpdatedEventArgs[recordUpdatedLogs.Count];
			for (int i = 0; i < recordUpdatedLogs.Count; i++)
				this.recordUpdatedLogs[i] = (FxRecordUpdatedEventArgs)recordUpdatedLogs[i];
		}

		public FxRecordUpdatedEventArgs[] RecordUpdatedLogs
		{
			get
			{
				return this.recordUpdatedLogs;
			}
		}
  }
}
