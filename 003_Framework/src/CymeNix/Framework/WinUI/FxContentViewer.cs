/*
 * Holds the value shown by a single-property viewer, together with its owning property viewer,
 * style, label colour and current validation error. Subclasses raise ValueChanged through
 * FireValueChanged and report errors through SetValid. They wrap their own programmatic edits in
 * DisableValueChanged and EnableValueChanged so those edits raise no ValueChanged. On dispose the
 * value is reset to FxNothing.Nothing through the virtual setter before the components are
 * released.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using CymeNix.Framework.UI;
using System.Drawing;

namespace CymeNix.Framework.WinUI
{
	public class FxContentViewer : FxViewer, IFxContentViewer, IFxViewer
	{
		private System.ComponentModel.Container components = null;
		private IFxPropertyViewer propertyViewer;		
		private FxViewerStyle viewerStyle;
		private object _value;				
		/// <summary>
		/// This is a nesting counter, so every DisableValueChanged call needs a matching
		/// EnableValueChanged; ValueChanged fires only while the count is exactly zero.
		/// </summary>
		private int disableValueChangedCount = 0;		

		/// <summary>
		/// Color.Empty means no label colour has been assigned.
		/// </summary>
		private Color labelColor = Color.Empty;

		public FxContentViewer()
		{   
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{   
			if (disposing)
			{                              
				// Going through the virtual Value setter lets subclass overrides react to
				// FxNothing, for example by disabling their child control.
				if(!(_value is FxNothing))
				{
					Value = FxNothing.Nothing;
				}
					
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );			
		}		

		private void InitializeComponent()
		{			
			// 
			// FxContentViewer
			// 
			this.Name = "FxContentViewer";
		}		

		public virtual Color LabelForeColor
		{
			get 
			{ 
				return labelColor; 
			}
			set
			{
				// Repainting only on a real change avoids redundant Invalidate calls when the same
				// colour is assigned again.
				if (labelColor!=value)
				{
					labelColor=value;
					Invalidate();
				}
			}
		}		         

		/// <summary>
		/// Defaults to the shared button size of 80 x 24; subclasses override it with their own
		/// metrics.
		/// </summary>
		public override int MinWidth
		{
			get
			{				
				return ButtonSize.Width;
			}
		}

		public override int MinHeight
		{
			get
			{				
				return ButtonSize.Height;
			}
		}
			

		public virtual IFxPropertyViewer PropertyViewer
		{
			get 
			{ 
				return propertyViewer;
			}
			set
			{				
				propertyViewer=value;				
			}
		}
				

		public virtual FxViewerStyle ViewerStyle
		{  
			get 
			{ 
				return viewerStyle; 
			}
			set
			{
				viewerStyle=value;
			}
		}

		/// <summary>
		/// Derived from ViewerStyle and has no setter; change it by assigning ViewerStyle.
		/// </summary>
		public bool ReadOnly
		{
			get 
			{
				return viewerStyle==FxViewerStyle.ReadOnly; 
			}					
		}
			
		public virtual object Value
		{
			get 
			{ 
				return _value; 
			}
			set
			{									
				_value=value;
			}
		}

		internal void EnableValueChanged()
		{
			disableValueChangedCount--;
		}

		internal void DisableValueChanged()
		{
			disableValueChangedCount++;
		}			

		public event EventHandler ValueChanged;
		protected void FireValueChanged(object sender,EventArgs e)
		{			
			// Always reports this and EventArgs.Empty, whatever sender and arguments were passed
			// in.
			if (ValueChanged!=null && disableValueChangedCount==0)
				ValueChanged(this,EventArgs.Empty);
		}

		private FxException valid=null;
		public FxException Valid
		{
			get
			{
				return valid;
			}
		}

		protected void SetValid(FxException valid)
		{
			// The comparison is by reference, so a fresh FxException with the same message still
			// counts as a change and raises ValidChanged again.
			if(this.valid!=valid)
			{
				this.valid=valid;
				if (ValidChanged!=null)
				{
					ValidChanged(this,EventArgs.Empty);
				}
			}
		}

		public event EventHandler ValidChanged;
		/// <summary>
		/// Unlike FireValueChanged, this forwards the caller's sender and arguments unchanged.
		/// </summary>
		protected void FireValidChanged(object sender,EventArgs e)
		{			
			if (ValidChanged!=null)
			{
				ValidChanged(sender,e);
			}
		}

		/// <summary>
		/// Empty hook for subclasses that buffer edits.
		/// </summary>
		public virtual void ApplyChanges()
		{			
		}

		/// <summary>
		/// Lanza el método relacionado con la propiedad
		/// </summary>
		public void FireClicked()
		{						
			// PropertyViewer must be an FxPropertyViewer. Nothing happens unless its object viewer
			// holds a non-empty IList; the clicked method is then invoked with no arguments on the
			// first item only.
			if(((FxPropertyViewer)PropertyViewer).ObjectViewer.Value is System.Collections.IList)
			{
				System.Collections.IList listSelectedItems = (System.Collections.IList)(((FxPropertyViewer)PropertyViewer).ObjectViewer.Value);
				if(listSelectedItems.Count>0)
				{
					if(PropertyViewer.Property.PropertyClickedMethodInfo!=null)
					{
						PropertyViewer.Property.PropertyClickedMethodInfo.Invoke(listSelectedItems[0],new object[0]);						
					}                                        
				}
			}
		}	

		/// <summary>
		/// Reimplements the interface members by mapping them straight onto the control's own Width
		/// and Height.
		/// </summary>
		int IFxViewer.Width
		{
			get
			{
				return this.Width;
			}
			set
			{
				this.Width = value;
			}
		}

		int IFxViewer.Height
		{
			get
			{
				return this.Height;
			}
			set
			{
				this.Height = value;
			}
		}
	}
}
