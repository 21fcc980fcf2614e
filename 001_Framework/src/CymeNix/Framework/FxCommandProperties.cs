/*
 * Serializable value holder for a command's per-object display state, compared field by field so
 * two instances with the same settings count as equal.
 */
using System;
using System.Drawing;

namespace CymeNix.Framework
{
	/// <summary>
	/// Estado de un comando en un objeto: visible, habilitado, estado, texto y color.
	/// </summary>
	[Serializable]
	public class FxCommandProperties
	{
		/// <summary>
		/// A fresh instance is visible and enabled, with state 0, no caption and a Transparent fore
		/// color.
		/// </summary>
		private bool visible = true;
		private bool enabled = true;
		private int state;
		private string caption;
		private KnownColor foreColor = KnownColor.Transparent;

		public bool Visible
		{
			get { return this.visible; }
			set { this.visible = value; }
		}

		public bool Enabled
		{
			get { return this.enabled; }
			set { this.enabled = value; }
		}

		public int State
		{
			get { return this.state; }
			set { this.state = value; }
		}

		public string Caption
		{
			get { return this.caption; }
			set { this.caption = value; }
		}

		public KnownColor ForeColor
		{
			get { return this.foreColor; }
			set { this.foreColor = value; }
		}

		public override bool Equals(object obj)
		{
			FxCommandProperties other = obj as FxCommandProperties;
			// The caption uses string ==, an ordinal value comparison in which two null captions
			// are equal.
			return other != null && other.visible == this.visible && other.enabled == this.enabled
				&& other.state == this.state && other.caption == this.caption && other.foreColor == this.foreColor;
		}

		public override int GetHashCode()
		{
			// ForeColor is left out of the hash, but equal objects still hash equally; e.g.
			// visible, not enabled, state 3 and no caption gives 1 ^ 0 ^ 12 = 13.
			return (this.visible ? 1 : 0) ^ (this.enabled ? 2 : 0) ^ (this.state << 2) ^ (this.caption == null ? 0 : this.caption.GetHashCode());
		}
	}
}
