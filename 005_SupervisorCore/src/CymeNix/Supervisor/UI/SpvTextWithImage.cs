/*
 * Holds an integer state, a text and an enum type, and raises the matching change event only when
 * a setter receives a different value.
 */
using System;

namespace CymeNix.Supervisor.UI
{
	public class SpvTextWithImage
	{
		private int state = 0;
		private string text = string.Empty;
		private System.Type enumType;

		public int State
		{
			get { return state; }
			set
			{
				// Assigning the current value raises no event.
				if(state != value)
				{
					state = value;
					// The null check skips the call when no handler is subscribed.
					if(this.StateChanged != null)
						StateChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler StateChanged;
		public string Text
		{
			get { return text; }
			set
			{
				if(text != value)
				{
					text = value;
					if(this.TextChanged != null)
						TextChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler TextChanged;
		public System.Type EnumType
		{
			get { return enumType; }
			set
			{
				// Types are compared by reference, so setting the same Type again does not raise
				// the event.
				if(enumType != value)
				{
					enumType = value;
					if(this.EnumTypeChanged != null)
						EnumTypeChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler EnumTypeChanged;
	}
}
