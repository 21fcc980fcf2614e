using System;
using System.Collections;

namespace CymeNix.Supervisor.RecordedVideo
{

	public class SpvMultipleType : IDisposable
	{
		private Hashtable objectTypes = new Hashtable();
		public Hashtable ObjectTypes
		{
			get { return objectTypes; }
		}

		private Type selectedObjectType;
		public Type SelectedObjectType
		{
			get { return selectedObjectType; }
			set
			{
				// Reselecting the current type leaves Item as is, even if Item was set directly.
				if (selectedObjectType != value)
				{
					selectedObjectType = value;
					if (objectTypes.Contains(selectedObjectType))
					{
						Item = objectTypes[selectedObjectType];
					}
					else
					{
						// First selection of a type builds it with its parameterless constructor;
						// the instance is cached, so reselecting it reuses it with its state.
						object o = Activator.CreateInstance(selectedObjectType);
						objectTypes.Add(selectedObjectType, o);
						Item = o;
					}
				}
			}
		}

		private object item;
		public object Item
		{
			get { return item; }
			set
			{
				// ItemChanged fires only on a reference change.
				if (item != value)
				{
					item = value;

					if (ItemChanged != null)
					{
						ItemChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler ItemChanged;

		#region IDisposable Members

		public void Dispose()
		{
			// Dispose of the resources (other than memory) used by
			// this instance: call Dispose() on all IDisposable objects.
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			// From the finalizer nothing is disposed.
			if (disposing)
			{
				if (ObjectTypes != null)
				{
					// Dispose any disposable object
					IDisposable disposable;
					// Only cached instances are disposed; an object set straight into Item is not.
					foreach (object o in ObjectTypes.Keys)
					{
						disposable = ObjectTypes[o] as IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}

				// This object will be cleaned up by the Dispose method.
				// Therefore, you should call GC.SupressFinalize to
				// take this object off the finalization queue
				// and prevent finalization code for this object
				// from executing a second time.
				GC.SuppressFinalize(this);
			}
		}

		// This finalizer will run only if the Dispose method
		// does not get called.
		// It gives your base class the opportunity to finalize.
		// Do not provide finalize methods in types derived from this class.
		~SpvMultipleType()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		#endregion IDisposable Members
	}
}
