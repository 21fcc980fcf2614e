/*
 * Shows one button per command of the FxCommandPanel assigned to Value, sizes itself as a tile and
 * places the buttons in a grid. Setting Value moves the ObjectsChanged and
 * CommandPropertiesChanged handlers to the new panel, then rebuilds the buttons. CalculateMetrics
 * measures the visible captions, derives the minimum size and fires a layout request when it
 * changes. LayoutCommands then positions the buttons from those cached metrics. A button click
 * invokes the command whose index matches the button's position in Controls.
 */
namespace CymeNix.Framework.WinUI
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using CymeNix.Framework;
	using CymeNix.Framework.Reflection;
	using CymeNix.Framework.UI;

	public class FxCommandPanelContentViewer : FxContentViewer, IFxTile, IFxViewer
	{
		// Required designer variable.
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Set by CalculateMetrics; the size and visibility getters compute the metrics on first
		/// read instead of returning zeros.
		/// </summary>
		bool                        validMetrics;			// Metric fields are valid
		bool						commandPanelVisible;
		int							minWidth;
		int							minHeight;
		/// <summary>
		/// Buttons per row (per column when horizontal), taken from the first visible button's
		/// declaring class and never below 1.
		/// </summary>
		int							spans;
		/// <summary>
		/// Common size given to every button: the widest and tallest visible caption plus
		/// separation, at least ButtonSize.
		/// </summary>
		Size						buttonSize;
		int							visibleBeginningButtons;
		int							visibleEndButtons;
		/// <summary>
		/// Cleared by LayoutCommands. If a layout triggered during CalculateMetrics already reached
		/// LayoutCommands (for example through SizeChanged), the flag is false and callers skip a
		/// second layout.
		/// </summary>
		bool						layoutRequired;

		public FxCommandPanelContentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Guards against a repeated Dispose reaching the container and base again.
			if( !this.IsDisposed ) 
			{
				if( disposing && ( components != null ) )
					components.Dispose();
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.Name = "FxCommandPanelContentViewer";
			this.DockChanged += new System.EventHandler(FxCommandPanelContentViewer_DockChanged);
			this.SizeChanged += new System.EventHandler(this.FxCommandPanelContentViewerSizeChanged);
		}

		/// <summary>
		/// Re-applies every caption so localizable captions pick up the current language, then
		/// re-measures because text widths may change.
		/// </summary>
		public override void Translate()
		{
			for (int index = 0; index < this.Controls.Count; index ++)
			{
				FxCommandPanelButton button = (FxCommandPanelButton) this.Controls[index];
				
				SetButtonText(button, button.Properties.Caption);
			}
			layoutRequired = true;
			CalculateMetrics();
			if (layoutRequired)
			{
				LayoutCommands();
			}
		}

		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// Reference comparison, so assigning the same panel again leaves handlers and
				// buttons untouched.
				if (base.Value != value)
				{
					FxCommandPanel oldCommandPanel = base.Value as FxCommandPanel;

					if (oldCommandPanel != null)
					{
						// Unhook before switching so the old panel's events no longer rebuild or
						// resize this viewer.
						oldCommandPanel.ObjectsChanged -= new EventHandler(this.commandPanel_ObjectsChanged);
						oldCommandPanel.CommandPropertiesChanged -= new FxCommandPropertiesChangedEventHandler(this.commandPanel_CommandPropertiesChanged);
					}
					base.Value = value;

					FxCommandPanel newCommandPanel = base.Value as FxCommandPanel;

					if (newCommandPanel != null)
					{
						newCommandPanel.ObjectsChanged += new EventHandler(this.commandPanel_ObjectsChanged);
						newCommandPanel.CommandPropertiesChanged += new FxCommandPropertiesChangedEventHandler(this.commandPanel_CommandPropertiesChanged);
					}
					// Also runs when the new value is not a panel, so count becomes 0 and every
					// button is removed.
					this.commandPanel_ObjectsChanged(newCommandPanel, EventArgs.Empty);
				}
			}
		}

		void commandPanel_ObjectsChanged(object sender, EventArgs e)
		{
			FxCommandPanel commandPanel = Value as FxCommandPanel;
			IList commands = (commandPanel != null ? commandPanel.Commands : null);
			IList commandProperties = (commandPanel != null ? commandPanel.CommandProperties : null);
			// The button count follows CommandProperties; Commands is read at the same indexes, so
			// both lists must line up.
			int count = (commandProperties != null ? commandProperties.Count : 0);

			// Shrink or grow the number of buttons on the panel to match the number of commands
			if (this.Controls.Count > count)
			{
				ArrayList removed = new ArrayList();

				if (count == 0)
				{
					removed.AddRange(this.Controls);
					this.Controls.Clear();
				}
				else
				{
					// Trailing buttons are dropped by removing index count repeatedly. With 5
					// buttons and count 3 the loop runs twice.
					for (int index = this.Controls.Count - count; index > 0; index --)
					{
						removed.Add(this.Controls[count]);
						this.Controls.RemoveAt(count);
					}
				}
				foreach (FxCommandPanelButton button in removed)
				{
					// Removed buttons are unhooked so they can no longer invoke commands.
					button.Click -= new EventHandler(this.button_Click);
				}
			}
			while (this.Controls.Count < count)
			{
				FxCommandPanelButton button = new FxCommandPanelButton();
				
				button.Click += new EventHandler(this.button_Click);
				this.Controls.Add(button);
			}

			// Update the properties of each button
			for (int index = 0; index < count; index ++)
			{
				FxCommandPanelButton button = (FxCommandPanelButton) this.Controls[index];
				FxClassCommandInfo commandInfo = (FxClassCommandInfo) commands[index];

				button.CommandInfo = commandInfo;
				SetButtonProperties(button, (FxCommandProperties) commandProperties[index]); 
			}
			layoutRequired = true;
			CalculateMetrics();
			if (layoutRequired)
			{
				LayoutCommands();
			}
		}

		void commandPanel_CommandPropertiesChanged(object sender, FxCommandPropertiesChangedEventArgs args)
		{
			// CommandIndex addresses Controls directly, relying on one button per command in the
			// same order.
			FxCommandPanelButton button = (FxCommandPanelButton) this.Controls[args.CommandIndex];

			// Only a visibility flip or a caption change affects size; an Enabled change alone
			// needs no relayout.
			if (SetButtonProperties(button, args.CommandProperties))
			{
				layoutRequired = true;
				CalculateMetrics();
				if (layoutRequired)
				{
					LayoutCommands();
				}
			}
		}

		bool SetButtonProperties(FxCommandPanelButton button, FxCommandProperties properties)
		{
			// Metrics are invalid on the first assignment or whenever visibility flips.
			bool invalidateMetrics = (button.Properties == null || (button.Properties.Visible && !properties.Visible) || (!button.Properties.Visible && properties.Visible));

			button.Properties = properties;
			button.Visible = properties.Visible;
			// Hidden buttons keep their old Enabled state and text; they are neither measured nor
			// positioned.
			if (properties.Visible)
			{
				button.Enabled = properties.Enabled;
				invalidateMetrics |= SetButtonText(button, properties.Caption);
			}
			return invalidateMetrics;
		}

		bool SetButtonText(FxCommandPanelButton button, string text)
		{
			bool invalidateMetrics = false;
			string newText = (string) button.Text;

			// Localizable text keeps its untranslated form in Tag and displays the translation;
			// plain text clears Tag.
			if (FxTranslator.IsLocalizable(text))
			{
				button.Tag = text;
				newText = FxFramework.Framework.Translator.GetLocalizedString(text);
			}
			else
			{
				button.Tag = null;
				newText = text;
			}
			if ((string) button.Text != newText)
			{
				button.Text = newText;
				invalidateMetrics = true;
			}
			return invalidateMetrics;
		}

		#region IFxTile Members

		public bool TileVisible
		{
			get
			{
				if (!validMetrics)
				{
					CalculateMetrics();
				}
				return commandPanelVisible;
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				return FxWidthStyle.MinWidth;
			}
		}

		public override int MinWidth
		{
			get
			{
				if (!validMetrics)
				{
					CalculateMetrics();
				}
				return minWidth;
			}
		}

		public override FxHeightStyle HeightStyle
		{
			get
			{
				return FxHeightStyle.MinHeight;
			}
		}

		public override int MinHeight
		{
			get
			{
				if (!validMetrics)
				{
					CalculateMetrics();
				}
				return minHeight;
			}
		}

		/// <summary>
		/// A Vertical setting on the property attribute wins. Otherwise docking to Top or Bottom
		/// means horizontal, and any other dock means vertical.
		/// </summary>
		bool Vertical
		{
			get
			{
				bool vertical;

				if (PropertyViewer != null)
				{
					FxPropertyAttribute propertyAttribute = PropertyViewer.Property.GetFxPropertyAttribute(((FxPropertyViewer) PropertyViewer).ObjectViewer.ClassInfo);

					if (propertyAttribute._Vertical != null)
					{
						vertical = propertyAttribute.Vertical;
					}
					else
					{
						vertical = PropertyViewer.Dock != DockStyle.Top && PropertyViewer.Dock != DockStyle.Bottom;
					}
				}
				else
				{
					vertical = this.Dock != DockStyle.Top && this.Dock != DockStyle.Bottom;
				}
				return vertical;
			}
		}

		/// <summary>
		/// Recomputes counts, spans and button size from the visible buttons, then derives the
		/// minimum width and height.
		/// </summary>
		void CalculateMetrics()
		{
			bool tileVisible = false;

			visibleBeginningButtons = 0;
			visibleEndButtons = 0;
			spans = 1;
			Graphics graphics = null;
			buttonSize = Size.Empty;
			try
			{
				for (int index = 0; index < this.Controls.Count; index ++)
				{
					FxCommandPanelButton button = (FxCommandPanelButton) this.Controls[index];

					if (button.Properties.Visible)
					{
						if (!tileVisible)
						{
							tileVisible = true;

							// A Graphics is created only once a visible button exists; with none
							// visible, nothing is measured and the tile is hidden.
							graphics = FxViewer.GetGraphics(this);
							spans = Math.Max(1, button.CommandInfo.DeclaringClassInfo.FxClassAttribute.CommandSpans);
						}
						if (button.CommandInfo.FxCommandAttribute.LayoutAtEnd)
						{
							visibleEndButtons ++;
						}
						else
						{
							visibleBeginningButtons ++;
						}

						Size stringSize = graphics.MeasureString(button.Text, button.Font).ToSize();

						buttonSize.Width = Math.Max(stringSize.Width, buttonSize.Width);
						buttonSize.Height = Math.Max(stringSize.Height, buttonSize.Height);
					}
				}
			}
			finally
			{
				// The finally block disposes the Graphics even if measuring throws.
				if (graphics != null)
				{
					graphics.Dispose();
					graphics = null;
				}
			}
			// Width gets Separation on both sides, height only once; ButtonSize is the floor.
			buttonSize.Width = Math.Max(ButtonSize.Width, buttonSize.Width + 2 * Separation.Width);
			buttonSize.Height = Math.Max(ButtonSize.Height, buttonSize.Height + Separation.Height);

			// Ceiling division: 5 beginning buttons with spans 2 gives (5+1)/2 = 3 rows.
			int maxRows = (visibleBeginningButtons + spans - 1) / spans;
			int maxEndRows = (visibleEndButtons + spans - 1) / spans;
			int rowSeparators = Math.Max(0, maxRows - 1);
			int endRowSeparators = Math.Max(0, maxEndRows - 1);
			int totalRows = maxRows + maxEndRows;
			int totalRowSeparators = rowSeparators + endRowSeparators;

			// When both groups exist, two extra separators are added.
			if (maxRows > 0 && maxEndRows > 0)
			{
				totalRowSeparators += 2;		// One for the group of Beginning buttons, one for the group of End buttons
			}

			int width = 0;
			int height = 0;

			// Vertical means spans columns across and rows stacked downward; horizontal swaps the
			// axes. Example: spans 2, buttonSize 80x24, ButtonSeparation 4x4, 3 beginning rows and
			// 1 end row. Width = 2*80+4 = 164; separators = 2+0+2 = 4; height = 4*24+4*4 = 112.
			if (Vertical)
			{
				width = spans * buttonSize.Width + Math.Max(0, spans - 1) * ButtonSeparation.Width;
				height = totalRows * buttonSize.Height + totalRowSeparators * ButtonSeparation.Height;
			}
			else
			{
				height = spans * buttonSize.Height + Math.Max(0, spans - 1) * ButtonSeparation.Height;
				width = totalRows * buttonSize.Width + totalRowSeparators * ButtonSeparation.Width;
			}

			// Layout is requested on the first calculation, on a visibility change, or when a
			// visible panel's size differs.
			bool invalidateMetrics = !validMetrics || commandPanelVisible != tileVisible ||
				(commandPanelVisible && (minWidth != width || minHeight != height));

			// Assigns and then tests: the visibility is stored, and the minimum sizes are updated
			// only while visible.
			if (commandPanelVisible = tileVisible)
			{
				minWidth = width;
				minHeight = height;
			}
			validMetrics = true;
			if (invalidateMetrics)
			{
				// When hosted in a PropertyViewer, that viewer is the tile reported for relayout.
				IFxTile tile = (PropertyViewer != null ? (IFxTile) PropertyViewer : (IFxTile) this);

				FireLayoutRequired(tile);
			}
		}

		void LayoutCommands()
		{
			if (!validMetrics)
			{
				CalculateMetrics();
			}
			if (commandPanelVisible)
			{
				int beginningPosition = 0;
				// End buttons count down from visibleEndButtons, so the last end button gets
				// position 0 at the far corner and the group keeps its order. With 3 end buttons
				// and spans 1, the buttons get positions 2, 1, 0.
				int endPosition = visibleEndButtons;

				for (int index = 0; index < this.Controls.Count; index ++)
				{
					FxCommandPanelButton button = (FxCommandPanelButton) this.Controls[index];

					if (button.Properties.Visible)
					{
						int position;
						bool layAtEnd = button.CommandInfo.FxCommandAttribute.LayoutAtEnd;

						if (layAtEnd)
						{
							position = endPosition = endPosition - 1;
						}
						else
						{
							position = beginningPosition ++;
						}
						// Position splits into column = position % spans and row = position /
						// spans. Example: spans 2, position 3 gives column 1, row 1.
						int column = position % spans;
						int row = position / spans;
						Point point = Point.Empty;

						if (Vertical)
						{
							// End buttons are measured back from the right and bottom edges,
							// inside DockPadding; beginning buttons go forward from the top-left.
							point.X = (layAtEnd ? this.Width - DockPadding.Right - buttonSize.Width - column * (buttonSize.Width + ButtonSeparation.Width)
								: DockPadding.Left + column * (buttonSize.Width + ButtonSeparation.Width));
							point.Y = (layAtEnd ? this.Height - DockPadding.Bottom - buttonSize.Height - row * (buttonSize.Height + ButtonSeparation.Height)
								: DockPadding.Top + row * (buttonSize.Height + ButtonSeparation.Height));
						}
						else
						{
							point.X = (layAtEnd ? this.Width - DockPadding.Right - buttonSize.Width - row * (buttonSize.Width + ButtonSeparation.Width)
								: DockPadding.Left + row * (buttonSize.Width + ButtonSeparation.Width));
							point.Y = (layAtEnd ? this.Height - DockPadding.Bottom - buttonSize.Height - column * (buttonSize.Height + ButtonSeparation.Height)
								: DockPadding.Top + column * (buttonSize.Height + ButtonSeparation.Height));
						}
						button.Bounds = new Rectangle(point, buttonSize);
					}
				}
			}
			layoutRequired = false;
		}

		public int MaxPerRow
		{
			get
			{
				return 1;
			}
		}

		DockPaddingEdges IFxTile.DockPadding
		{
			get
			{
				return this.DockPadding;
			}
		}
		#endregion		

		/// <summary>
		/// The button's index in Controls is the command index. Invoke returns a failure instead of
		/// throwing, and the failure is shown as a warning with a localizable title key.
		/// </summary>
		void button_Click(object sender, EventArgs e)
		{
			FxCommandPanelButton button = (FxCommandPanelButton) sender;
			FxCommandPanel commandPanel = (FxCommandPanel) this.Value;
			Exception exception = commandPanel.Invoke(this.Controls.IndexOf(button), null);

			if (exception != null)
			{
				((FxFramework) FxFramework.Client).ApplicationMessages.ShowMessageBox(exception.Message, exception.InnerException, "!strMessageBoxTitleError",
					MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
			}
		}

		private void FxCommandPanelContentViewer_DockChanged(object sender, EventArgs e)
		{
			layoutRequired = true;
			CalculateMetrics();
			if (layoutRequired)
			{
				LayoutCommands();
			}
		}

		/// <summary>
		/// Only repositions; the minimum size does not depend on the viewer's own size.
		/// </summary>
		private void FxCommandPanelContentViewerSizeChanged(object sender, System.EventArgs e)
		{
			LayoutCommands();
		}

		#region IFxViewer Members

		Rectangle IFxTile.Bounds { get { return this.Bounds; } set
		{
			this.Bounds = value;
		}}

		int IFxViewer.Width
		{
			set
			{
				this.Width = value;
			}
			get
			{
				return Width;
			}
		}

		int IFxViewer.Height
		{
			set
			{
				this.Height = value;
			}
			get
			{
				return Height;
			}
		}
		#endregion
	}

	/// <summary>
	/// Button that keeps the properties and class command info it was bound to; the viewer reads
	/// them back for visibility, caption and end placement.
	/// </summary>
	public class FxCommandPanelButton : FxButton
	{
		FxCommandProperties					properties;
		FxClassCommandInfo					commandInfo;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose (disposing );
		}

		internal FxCommandProperties Properties
		{
			get
			{
				return properties;
			}
			set
			{
				properties = value;
			}
		}

		internal FxClassCommandInfo CommandInfo
		{
			get
			{
				return commandInfo;
			}
			set
			{
				commandInfo = value;
			}
		}
	}
}
