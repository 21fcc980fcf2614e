/*
 * Extends System.Uri and uses "about:blank" as its empty value. Empty builds a new instance on
 * each call, so test with IsEmpty rather than by reference.
 */
using System;

namespace CymeNix.Framework.UI
{
	[FxClassAttribute(Viewers = FxClassViewers.OnTheFlyEditor)]
	public class FxUri : System.Uri
	{
		public FxUri(string url) : base (url)
		{
			
		}

		public bool IsEmpty
		{
			get
			{
				return (this.AbsoluteUri == "about:blank");
			}
		}

		public static FxUri Empty
		{
			get
			{
				return new FxUri("about:blank");
			}
		}
	}
}
