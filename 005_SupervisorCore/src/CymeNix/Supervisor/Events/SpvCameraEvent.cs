/*
 * Event record tied to one camera, stored in the CameraRelatedEvents table, adding one Camera
 * reference to SpvUnitEvent. Assigning Camera on the framework thread also copies that camera's
 * Unit onto the event. It then marks the object dirty and raises CameraChanged. Serialization and
 * the by-name accessors both use the key "Camera". Every other name or value goes to the base
 * class.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Events
{
	#region SpvCameraEvent
	[Serializable]
	[FxClass (TableName="CameraRelatedEvents")]
	public class SpvCameraEvent : SpvUnitEvent
	{
		#region private variables

		private FxReference	camera;

		#endregion

		public SpvCameraEvent() : base() {}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData (info, context);

			info.AddValue ("Camera", Camera, typeof (FxReference));
		}


		public SpvCameraEvent (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
			// Serialization begin
			if (info != null)
			{
				// This assignment runs through the Camera setter, so a non-null stored reference
				// also triggers the Unit lookup and SetDirty during deserialization.
				Camera = info.GetValue ("Camera", typeof (FxReference)) as FxReference;
			}
			// Serialization end

			AfterSerializeConstructor (info, typeof (SpvCameraEvent));
		}

		#region Properties

		public event EventHandler		CameraChanged;

		[FxProperty (Label="!strClassSpvCameraObjectName", ReferencedClass=typeof (SpvCamera), Cascade=FxReferenceCascadeType.Remove)]
		public FxReference Camera
		{
			get {return camera;}
			set
			{
				// The comparison is by identity: assigning the same FxReference instance again
				// does nothing and raises no event.
				if (!Object.ReferenceEquals (camera, value))
				{
					camera = value;
					if (FxFramework.Framework.IsFxThread && this.camera != null)
					{
						// The local shadows the field, and the excerpt is cast with as, so a
						// reference that does not resolve to an SpvCamera leaves Unit unchanged.
						SpvCamera camera = this.camera.GetExcerpt (typeof (SpvCamera)) as SpvCamera;
						if (camera != null)
							Unit = camera.Unit;
					}
					SetDirty ();

					if (CameraChanged != null)
						CameraChanged (this, EventArgs.Empty);
				}
			}
		}

		#endregion


		#region FxPropertySupport

		public override object GetPropertyValue (string property, ref bool find)
		{
			find = true;
			object	v = null;

			switch (property)
			{

				case "Camera":
					v = (object) Camera;
				break;

				default:
					find = false;
				break;
			}

			if (find == false)
				v = base.GetPropertyValue (property, ref find);

			return v;
		}

		public override bool SetPropertyValue (string property, object value)
		{
			bool	finded = true;


			switch (property)
			{
				case "Camera":
					Camera = (FxReference) value;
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
