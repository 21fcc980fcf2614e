/*
 * Maps an FxIconItemsList value to an icon index by casting it to int and passing it to the
 * framework reflector's class info for FxIconItems.
 */
using CymeNix.Framework.WinUI;

namespace CymeNix.Framework.WinUI.Skin
{
	public class FxIconItems:FxObject
	{
		public static int GetIconIndex(FxIconItemsList item)
		{
			return FxFramework.Framework.Reflector.GetClassInfo(typeof(FxIconItems)).GetIconIndex((int)item);
		}
	}
}
