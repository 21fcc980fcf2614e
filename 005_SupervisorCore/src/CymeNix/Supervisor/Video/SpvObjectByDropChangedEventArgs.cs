using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Arguments of the object by drop changed event: the object (camera, tour...) dropped on a video frame holder
	/// </summary>
	public class SpvObjectByDropChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Any type can arrive here, including null, because ChangeObjectByDrop passes its argument
		/// on as is.
		/// </summary>
		private object obj;

		public SpvObjectByDropChangedEventArgs(object obj)
		{
			this.obj = obj;
		}

		/// <summary>
		/// The dropped object
		/// </summary>
		public object Obj
		{
			get { return this.obj; }
		}
	}
}
