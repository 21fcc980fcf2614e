/*
 * Defines three supervisor framework objects: a link row pairing a unit group reference with a
 * binary output reference, a connection address row holding a unit reference and an address
 * string, and a UI-only camera info object. The two stored classes share one pattern.
 * Serialization writes named values after the base, the deserialization constructor reads them
 * back and then calls AfterSerializeConstructor, and GetPropertyValue/SetPropertyValue dispatch on
 * the property name and fall back to the base class for any other name. SpvCameraInfo follows a
 * cached camera, holds a framework cache lock on it while subscribed to its events, and re-raises
 * its reference image changes. It also starts asynchronous reference image updates through the
 * unit connection, one at a time.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Xml.Serialization;

using CymeNix.Framework;
using CymeNix.Framework.UI;



using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.Security;

namespace CymeNix.Supervisor.Objects
{
	#region SpvUnitGroupBinaryOutput
	/// <summary>
	/// Both references are marked Key, so the pair together identifies a row, not either reference
	/// alone.
	/// </summary>
	[Serializable]
	[FxClass(MatrixView=View.Details, MatrixCommands=FxMatrixCommands.None,
		TableName="UnitGroupsBinaryOutputs", CanFilter=true, LogEvents=false)]
		public class SpvUnitGroupBinaryOutput : FxObject
	{
		private FxReference unitGroup;
		private FxReference binaryOutput;

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			// The names written here must match the names read back in the deserialization
			// constructor, or the values come back null.
			info.AddValue("UnitGroup", UnitGroup, typeof(FxReference));
			info.AddValue("BinaryOutput", BinaryOutput, typeof(FxReference));
		}

		public SpvUnitGroupBinaryOutput(SerializationInfo info, StreamingContext context): base(info, context)
		{
			// With a null info the references stay unset, but AfterSerializeConstructor still
			// runs.
			if (info != null)
			{
				UnitGroup = info.GetValue("UnitGroup", typeof(FxReference)) as FxReference;
				BinaryOutput = info.GetValue("BinaryOutput", typeof(FxReference)) as FxReference;
			}

			// Runs after this class's fields are restored, and passes this concrete type.
			AfterSerializeConstructor(info, typeof(SpvUnitGroupBinaryOutput));
		}

		public SpvUnitGroupBinaryOutput()
		{
		}

		[FxProperty(ReferencedClass=typeof(SpvUnitGroup), Key=true)]
			public FxReference UnitGroup
		{
			get {return unitGroup;}
			set {unitGroup = value;}
		}

		[FxProperty(ReferencedClass=typeof(SpvBinaryOutput), Cascade=FxReferenceCascadeType.Alarm,
			 Key=true)]
			 public FxReference BinaryOutput
		{
			get {return binaryOutput;}
			set {binaryOutput = value;}
		}
		/// <summary>
		/// Get the value of the specified property of this object
		/// </summary>
		/// <param name="property">Property to get the value</param>
		/// <param name="find">Indicates whether the property has been returned or not</param>
		/// <returns>Current value of the property</returns>
		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts true and is cleared only in the default branch, so a name handled here
			// never reaches the base.
			find = true;
			object propertyValue = null;
			switch (property)
			{
				case "UnitGroup":
					propertyValue = UnitGroup;
					break;
				case "BinaryOutput":
					propertyValue = BinaryOutput;
					break;
				default:
					find = false;
					break;
			}
			
			// Any other name, such as "Description", is resolved by the base, which sets find
			// itself.
			if (!find)
				propertyValue = base.GetPropertyValue (property, ref find);
			
			return propertyValue;
		}
		
		/// <summary>
		/// Sets the value of the specified property of this object
		/// </summary>
		/// <param name="property">Properties target object (prefixed target name)</param>
		/// <param name="value">Value</param>
		/// <returns>Indicates if the property was set or not</returns>
		public override bool SetPropertyValue(string property, object value)
		{
			bool done = true;
			switch (property)
			{
				case "UnitGroup":
					// The cast throws InvalidCastException for a value that is not an FxReference;
					// null passes through.
					UnitGroup = (FxReference)value;
					break;
				case "BinaryOutput":
					BinaryOutput = (FxReference)value;
					break;
				default:
					done = false;
					break;
			}
			
			// Names not handled here are left to the base, so false means no level of the
			// hierarchy knows the name.
			if (!done)
				done = base.SetPropertyValue (property, value);
			
			return done;
		}
	}
	#endregion
	#region SpvConnectionAddress
	/// <summary>
	/// Address row for a single unit, viewable as a list, a matrix or a form, with row insert and
	/// delete allowed in the matrix.
	/// </summary>
	[Serializable]
	[FxClass(MatrixView=View.Details, EscToCancel = true, FormWidth = 320, FormHeight = 180,
			Viewers = FxClassViewers.ListView|FxClassViewers.MatrixView|FxClassViewers.FormView,
			MatrixCommands = FxMatrixCommands.ListView|FxMatrixCommands.InsertRow|FxMatrixCommands.DeleteRow,
			TableName="ConnectionAddresses")]
			public class SpvConnectionAddress : FxDBObject
	{
		private FxReference unit;
		private string unitAddress;

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("Unit", Unit, typeof(FxReference));
			info.AddValue("UnitAddress", UnitAddress, typeof(string));
		}

		public SpvConnectionAddress(SerializationInfo info, StreamingContext context): base(info, context)
		{
			if (info != null)
			{
				Unit = info.GetValue("Unit", typeof(FxReference)) as FxReference;
				UnitAddress = info.GetValue("UnitAddress", typeof(string)) as string;
			}
			AfterSerializeConstructor(info, typeof(SpvConnectionAddress));
		}

		public SpvConnectionAddress()
		{
		}

		/// <summary>
		/// Overridden only to attach the FxProperty attribute; the value is still stored by the
		/// base.
		/// </summary>
		[FxProperty(Sites=FxPropertySites.All)]
		public override string Description
		{
			get {return base.Description;}
			set {base.Description = value;}
		}
		[FxProperty(NoUI = true, ReferencedClass = typeof(SpvSingleUnit))]
		public FxReference Unit
		{
			get {return unit;}
			// Uses reference equality, so a distinct but equivalent FxReference still replaces the
			// field and marks the object dirty.
			set {if (!Object.ReferenceEquals(unit, value)) {unit = value; SetDirty();}}
		}

		public event EventHandler UnitAddressChanged;
		public string UnitAddress
		{
			get {return unitAddress;}
			set
			{
				// Compares by value, so assigning the same text does nothing and raises no event.
				if (unitAddress != value) 
				{
					unitAddress = value;
					if (unitAddress != null && IsEditClone)
					{
						unitAddress = unitAddress.Trim();
					}
					SetDirty();

					// Raised after the new value is stored and marked dirty, so handlers read the
					// new value.
					if (UnitAddressChanged != null)
					{
						UnitAddressChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		#region Validations
		public override FxException Validate(bool throwException)
		{
			// The address check runs only when the base found no problem, so at most one exception
			// comes back, the base's first.
			FxException result = base.Validate (throwException);
			
			if (result == null)
			{
				// Null or empty fails; an address of spaces only has a length above zero and
				// passes unless it was trimmed on an edit clone.
				if (unitAddress == null || unitAddress.Length <= 0)
					result = new FxException("!strExceptionAddressNeeded");
					
				// Throws only when asked to; otherwise the exception is returned, and null means
				// valid.
				if (throwException && result != null)
					throw result;
			}
			return result;
		}
		#endregion Validations

		/// <summary>
		/// Get the value of the specified property of this object
		/// </summary>
		/// <param name="property">Property to get the value</param>
		/// <param name="find">Indicates whether the property has been returned or not</param>
		/// <returns>Current value of the property</returns>
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object propertyValue = null;
			switch (property)
			{
				case "UnitAddress":
					propertyValue = UnitAddress;
					break;
				case "Unit":
					propertyValue = Unit;
					break;
				default:
					find = false;
					break;
			}
			
			if (!find)
				propertyValue = base.GetPropertyValue (property, ref find);
			
			return propertyValue;
		}
		
		/// <summary>
		/// Sets the value of the specified property of this object
		/// </summary>
		/// <param name="property">Properties target object (prefixed target name)</param>
		/// <param name="value">Value</param>
		/// <returns>Indicates if the property was set or not</returns>
		public override bool SetPropertyValue(string property, object value)
		{
			bool done = true;
			switch (property)
			{
				case "UnitAddress":
					UnitAddress = (string)value;
					break;
				case "Unit":
					Unit = (FxReference)value;
					break;
				default:
					done = false;
					break;
			}
			
			if (!done)
				done = base.SetPropertyValue (property, value);
			
			return done;
		}
	}
	#endregion
	#region SpvCameraInfo
	/// <summary>
	/// Container for a camera vital information, needed in some places
	/// where this information is needed, but there is not any object with
	/// this info. This class provides in practice a reference to the
	/// reference image file of a camera.
	/// </summary>
	[FxClass(Translate=false, UIClass=true)]
	public class SpvCameraInfo : FxObject
	{
		private FxReference unit;
		private SpvCamera camera;

		public SpvCameraInfo(SpvCamera camera)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "SpvCameraInfo(" + camera + ")", TraceCategory);
			TraceImage();

			if (camera != null)
			{
				// Stores the cached version of the camera rather than the instance passed in, and
				// takes the unit reference from it.
				Camera = camera.GetCachedVersion() as SpvCamera;
				unit = Camera.Unit;
			}
			else
			{
				Camera = null;
			}
		}

		/// <summary>
		/// The setter is the single place that moves event subscriptions and the cache lock, so
		/// each camera switch releases the old camera before taking the new one.
		/// </summary>
		private SpvCamera Camera
		{
			get {return camera;}
			set
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "Camera = " + ((value == null) ? "(null)" : value.ToString()), TraceCategory);
				// Assigning the same instance again skips both blocks, avoiding a double
				// subscription and a double lock.
				if (!Object.ReferenceEquals(camera, value)) 
				{
					if (camera != null) 
					{
						camera.RefImageChanged -= new EventHandler(camera_RefImageChanged);
						camera.ObjectUpdated -= new FxRecordUpdatedEventHandler(camera_ObjectUpdated);
						camera.ObjectDeleted -= new FxRecordUpdatedEventHandler(camera_ObjectDeleted);
						// The lock is released only after the handlers are detached.
						FxFramework.Framework.FrameworkCache.UnlockObject(camera);
					}

					camera = value;
					if (camera != null) 
					{
						camera.RefImageChanged += new EventHandler(camera_RefImageChanged);
						camera.ObjectUpdated += new FxRecordUpdatedEventHandler(camera_ObjectUpdated);
						camera.ObjectDeleted += new FxRecordUpdatedEventHandler(camera_ObjectDeleted);
						FxFramework.Framework.FrameworkCache.LockObject(camera);
					}
				}

				// Traces after every set, including an unchanged one.
				TraceImage();
			}
		}

		private string TraceCategory
		{
			// Combines framework name, time, type name and hash code in hex, so trace lines from
			// separate instances can be told apart.
			get {return FxFramework.Framework.Name + ": " + DateTime.Now.ToLongTimeString() + ": " + GetType().Name + "#" + this.GetHashCode().ToString("x");}
		}

		private void TraceImage()
		{
			// Only when tracing is on: loads the whole image and sums the ARGB value of every
			// pixel into a long, which is then written in hex as a fingerprint.
			if (FxFramework.Traces.TraceCameraInfo && camera != null && camera.RefImageFile != null)
			{
				long imageInt = 0;
				Bitmap image = null;
				image = (Bitmap)camera.RefImageFile.LoadImage();
				if (image != null)
				{
					for (int x = 0; x < image.Height; x++)
					{
						for (int y = 0; y < image.Width; y++)
						{
							Color pixel = image.GetPixel(y, x);					// returns the pixel color
							// An opaque pixel has alpha 255, so ToArgb is negative; the sum is
							// then usually negative and prints as two's-complement hex.
							imageInt += pixel.ToArgb();
						}
					}
				}
				Trace.WriteLine("RefImage: " + imageInt.ToString("x"), TraceCategory);
			}
		}

		private void camera_ObjectDeleted(object sender, FxRecordUpdatedEventArgs e)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "ObjectDeleted", TraceCategory);
			// Dropping the camera removes its handlers and cache lock, then notifies viewers,
			// after which RefImage returns null.
			Camera = null;
			OnRefImageChanged(e);
		}

		private void camera_ObjectUpdated(object sender, FxRecordUpdatedEventArgs e)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "ObjectUpdated", TraceCategory);
			// Replaces the camera with an excerpt of the updated record; the setter unsubscribes
			// the old instance and subscribes the new one.
			Camera = (SpvCamera)e.Record.GetExcerpt(typeof(SpvCamera));
			OnRefImageChanged(e);
		}

		private void camera_RefImageChanged(object sender, EventArgs e)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "RefImageChanged", TraceCategory);
			OnRefImageChanged(e);
		}

		[FxProperty(Wrapper=FxPropertyWrapperStyle.Expanded,
			 Width = 80, Height = 60)]
			public Image RefImage
		{
			get 
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "get RefImage", TraceCategory);
				TraceImage();

				// Loads through RefImageFile on every get; returns null when there is no camera or
				// no file.
				if (camera != null && camera.RefImageFile != null)
				{
					return camera.RefImageFile.LoadImage();
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Raised whenever the RefImage value changes (requires Refresh in viewers)
		/// </summary>
		public event System.EventHandler RefImageChanged;

		protected virtual void OnRefImageChanged(EventArgs e)
		{
			TraceImage();
			if (RefImageChanged == null) 
			{
				Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "OnRefImageChanged (0 listeners)", TraceCategory);
			}
			else
			{
				// The invocation list is used only to build the trace text naming each listener.
				Delegate[] array = RefImageChanged.GetInvocationList();
				if (FxFramework.Traces.TraceCameraInfo)
				{
					string description = "OnRefImageChanged (" + array.Length.ToString() + " listeners)";
					foreach (Delegate d in array) 
					{
						description += "\n\t" + d.Target.GetType().Name + "." + d.Method.DeclaringType.Name + "." + d.Method.Name;
					}
					Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, description, TraceCategory);
				}
				// Forwards the event args received from the camera, or the record args from an
				// update or delete.
				RefImageChanged(this, e);
			}
		}

		/// <summary>
		/// Non-null while a reference image update is pending; RefImageClicked ignores clicks until
		/// the callback clears it.
		/// </summary>
		private IAsyncResult refImageOperation;
		private void UpdateReferenceImageEnded(IAsyncResult result)
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "UpdateReferenceImageEnded", TraceCategory);
			TraceImage();

			// The callback can arrive on another thread, so it re-posts itself with the same
			// result, and both the field reset and EndUpdateReferenceImage run on the framework
			// thread.
			if (!FxFramework.Client.IsFxThread) 
			{
				FxFramework.Client.BeginInvoke(new AsyncCallback(UpdateReferenceImageEnded), new object[] { result });
				return;
			}

			refImageOperation = null;
			// The connection is looked up again by unit; if it is gone, End is skipped, but the
			// field is already cleared so new clicks are accepted.
			SpvClientConnection connection = ((SpvClient)FxFramework.Framework).GetUnitConnection(unit);
			if (connection != null)
			{
				connection.EndUpdateReferenceImage(result);
			}
		}

		public void RefImageClicked()
		{
			Trace.WriteLineIf(FxFramework.Traces.TraceCameraInfo, "RefImageClicked", TraceCategory);
			TraceImage();

			// Acts only on a client and only when no update is already pending.
			if (FxFramework.IsClient && refImageOperation == null)
			{
				// A missing permission throws "not allowed"; a missing connection throws "not
				// connected".
				if (FxFramework.Client.Identity.CheckPermission(typeof(SpvReferenceImagePermission)))
				{
					SpvClientConnection connection = ((SpvClient)FxFramework.Framework).GetUnitConnection(unit);
					if (connection == null)
						throw new FxException("!strExceptionNotConnected");

					bool isAllowedRemoteTask = true;
					if(FxFramework.IsClient) 
					{
						// The remote check is skipped when the unit does not resolve to an
						// SpvSingleUnit, leaving the task allowed.
						SpvSingleUnit sUnit = (unit != null) ? (unit.GetFullObject() as SpvSingleUnit) : null;
						if (sUnit != null) 
						{
							// Verify permission in remote server if is not allowed for remote clients
							isAllowedRemoteTask = 
								connection.IsAllowedRemoteTask(sUnit, sUnit.GetConnectionLevel(), SpvAllowedTask.changereferenceimg); 
							if (!isAllowedRemoteTask) 
							{
								// A refusal shows a message and returns without starting the
								// update, and without throwing.
								FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageRemotePermission", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
							}
						}
					}

					if (isAllowedRemoteTask)
					{	
						// Stores the pending operation; UpdateReferenceImageEnded clears it when
						// the update completes.
						refImageOperation = connection.BeginUpdateReferenceImage(camera, new AsyncCallback(UpdateReferenceImageEnded), null);
						// Tells the session the update has started, right after it is issued.
						FxFramework.Client.SendInformationToSession(new FxInformation(FxSeverityLevel.Normal, "!strGeneralUpdateReferenceImage", null), FxFramework.Client.FrameworkSession);
					}
				}
				else
				{
					throw (new FxException("!strExceptionNotAllowed"));
				}
			}
		}

		protected override void UnprepareForView()
		{
			// Setting Camera to null unsubscribes from the camera and releases its cache lock.
			base.UnprepareForView();

			// Free the referenced camera (expect the parent to keep it
			// alive if it is still required by any other references to it)
			Camera = null;
		}
	}
	#endregion
}
