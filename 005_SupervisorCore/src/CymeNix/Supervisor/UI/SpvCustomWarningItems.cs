using CymeNix.Framework;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Icon lookup for custom warning items.
	/// </summary>
	public class SpvCustomWarningItems : FxObject
	{
		#region Item
		/// <summary>
		/// Custom warning item, returns the item icon
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public static int GetIconIndex ( SpvCustomWarningItem item )
		{
            // The enum value is cast to int as the icon key, so renumbering SpvCustomWarningItem
            // members changes the icon returned.
            return FxFramework.Framework.Reflector.GetClassInfo(typeof(SpvCustomWarningItems)).GetIconIndex((int)item);
        }
        #endregion
    }
}
