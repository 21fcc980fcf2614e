using CymeNix.Framework;

namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// Icon lookup for error event items.
	/// </summary>
	public class SpvErrorEventItems : FxObject
	{
		#region Item
		/// <summary>
		/// Error event item, returns the item icon
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static int GetIconIndex ( SpvErrorEvent item )
		{
			// The enum value is passed as an int key, so renumbering SpvErrorEvent members changes
			// the icon returned.
			return FxFramework.Framework.Reflector.GetClassInfo ( typeof(SpvErrorEventItems) ).GetIconIndex((int)item);
		}
		#endregion
	}
}
