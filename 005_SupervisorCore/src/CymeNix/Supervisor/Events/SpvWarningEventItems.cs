/*
 * Returns the icon index for a SpvWarningEvent value by looking it up as an integer in the class
 * info of SpvWarningEventItems.
 */
using CymeNix.Framework;
using CymeNix.Framework.Reflection;

namespace CymeNix.Supervisor.Events
{
	public class SpvWarningEventItems : FxObject
	{
		public SpvWarningEventItems() : base()
		{
		}

		public static int GetIconIndex(SpvWarningEvent item)
		{
			return FxFramework.Framework.Reflector.GetClassInfo(typeof(SpvWarningEventItems)).GetIconIndex((int)item);
		}
	}
}
