/*
 * Shows one property as text by building a single child control from the property's
 * FxPropertyAttribute: a transparent Label, an FxNumericUpDown for spin buttons, a LinkLabel for
 * links, or otherwise an FxTextBox, docked to fill. PropertyViewer must be assigned before Value,
 * ViewerStyle or the size properties are used, because they all read that control or the property.
 * Placeholder values (FxNothing, FxSeveral) are stored in the control's Tag, and Translate turns
 * them into localized text while ValueChanged is suppressed. Every text change runs validation:
 * ValueChanged is raised only when the text is valid, and Valid is updated every time.
 */
using System;
using System.Windows.Forms;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CymeNix.Framework.WinUI
{
	public class FxTextContentViewer : FxContentViewer
	{
		/// <summary>
		/// A non-null Tag on this control marks it as showing a placeholder label rather than real
		/// data.
		/// </summary>
		private Control ctlContent;
		/// <summary>
		/// Holds the text found between the link tags of the last linked value; the link click
		/// handler opens it.
		/// </summary>
		private string linkText = "";

		private System.ComponentModel.IContainer components;

		public FxTextContentViewer()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}				

		#region Código generado por el Diseñador de componentes
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FxTextContentViewer
			// 
			this.Name = "FxTextContentViewer";
			this.Size = new System.Drawing.Size(150, 20);
			this.ResumeLayout(false);

		}
		#endregion

		public override void Translate()
		{
			if(ctlContent!=null && ctlContent.Tag!=null)
			{			
				// Suppression stops ValueChanged, but the TextChanged handler still runs
				// validation and may still update Valid.
				DisableValueChanged();

				if(ctlContent.GetType()!=typeof(FxNumericUpDown))
				{
					ctlContent.Text=FxFramework.Framework.Translator.GetLocalizedString((string)ctlContent.Tag);
				}
				else
				{
					// A numeric up-down is given "0" instead of the localized label text.
					ctlContent.Text="0";
				}
				
				EnableValueChanged();
			}
		}

		/// <summary>
		/// Precedence is: an explicit attribute Width, then multiline (80), then spin button (50),
		/// then plain text (80). For example, Width 0 with Multiline off and SpinButton on gives
		/// 50.
		/// </summary>
		public override int MinWidth
		{
			get
			{
				if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width>0)
				{
					return ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width;
				}
				else
				{
					if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Multiline)
					{
						return MultiTextSize.Width;
					}
					else
					{
						if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.SpinButton)
						{
							return SpinButtonSize.Width;
						}
						else
						{
							return TextSize.Width;
						}
					}
				}				
			}
		}

		/// <summary>
		/// Multiline text is two rows high (40); any other kind is one row (20).
		/// </summary>
		public override int MinHeight
		{
			get
			{
				if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Multiline)
				{
					return MultiTextSize.Height;
				}
				else
				{
					return TextSize.Height;
				}
			}
		}

		/// <summary>
		/// Only multiline properties that are also flagged IsHeightVariable may grow vertically.
		/// </summary>
		public override FxHeightStyle HeightStyle
		{
			get
			{
				if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Multiline)
				{
					if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.IsHeightVariable)
					{
						return FxHeightStyle.Variable;
					}
					else
					{
						return FxHeightStyle.Fixed;
					}
				}
				else
				{
					return FxHeightStyle.Fixed;
				}
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{				
				FxWidthStyle widthStyle=FxWidthStyle.Variable;
				// A spin button or an explicit width pins the width; anything else may stretch.
				if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.SpinButton || ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width>0)
				{
					widthStyle=FxWidthStyle.Fixed;
				}
				return widthStyle;
			}
		}		

		public override IFxPropertyViewer PropertyViewer
		{
			get
			{
				return base.PropertyViewer;
			}
			set
			{
				// Only the up-down and text-box branches set this to true, so label and link
				// viewers are not tab stops.
				bool tabStop=false;
				// Assigned first because later branches read PropertyViewer rather than value.
				base.PropertyViewer=value;
		
				if(((FxClassPropertyInfo)value.Property).FxPropertyAttribute.Transparent)
				{
					Label lbl = new Label();
					lbl.TextAlign = ((FxClassPropertyInfo)value.Property).FxPropertyAttribute.Alignment;
					lbl.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Transparent);
					// KnownColor.Transparent means no colour was configured. The colour is stored
					// on the property viewer's LabelForeColor and then copied to the label.
					if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.ForeColor!=System.Drawing.KnownColor.Transparent)
					{
						((IFxContentViewer)PropertyViewer).LabelForeColor =System.Drawing.Color.FromKnownColor(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.ForeColor);
						lbl.ForeColor = ((IFxContentViewer)PropertyViewer).LabelForeColor;
					}	
					ctlContent=lbl;	
				}
				else
				{
					if(((FxClassPropertyInfo)value.Property).FxPropertyAttribute.SpinButton)
					{
						tabStop=true;
						FxNumericUpDown increment = new FxNumericUpDown();
						ctlContent=increment;
						// The range limits are applied only when the attribute supplies them,
						// after conversion to decimal.
						if(((FxClassPropertyInfo)value.Property).FxPropertyAttribute.MinValue!=null)
						{						
							increment.Minimum = Convert.ToDecimal(((FxClassPropertyInfo)value.Property).FxPropertyAttribute.MinValue);
						}
						if(((FxClassPropertyInfo)value.Property).FxPropertyAttribute.MaxValue!=null)
						{					
							increment.Maximum= Convert.ToDecimal(((FxClassPropertyInfo)value.Property).FxPropertyAttribute.MaxValue);
						}									
					}
					else
					{
						if(((FxClassPropertyInfo)value.Property).FxPropertyAttribute.Link)
						{
							LinkLabel lbl = new LinkLabel();
							lbl.TextAlign = ((FxClassPropertyInfo)value.Property).FxPropertyAttribute.Alignment;
							lbl.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Transparent);
							lbl.LinkColor = System.Drawing.Color.Blue;
							lbl.Font = new Font(lbl.Font, FontStyle.Underline);
							// Clicking opens linkText, which the Value setter extracts from tagged
							// values.
							lbl.LinkClicked += new LinkLabelLinkClickedEventHandler(lblContent_LinkClicked);
							ctlContent = lbl;
						}
						else
						{
							tabStop=true;
							FxTextBox txtBox = new FxTextBox();
							ctlContent=txtBox;
							txtBox.TextAlign = ((FxClassPropertyInfo)PropertyViewer.Property).HorizontalAlignment;
							if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Multiline)
							{
								txtBox.Multiline=true;
								txtBox.ScrollBars =ScrollBars.Both;
							}				
							if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.ForeColor!=System.Drawing.KnownColor.Transparent)
							{					
								((IFxContentViewer)PropertyViewer).LabelForeColor =System.Drawing.Color.FromKnownColor(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.ForeColor);
							}	
							// MaxLength comes from the attribute Length, and Encrypted properties
							// are masked with '*'.
							txtBox.MaxLength=((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Length;
							if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Encrypted)
							{
								txtBox.PasswordChar='*';
							}
						}																
					}
				}

				// The handler is attached only after the control is configured, so earlier
				// settings do not trigger validation.
				ctlContent.TextChanged+=new EventHandler(ctlContent_TextChanged);
				ctlContent.Dock = DockStyle.Fill;
				ctlContent.Name = "ctlContent";
				Controls.Add(ctlContent);
				TabStop=tabStop;
			}
		}

		private void lblContent_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Internal quotes are removed and the whole link is wrapped in quotes, so IExplore
			// receives it as a single argument.
			System.Diagnostics.Process.Start("IExplore", "\"" + linkText.Replace("\"", "") + "\"");
		}
				

		public override object Value
		{
			get
			{                                      
				// Without a placeholder this returns the control's current text as a string, not
				// the object last assigned; with a placeholder it returns that placeholder object.
				if(null==ctlContent.Tag)
				{
					return ctlContent.Text;
				}
				else
				{
					return base.Value;
				}
			}
			set
			{						
				// The base field keeps the original value, including any link tags that are
				// removed below for display.
				base.Value=value;
				if(value is FxNothing)
				{
					// FxNothing shows its localized label and disables the control.
					ctlContent.Tag =FxNothing.LocalizableLabel;				
					Translate();
					ctlContent.Enabled=false;
				}
				else
				{
					if(value is FxSeveral)
					{
						// FxSeveral shows its label but stays enabled, because the line after this
						// branch re-enables the control.
						ctlContent.Tag =FxSeveral.LocalizableLabel;				
						Translate();
					}
					else
					{
                        if (ctlContent is LinkLabel && value != null)
                        {
                            string strValue = value.ToString();
                            if (strValue.Contains(startLinkTag) && strValue.Contains(endLinkTag))
                            {
                                int index = strValue.IndexOf(startLinkTag);
                                // Example: "Open<link_key>abc</link_key>" gives index 4, so the
                                // content starts at 14 and the end tag is at 17. The length is 17
                                // - 4 - 11 + 1 = 3, giving "abc", and the displayed text becomes
                                // "Open"; anything after the end tag is dropped.
                                linkText = strValue.Substring(index + startLinkTag.Length, strValue.IndexOf(endLinkTag) - index- endLinkTag.Length + 1);
                                value = strValue.Substring(0, index);
                            }                            
                        }
						// Clearing Tag first means the getter returns the new text. Setting Text
						// here is not suppressed, so a valid value raises ValueChanged.
						ctlContent.Tag=null;                        
						ctlContent.Text=value==null?null:((FxClassPropertyInfo)PropertyViewer.Property).GetTextForValue(value);
					}
					ctlContent.Enabled=true;
				}
			}
		}
							
		public override FxViewerStyle ViewerStyle
		{
			get 
			{ 
				return base.ViewerStyle; 
			}
			set
			{
				base.ViewerStyle=value;
				// Only a text box honours the read-only style; labels and up-downs ignore it.
				if(ctlContent is FxTextBox)
				{
					((FxTextBox)ctlContent).ReadOnly=ReadOnly;
				}
			}
		}


		private void ctlContent_TextChanged(object sender, EventArgs e)
		{
			FxClientClassPropertyInfo propertyInfo=PropertyViewer.Property;
			FxException invalid=null;			
			
			if(!((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.SpinButton)
			{						
				// Shrinks the viewer to the maximum character count times the width of "Q": with
				// MaxChars 10 and an 8-pixel "Q", a 150-pixel viewer becomes 80 wide.
				if(propertyInfo.MaxChars*MaxMeasureString(1)<this.Width)
				{
					this.Width = propertyInfo.MaxChars*MaxMeasureString(1);
				}
				if(propertyInfo.IsNumeric)
				{
					System.Type type = ((FxClassPropertyInfo)(PropertyViewer.Property)).Property.PropertyType;
					string pattern;
					if(type==typeof(float) || type==typeof(double))
					{
						string numberDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;						
						// With "." as the culture separator, this accepts "-12", "12.5", "12." and
						// ".5"; a bare "-" fails.
						pattern="(^-?\\d\\d*\\"+numberDecimalSeparator+"\\d*$)|(^-?\\d\\d*$)|(^-?\\"+numberDecimalSeparator+"\\d\\d*$)";
					}
					else
					{
						pattern = @"(^-?\d\d*$)";										 
					}				
					Regex regex = new Regex(pattern,RegexOptions.IgnoreCase);
					Match match = regex.Match(ctlContent.Text);
					if (match.Success)
					{
						try
						{
							// The text is converted to the property's own type and checked against
							// MinValue and MaxValue inclusively; any exception from conversion or
							// comparison is reported as an interval error.
							IComparable number=(IComparable)System.Convert.ChangeType(ctlContent.Text,type);
							invalid=number.CompareTo(propertyInfo.MinValue)>=0 && number.CompareTo(propertyInfo.MaxValue)<=0?null:new FxException("!strExceptionInvalidInterval");							
						}
						catch
						{
							invalid=new FxException("!strExceptionInvalidInterval");
						}
					}
					else
					{
						invalid=new FxException("!strExceptionInvalidNumberFormat");						
					}
				}
				else
				{					
					// Empty text is an error unless the attribute allows null.
					invalid=ctlContent.Text!="" || ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Nullable?null:new FxException("!strExceptionDataCanNotNull");					
				}							
			}
			else
			{
				// Spin-button properties are never marked invalid. A non-integer or FxNothing
				// value is reset to "0" through the Value setter, which changes the text and
				// re-enters this handler.
				if(propertyInfo.IsNumeric)
				{
					if(Value is FxNothing)
					{
						Value="0";
					}
					try
					{
						System.Convert.ToInt32(Value);
					}catch(Exception)
					{
						Value="0";						
					}
				}
			}
						
			if (null==invalid)
			{
				FireValueChanged(this,e);
			}
			
			// Runs whether or not the text is valid, so clearing a previous error also raises
			// ValidChanged.
			SetValid(invalid);						
		}		
	}
}
