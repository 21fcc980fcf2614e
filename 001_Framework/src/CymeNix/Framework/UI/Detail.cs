/*
 * Builds an ArrayList of rows for an on-the-fly editor, replacing each IFxNode with its full node
 * and keeping other objects as they are.
 */
using System.Collections;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.UI
{
	/// <summary>
	/// Summary description for FxDetail.
	/// </summary>
	[FxClass(Viewers=FxClassViewers.OnTheFlyEditor)]
	public class FxDetail: ArrayList
	{
		public FxDetail(IFxNode node):base()
		{
			Add(node.GetFullNode(false));
		}
		
		public FxDetail(ICollection rows):base()
		{
			if (rows!=null)
			{
				foreach(object row in rows)
				{
					IFxNode xnode = row as IFxNode;

					object node = (xnode==null) ? row : xnode.GetFullNode(false);

					// Null rows and null full nodes are skipped.
					if (node!=null)
						Add(node);
				}
			}
		}
	}
}
