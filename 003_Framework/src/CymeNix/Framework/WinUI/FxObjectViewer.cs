/*
 * Builds a Windows Forms viewer for one or several framework objects from reflection metadata,
 * then keeps the on-screen controls and the objects in step. Prepare checks the session's access
 * level, may lower the requested style, and fills a tiled layout with property viewers and command
 * panels for each section. Prepare is meant to run first, because assigning Value only refreshes
 * the property viewers, section tabs and command panels that Prepare created. Setting Value
 * unhooks the previous objects, rebuilds the object list, hooks object and property events and
 * refreshes each property viewer. Edits flow back immediately on change or leave, or in bulk
 * through ApplyChanges, which validates, copies values and saves when there is no parent object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// A content viewer whose single docked panel hosts the tiled or tabbed layout that Prepare
	/// builds.
	/// </summary>
	public class FxObjectViewer: FxContentViewer, IFxObjectViewer, IFxContentViewer, IFxTile, IFxViewer
	{
		/// <summary>
		/// Keyed by property name. Dictionary.Add throws on a duplicate key, so a property name may
		/// appear only once across all sections.
		/// </summary>
		public					Dictionary<string,FxPropertyViewer> 		propertyViewers 		= new Dictionary<string,FxPropertyViewer>();
		private					FxClassInfo 									classInfo;
		protected				Panel										pnlContent;
		/// <summary>
		/// Either a tab control or a bare tiled viewer, chosen in Prepare. The size and style
		/// properties below delegate to it, so they need Prepare to have run.
		/// </summary>
		protected				IFxTile										mainTile;
		/// <summary>
		/// Created lazily, only when a named section has something to show.
		/// </summary>
		private					FxTiledTabControl							sections;
		/// <summary>
		/// Exists only in EditList style when the accept and cancel buttons are not hidden.
		/// </summary>
		private                 FxOldCommandPanel                           viewerCommands;
		private					Button										acceptButton;
		private					Button										cancelButton;
		private					FxObject									parentObject;
		/// <summary>
		/// The objects currently shown. It is null whenever the assigned Value is not enumerable.
		/// </summary>
		private					List<FxObject>								listValue;
        /// <summary>
        /// Each panel's FxCommandPanel receives the current object list on every Value assignment.
        /// </summary>
        private List<FxCommandPanelContentViewer> commandPanels = new List<FxCommandPanelContentViewer>();
		/// <summary>
		/// Set by ApplyChanges to the objects that were written to.
		/// </summary>
		private	FxObject[]	editedObjects;
		private IContainer components;

		public FxObjectViewer()
		{
			InitializeComponent();
			// Stays false until Prepare finds at least one focusable control.
			TabStop = false;
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// Assigning FxNothing runs the Value setter, which unhooks events from the current
				// objects and removes this viewer from them before disposal.
				if ( ! ( Value is FxNothing ) ) Value = FxNothing.Nothing;
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlContent = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// pnlContent
			// 
			this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlContent.Location = new System.Drawing.Point(0, 0);
			this.pnlContent.Name = "pnlContent";
			this.pnlContent.Size = new System.Drawing.Size(150, 150);
			this.pnlContent.TabIndex = 0;
			this.pnlContent.Text = "pnlContent";
			// 
			// FxObjectViewer
			// 
			this.Controls.Add(this.pnlContent);
			this.Name = "FxObjectViewer";
			this.ResumeLayout(false);

		}
		#endregion

		public FxClassInfo ClassInfo{ get{ return classInfo; } }
		
		internal Bitmap Icon{ get{ return classInfo.FormIcon; } }
		internal string ObjectName{ get{ return classInfo.FxClassAttribute.ObjectName; } }

		/// <summary>
		/// Adds the non-client overhead to the tile's minimum. Example: tile minimum 200, control
		/// height 210, display rectangle height 200, result 210.
		/// </summary>
		public override int MinHeight{ get{ return ((IFxViewer)mainTile).MinHeight + this.Height - this.DisplayRectangle.Height; } }
		public override int MinWidth{ get{ return ((IFxViewer)mainTile).MinWidth + this.Width - this.DisplayRectangle.Width; } }
		public override FxWidthStyle WidthStyle{ get{ return ((IFxViewer)mainTile).WidthStyle; } }
		public override FxHeightStyle HeightStyle{ get{ return ((IFxViewer)mainTile).HeightStyle; } }
		public int MaxPerRow{ get{ return classInfo.FxClassAttribute.MaxPerRow; } }
		public bool TileVisible	{ get{ return mainTile.TileVisible; } }
		public IButtonControl AcceptButton{ get{	return acceptButton; } }
		public IButtonControl CancelButton{ get{	return cancelButton; } }

		/// <summary>
		/// These are the button tags. ViewerCommandPressedHandler treats every tag other than
		/// Cancel as accept.
		/// </summary>
		private enum ViewerButton{ Accept=1, Cancel=2, Apply=-1 }

		/// <summary>
		/// Checks access, builds the container, and fills it. The requested style may be lowered:
		/// EditList falls back to Edit and Edit falls back to View when their checks fail.
		/// </summary>
		internal void Prepare(FxViewerStyle viewerStyle, FxClassInfo classInfo, bool mainTab, MessageBoxButtons messageBoxButtons, FxObject parent, bool hideAcceptCancelButtons)
		{
			SuspendLayout();
			pnlContent.SuspendLayout();
			
			// Check permissions first
			this.ViewerStyle = viewerStyle;
			this.classInfo = classInfo;
			this.parentObject = parent;
			bool	error = false;
			// A class marked NoUI, or a session with none of the read or edit bits, skips the
			// switch entirely and so ends in the denial exception.
			if( ! classInfo.FxClassAttribute.NoUI && ( classInfo.ClientSessionInfo.AccessLevel & (FxAccessLevel.ReadViewList|FxAccessLevel.ReadViewItem|FxAccessLevel.EditProperties) ) != 0 )
			{
				switch( viewerStyle )
				{
				// View is granted only when the class offers a view form and the session has both
				// read levels.
				case FxViewerStyle.View:
					if( 
						( classInfo.FxClassAttribute.Viewers & FxClassViewers.ViewForm ) == FxClassViewers.ViewForm 
						&& ( classInfo.ClientSessionInfo.AccessLevel & (FxAccessLevel.ReadViewList|FxAccessLevel.ReadViewItem) ) == (FxAccessLevel.ReadViewList|FxAccessLevel.ReadViewItem)
					) error = true;
					break;
				case FxViewerStyle.Edit :
					if( 
						( classInfo.FxClassAttribute.Viewers & (FxClassViewers.ViewForm|FxClassViewers.EditForm) ) == (FxClassViewers.ViewForm|FxClassViewers.EditForm) 
						&& ( classInfo.ClientSessionInfo.AccessLevel & (FxAccessLevel.ReadViewList|FxAccessLevel.ReadViewItem) ) == (FxAccessLevel.ReadViewList|FxAccessLevel.ReadViewItem)
						&& ( classInfo.ClientSessionInfo.AccessLevel & FxAccessLevel.EditProperties ) == FxAccessLevel.EditProperties
					){
						error = true;
					} else {
						// Edit checks failed, so the style is lowered to View and the View check
						// is retried. Both the field and the local change, so later code sees
						// View.
						ViewerStyle = viewerStyle = FxViewerStyle.View;
						goto case FxViewerStyle.View;
					}
					break;
				case FxViewerStyle.EditList :
					if( 
						( classInfo.FxClassAttribute.Viewers & (FxClassViewers.ViewForm|FxClassViewers.EditList) ) == (FxClassViewers.ViewForm|FxClassViewers.EditList) 
						&& ( classInfo.ClientSessionInfo.AccessLevel & FxAccessLevel.ReadViewList ) == FxAccessLevel.ReadViewList
						&& ( classInfo.ClientSessionInfo.AccessLevel & FxAccessLevel.EditProperties ) == FxAccessLevel.EditProperties
					){
						error = true;
					} else {
						// Example: EditList is requested for a class without the EditList flag but
						// with ViewForm and EditForm and full access. The style becomes Edit, and
						// Edit is granted.
						ViewerStyle = viewerStyle = FxViewerStyle.Edit;
						goto case FxViewerStyle.Edit;
					}
					break;
				}
			}
			// The flag ends true only when a case granted the possibly lowered style. Any other
			// outcome, including a style outside the three cases, raises the localized denial with
			// the collection name.
			if( ! error )	throw new FxException( "!strExceptionViewerDenied", new object[]{ classInfo.FxClassAttribute.CollectionName } );
			
			bool	hasControls = false;

			// Select Container
			FxTiledViewer		tiledViewer;
			Control				mainControl;
			// With mainTab set, the content goes into a flat-button tab control holding one
			// section named after the object. Without it, a bare tiled viewer gets the class's
			// border sizes.
			if( mainTab )
			{
				FxTiledTabControl		tabContainer = new FxTiledTabControl();
				tabContainer.TabAppearance = TabAppearance.FlatButtons;
				this.mainTile = tabContainer;
				mainControl = tabContainer;
				tiledViewer = tabContainer.GetSectionViewer( classInfo.FxClassAttribute.ObjectName );
			} else {
				tiledViewer = new FxTiledViewer();
				tiledViewer.SetTileBorder( classInfo.FxClassAttribute.LeftBorder, classInfo.FxClassAttribute.RightBorder, classInfo.FxClassAttribute.TopBorder, classInfo.FxClassAttribute.BottomBorder );
				this.mainTile = tiledViewer;
				mainControl = tiledViewer;
			}
			mainControl.Dock = DockStyle.Fill;
			((IFxViewer)this.mainTile).LayoutRequired += new EventHandler(mainTile_LayoutRequired);
			this.pnlContent.Controls.Add( mainControl );
			// PopulateViewer reads ViewerStyle, so it sees any style that was lowered above.
			this.PopulateViewer( tiledViewer, messageBoxButtons, ref hasControls, hideAcceptCancelButtons );
			// A diagnostic caption built from the hash code, the runtime type name, the final
			// style and the class name.
			this.Text = GetHashCode() + ": " + GetType().Name + ": " + viewerStyle + ": " + classInfo.ClassType.Name;
			this.TabStop = hasControls;
			this.pnlContent.ResumeLayout(); 
			ResumeLayout();

		}
		/// <summary>
		/// Passes a special key from the section tabs on to every non-null shown object.
		/// </summary>
		private void sections_SpecialKeyPressed(object sender, EventArgs e)
		{
			if( listValue != null )
			{
				foreach( FxObject _object in listValue )
				{
					if( _object != null ) _object.FireSpecialKeyPressed();
				}
			}
		}

		/// <summary>
		/// Each output is left null when nothing qualifies, which lets PopulateViewer skip empty
		/// sections.
		/// </summary>
		private void GetSectionControls( FxSectionInfo section, out IList<FxPropertyViewer> sectionProperties, out IList<FxClassCommandInfo> sectionCommands )
		{
			sectionProperties = null;
			sectionCommands = null;
			foreach( FxClientClassPropertyInfo propertyInfo in section.Properties )
			{
                FxPropertyAttribute attribute = propertyInfo.GetFxPropertyAttribute(classInfo);
                // Works out the effective style for each property. ReadOnly forces View.
                // EditInViewers raises the style to Edit, except in EditList over a class with
                // TopTableInfo, where it keeps EditList.
                FxViewerStyle _viewerStyle = ViewerStyle;
				if( attribute.ReadOnly ) _viewerStyle = FxViewerStyle.View;
				else if( attribute.EditInViewers )
				{
					if( ViewerStyle != FxViewerStyle.EditList || classInfo.TopTableInfo == null )_viewerStyle = FxViewerStyle.Edit;
				}
				// View maps to the ViewerView site. Edit and EditList both map to ViewerEdit.
				FxPropertySites		propertySites = _viewerStyle == FxViewerStyle.View ? FxPropertySites.ViewerView : FxPropertySites.ViewerEdit;
				if( ( attribute.Sites & propertySites ) == propertySites )
				{
					// A property must be readable to be viewed. Write-only properties pass only in
					// an editing style.
					if( propertyInfo.Property.CanRead || _viewerStyle != FxViewerStyle.View )
					{
						// Editing needs a setter, except for FxObject-typed and interface-typed
						// properties, which pass without one.
						if( propertyInfo.Property.CanWrite 
							|| typeof(FxObject).IsAssignableFrom( propertyInfo.Property.PropertyType )
							|| propertyInfo.Property.PropertyType.IsInterface 
							|| _viewerStyle == FxViewerStyle.View
						){
							// View requires both read levels on the property. Editing also
							// requires EditProperties.
							FxAccessLevel	propertyAccessLevel = _viewerStyle == FxViewerStyle.View ? (FxAccessLevel.ReadViewList|FxAccessLevel.ReadViewItem) : (FxAccessLevel.ReadViewList|FxAccessLevel.ReadViewItem|FxAccessLevel.EditProperties);
							if( ( propertyInfo.AccessLevel & propertyAccessLevel ) == propertyAccessLevel )
							{
								if( sectionProperties == null ) sectionProperties = new List<FxPropertyViewer>();
								FxPropertyViewer	propertyViewer = (FxPropertyViewer)FxFramework.Client.UiManager.GetNewPropertyViewer(_viewerStyle,propertyInfo,FxPropertyWrapperStyle.ViewerWrapper,attribute.HideAcceptCancelButtons);
								propertyViewer.ObjectViewer = this;
								propertyViewers.Add( propertyInfo.Property.Name, propertyViewer );
								sectionProperties.Add( propertyViewer );
								// Only scalar properties in Edit style write back live. They save
								// on leave when the class has TopTableInfo or the property edits
								// the whole field. Otherwise every value change is copied into the
								// objects.
								if( ! propertyInfo.Property.PropertyType.IsInterface 
									&& ! propertyInfo.Property.PropertyType.IsSubclassOf( typeof(FxObject) )
									&& _viewerStyle == FxViewerStyle.Edit 
								){
									if( classInfo.TopTableInfo != null || propertyInfo.FxPropertyAttribute.EditWholeField ) propertyViewer.Leave += new EventHandler( this.propertyViewer_LeaveHandler );
									else propertyViewer.ValueChanged +=  new EventHandler( this.PropertyViewerValueChangedHandler );
								}
							}
						}
					}
				}
			}

			foreach( FxClassCommandInfo commandInfo in section.Commands )
			{
				// View style shows ViewForm commands. Any other style shows EditForm commands.
				FxCommandSites	commandSites = ViewerStyle == FxViewerStyle.View ? FxCommandSites.ViewForm : FxCommandSites.EditForm;
				if( ( commandInfo.FxCommandAttribute.Sites & commandSites ) == commandSites )
				{
					if( sectionCommands == null ) sectionCommands = new List<FxClassCommandInfo>();
					sectionCommands.Add( commandInfo );
				}
			}
		}

		/// <summary>
		/// Adds the EditList button panel first, then the unnamed section's tiles and command
		/// panels, then the tab control for named sections. hasControls ends true if anything
		/// focusable was added.
		/// </summary>
		private void PopulateViewer( FxTiledViewer viewer, MessageBoxButtons messageBoxButtons, ref bool hasControls, bool hideAcceptCancelButtons )
		{
			// Manage commands panel
			if( ViewerStyle == FxViewerStyle.EditList && ! hideAcceptCancelButtons )
			{
				string			acceptCaption = "!strMethodAcceptCaption";
				string			cancelCaption = "!strMethodCancelCaption";
				bool			showCancelButton = true;
				// Only classes implementing IFxMessageBoxButtons adapt the buttons: YesNo swaps in
				// yes/no captions, and OK shows the accept button alone.
				if( typeof( IFxMessageBoxButtons ).IsAssignableFrom( classInfo.ClassType ) )
				{
					if( messageBoxButtons == MessageBoxButtons.YesNo )
					{
						acceptCaption = "!strMethodYesCaption";
						cancelCaption = "!strMethodNoCaption";
					}else if( messageBoxButtons == MessageBoxButtons.OK ) showCancelButton = false;
				}
				viewerCommands = new FxOldCommandPanel();
				viewerCommands.Dock = DockStyle.Bottom;
				viewerCommands.CommandPressed += new CommandPressedEventHandler( ViewerCommandPressedHandler );
				this.acceptButton = viewerCommands.AddCommand( ViewerButton.Accept, acceptCaption );
				if( showCancelButton )
				{
					this.cancelButton = viewerCommands.AddCommand( ViewerButton.Cancel, cancelCaption );
					// The cancel button closes the form through its DialogResult. The accept
					// button sets the result only after changes apply, in
					// ViewerCommandPressedHandler.
					this.cancelButton.DialogResult = DialogResult.Cancel;
				}
				viewer.AddTile( viewerCommands );
				hasControls = true;
			}

			// Add main viewer
			foreach( FxSectionInfo section in classInfo.ClientSessionInfo.Sections )
			{
				IList<FxPropertyViewer> sectionProperties;
				IList<FxClassCommandInfo> sectionCommands;
				this.GetSectionControls( section, out sectionProperties, out sectionCommands );
				if( sectionProperties != null || sectionCommands != null )
				{
					FxTiledViewer	currentViewer;
					// The unnamed section fills the top viewer directly. Each named section gets
					// its own tab page.
					if( section.Name == String.Empty )
					{
						currentViewer = viewer;
					} else {
						if( this.sections == null )
						{
							this.sections = new FxTiledTabControl();
							this.sections.TabAlignment				= classInfo.FxClassAttribute.TabAlignment;
							this.sections.TabAppearance				= classInfo.FxClassAttribute.TabAppearance;
							this.sections.ShowAboutBox				= classInfo.FxClassAttribute.ShowAboutBox;
							this.sections.Minimizable				= classInfo.FxClassAttribute.Minimizable;
							this.sections.Alignment					= classInfo.FxClassAttribute.LeftAlignment;
							this.sections.SelectedIndexChanged		+= new EventHandler( this.ViewerSectionChangedHandler );
							this.sections.BeforeSelectedIndexChanged+= new CancelEventHandler( this.BeforeViewerSectionChangedHandler );
							this.sections.SpecialKeyPressed			+= new EventHandler( this.sections_SpecialKeyPressed );
						}
						currentViewer = this.sections.GetSectionViewer( section.Name );
					}
					if( sectionProperties != null )
					{
						foreach( FxPropertyViewer propertyViewer in sectionProperties )
						{
							currentViewer.AddTile( propertyViewer );
							// hasControls becomes true at the first tab-stoppable property viewer
							// and then stays true.
							if( ! hasControls ) hasControls = propertyViewer.TabStop;
						}
					}
					if( sectionCommands != null )
					{
						// The panel is editable in any style but View. It is always added to the
						// top viewer, not the section's tab, and recorded so Value can hand it the
						// objects.
						FxCommandPanelContentViewer	commandPanel = new CymeNix.Framework.WinUI.FxCommandPanelContentViewer();
						commandPanel.Value = new FxCommandPanel( ViewerStyle != FxViewerStyle.View, section.Name );
						commandPanel.Dock = classInfo.FxClassAttribute.CommandDock;
						viewer.AddTile( commandPanel );
                        this.commandPanels.Add(commandPanel);
                        hasControls = true;
					}
				}
			}
			// The tab control is added after all top-level tiles.
			if( sections != null ) viewer.AddTile( sections );

		}

		public override object Value
		{
			get{ return base.Value; }
			// Unhooks the old objects, rebuilds the list, updates command panels, tab captions and
			// section states, hooks the new objects, and finally refreshes each property viewer.
			set
			{
				this.SuspendLayout();
				pnlContent.SuspendLayout();
				if( listValue != null )
				{
					foreach( FxObject obj in listValue )
					{
						UnHookEventsToObject( obj );
					}
				}
				base.Value = value;
				// Each element must be an FxObject. In EditList style, persistent objects without
				// pending changes are replaced by an edit clone. Dirty or non-persistent objects
				// are used as they are.
				if( value is IEnumerable )
				{
					this.listValue = new List<FxObject>();
					foreach( FxObject obj in (IEnumerable)value )
					{
						FxObject		fullObject = obj.GetFullObject();
						this.listValue.Add( ( this.ViewerStyle == FxViewerStyle.EditList && fullObject.IsPersistent && ! fullObject.Dirty ) ? fullObject.GetEditClone() : fullObject );
					}
				} else {
					this.listValue = null;
				}
                foreach (FxCommandPanelContentViewer cc in this.commandPanels)
                {
                    FxCommandPanel cp = cc.Value as FxCommandPanel;
                    if (cp != null)
                    {
                        cp.Objects = listValue;
                    }
                }
                // Main tab captions take the first object's Name if it is an FxDBObject, or its
                // Title if it is an FxDialogBox, when that value is not null.
                if (this.mainTile is FxTiledTabControl && listValue != null && listValue.Count > 0)
                {
                    FxDBObject _dbObject = listValue[0] as FxDBObject;
                    FxDialogBox _dialogBox = listValue[0] as FxDialogBox;
                    if ((_dbObject != null && _dbObject.Name != null) || (_dialogBox != null && _dialogBox.Title != null))
                    {
                        FxTiledTabControl _tabTiled = this.mainTile as FxTiledTabControl;
                        foreach (TabPage page in _tabTiled.TabPages)
                        {
                            page.Text = _dbObject != null ? _dbObject.Name : _dialogBox.Title;
                        }
                    }
                }

                // Replays each object's section states into the tabs. A state is taken from
                // SectionStates when stored, and defaults to Editable otherwise. Old and new are
                // passed equal, so only the new state is applied, and later objects override
                // earlier ones.
                if (sections != null)
				{
					foreach( TabPage sectionPage in sections.TabPages )
					{
						if( listValue != null )
						{
							foreach( FxObject obj in this.listValue )
							{
								FxObjectSectionStates	state = FxObjectSectionStates.Uneditable;
								if( obj.SectionStates.Contains( sectionPage.Name ) ) state = (FxObjectSectionStates)obj.SectionStates[sectionPage.Name];
								else if( obj != null ) state = FxObjectSectionStates.Editable;
								_object_SectionStateChanged( this, new FxSectionChangeStateEventArgs( sectionPage.Name, state, state ) );
							}
						}
					}
				}
				if( listValue != null )
				{
					foreach( FxObject obj in this.listValue )
					{
						HookEventsToObject( obj );
						obj.AddViewer( this );
					}
				}
				// Values are refreshed after hooking, so the viewers reflect the newly assigned
				// objects.
				foreach( FxPropertyViewer propertyViewer in propertyViewers.Values )
				{
					RefreshPropertyValue( propertyViewer );
				}
				pnlContent.ResumeLayout();
				ResumeLayout();
			}
		}

		public List<FxObject> ListValue{ get{ return listValue; } }

		/// <summary>
		/// Update and delete notifications are subscribed only outside EditList and for cacheable
		/// objects. Each property's changed, visible and enabled events are bound to its viewer
		/// through reflection.
		/// </summary>
		private void HookEventsToObject( FxObject _object )
		{
			if( ViewerStyle != FxViewerStyle.EditList && _object.CanBeCached )
			{
				_object.ObjectUpdated += new FxRecordUpdatedEventHandler( ObjectUpdatedHandler );
				_object.ObjectDeleted += new FxRecordUpdatedEventHandler( ObjectDeletedHandler );
			}
			_object.SelectedSectionChanged += new EventHandler( ObjectSectionChangedHandler );
			_object.SectionStateChanged += new FxSectionChangeStateEventHandler( _object_SectionStateChanged );
			foreach( FxPropertyViewer propertyViewer in propertyViewers.Values )
			{
				// Events
				if( propertyViewer.Property.PropertyChangedEventInfo != null ) propertyViewer.Property.PropertyChangedEventInfo.AddEventHandler( _object, new EventHandler( propertyViewer.PropertyValueChangedHandler ) );
				if( propertyViewer.Property.PropertyVisibleChangedEventInfo != null ) propertyViewer.Property.PropertyVisibleChangedEventInfo.AddEventHandler( _object, new EventHandler( propertyViewer.PropertyVisibleChangedHandler ) );
				if( propertyViewer.Property.PropertyEnabledChangedEventInfo != null ) propertyViewer.Property.PropertyEnabledChangedEventInfo.AddEventHandler( _object, new EventHandler( propertyViewer.PropertyEnabledChangedHandler ) );
			}
		}
		/// <summary>
		/// Mirrors HookEventsToObject. A fresh delegate removes the earlier one because delegates
		/// compare equal by target and method.
		/// </summary>
		private void UnHookEventsToObject( FxObject _object )
		{
			if( ViewerStyle != FxViewerStyle.EditList && _object.CanBeCached )
			{
				_object.ObjectUpdated -= new FxRecordUpdatedEventHandler( ObjectUpdatedHandler );
				_object.ObjectDeleted -= new FxRecordUpdatedEventHandler( ObjectDeletedHandler );
			}
			_object.SelectedSectionChanged -= new EventHandler( ObjectSectionChangedHandler );
			_object.SectionStateChanged -= new FxSectionChangeStateEventHandler( _object_SectionStateChanged );
			if( _object.Viewers != null )
			{
				if( _object.Viewers.Contains( this ) ) _object.RemoveViewer( this );
			}
			foreach( FxPropertyViewer propertyViewer in propertyViewers.Values )
			{
				// Events
				if( propertyViewer.Property.PropertyChangedEventInfo != null ) propertyViewer.Property.PropertyChangedEventInfo.RemoveEventHandler( _object, new EventHandler( propertyViewer.PropertyValueChangedHandler ) );
				if( propertyViewer.Property.PropertyVisibleChangedEventInfo != null ) propertyViewer.Property.PropertyVisibleChangedEventInfo.RemoveEventHandler( _object, new EventHandler( propertyViewer.PropertyVisibleChangedHandler ) );
				if( propertyViewer.Property.PropertyEnabledChangedEventInfo != null ) propertyViewer.Property.PropertyEnabledChangedEventInfo.RemoveEventHandler( _object, new EventHandler( propertyViewer.PropertyEnabledChangedHandler ) );
			}
		}

		/// <summary>
		/// Finds the shown entry equal to the updated record. If it is a different instance, the
		/// handler either rebuilds the list around the new instance or copies its non-foreign-key
		/// field values into the shown object.
		/// </summary>
		private void ObjectUpdatedHandler( object sender, FxRecordUpdatedEventArgs e )
		{
			FxObject modifiedObject = e.Record.GetFullObject();
			int objectIndex = listValue.IndexOf( modifiedObject );
			FxObject currentObject = listValue[objectIndex];

			if( ! Object.ReferenceEquals( modifiedObject, currentObject ) )
			{
				// Set when the class chain has a non-foreign-key database field and the shown
				// object is not an edit clone. Either the chain is fully scanned or the search
				// stops at the first hit.
				bool containsDBFields = false;
	            FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo( modifiedObject.GetType() );
	            do
				{
					foreach( FxClassPropertyInfo propertyInfo in classInfo.DBFields )
					{
						if( propertyInfo.Type != FxPropertyType.ForeignKey && ! currentObject.IsEditClone )
						{
							containsDBFields = true;
							break;
						}
					}
					classInfo = classInfo.BaseTableInfo;
				}while( classInfo != null && ! containsDBFields );
				if( containsDBFields )
				{
					ArrayList newList = new ArrayList();
					foreach( FxObject _object in this.listValue )
					{
						if( Object.Equals( _object, modifiedObject ) )
						{
							newList.Add( modifiedObject );
						} else {
							newList.Add( _object );
						}
					}
					// Reassigning Value rehooks the whole list with the updated instance in place
					// of the old one.
					this.Value = newList;
				} else {
	                // The shown object is kept here: field values are copied from every table
	                // level up the BaseTableInfo chain.
	                classInfo = FxFramework.Framework.Reflector.GetClassInfo(modifiedObject.GetType());
					do
					{
						foreach( FxClassPropertyInfo propertyInfo in classInfo.DBFields )
						{
							if( propertyInfo.Type != FxPropertyType.ForeignKey )
							{
								object value = propertyInfo.GetValue( modifiedObject );
								propertyInfo.SetValue( currentObject, value );
							}
						}
						classInfo = classInfo.BaseTableInfo;
					}while( classInfo != null );
				}
			}
		}

		/// <summary>
		/// Removes the deleted record from the list and reassigns Value. An empty list becomes
		/// FxNothing.
		/// </summary>
		private void ObjectDeletedHandler( object sender, FxRecordUpdatedEventArgs e )
		{
			
			int index = -1;
			for( int i = 0; i < this.listValue.Count; i++ )
			{
				FxObject _object = (FxObject)this.listValue[i];
				if( _object.Equals( e.Record ) )
				{
					index = i;
					break;
				}
			}
			FxObject obj = (FxObject)this.listValue[index];
			UnHookEventsToObject( obj );
			this.listValue.RemoveAt( index );
			if( this.listValue.Count > 0 )
			{
				this.Value = this.listValue.ToArray();
			} else {
				this.Value = FxNothing.Nothing;
			}
		}

		/// <summary>
		/// Computes what a property viewer shows from the object list. Null, FxNothing and
		/// FxSeveral values pass through unchanged.
		/// </summary>
		internal void RefreshPropertyValue( FxPropertyViewer viewer )
		{
			viewer.SuspendLayout();
			object val = base.Value;
			if( val != null && ! ( val is FxNothing ) && ! ( val is FxSeveral ) )
			{
				// Object-typed and interface-typed properties get an array of per-object values. A
				// single null value turns the whole result into FxNothing.
				if( listValue != null && ( viewer.Property.Property.PropertyType.IsInterface || viewer.Property.Property.PropertyType.IsSubclassOf( typeof(FxObject) ) ) )
				{
					val = new object[listValue.Count];
					for( int i = 0; i < listValue.Count; i ++ )
					{
						object _val = viewer.Property.GetValue( this.listValue[i] );
						if( _val == null )
						{
							val = FxNothing.Nothing;
							break;
						}
						((object[])val)[i] = _val;
					}
				} else if( listValue == null || listValue.Count <= 0 || listValue[0] == null )
				{
					val = FxNothing.Nothing;
				} else {
					// Scalars show the common value or FxSeveral. Example: Age values 30, 30 and
					// 41 give FxSeveral, while 30, 30 and 30 give 30.
					val = viewer.Property.GetValue( listValue[0] );
					for( int i = 1; i < listValue.Count; i ++ )
					{
						object _val = viewer.Property.GetValue( listValue[i] );
						if( ! Object.Equals( val, _val ) )
						{
							val = FxSeveral.Several;
							break;
						}
					}
				}
			}
			// Change notifications are off here, so the refresh does not write back through
			// PropertyViewerValueChangedHandler.
			viewer.DisableValueChanged();
			viewer.Value = val;
			viewer.EnableValueChanged();
			viewer.ResumeLayout();
		}

		public override void Translate()
		{
			((IFxViewer)mainTile).Translate();
		}

		/// <summary>
		/// Follows a section change made by an object. It relies on the sections tab control
		/// existing.
		/// </summary>
		private void ObjectSectionChangedHandler( object sender, EventArgs e )
		{
			sections.SelectSectionViewer( ((FxObject)sender).SelectedSection );
		}
		/// <summary>
		/// Any shown object can veto leaving the current section.
		/// </summary>
		private void BeforeViewerSectionChangedHandler( object sender, CancelEventArgs e )
		{
			if( listValue != null )
			{
				foreach( FxObject obj in this.listValue )
				{
					if( obj != null && obj.CancelSectionChange() )
					{
						e.Cancel = true;
						break;
					}
				}
			}
		}
		/// <summary>
		/// Pushes the newly selected section to every shown object.
		/// </summary>
		private void ViewerSectionChangedHandler( object sender, EventArgs e )
		{
			if( listValue != null )
			{
				string currentSection = sections.SelectedSection;
				foreach( FxObject obj in this.listValue )
				{
					if( obj != null ) obj.SelectedSection = currentSection;
				}
			}
		}

		/// <summary>
		/// Copies the new value to every object. The viewer's property-changed handling is paused
		/// so the objects' change events do not echo back.
		/// </summary>
		private void PropertyViewerValueChangedHandler( object sender, EventArgs e )
		{
			if( listValue != null )
			{
				FxPropertyViewer viewer = (FxPropertyViewer)sender;
				viewer.DisablePropertyValueChangedHandler();
				object value = viewer.Value;
				foreach( FxObject obj in this.listValue )
				{
					((FxClassPropertyInfo)viewer.Property).SetValue( obj, value );
				}
				viewer.EnablePropertyValueChangedHandler();
			}
		}
		/// <summary>
		/// On leave, only objects whose value differs are touched. A persistent object is saved at
		/// once through an edit clone. On failure a message is shown and the object is reloaded
		/// from the database. Non-persistent objects are set directly.
		/// </summary>
		private void propertyViewer_LeaveHandler( object sender, EventArgs e )
		{
			if( listValue != null )
			{
				FxPropertyViewer viewer = (FxPropertyViewer)sender;
				object controlValue = viewer.Value;
				foreach( FxObject obj in this.listValue )
				{
					object currentValue = ((FxClassPropertyInfo)viewer.Property).GetValue( obj );
					if( ! Object.Equals( controlValue, currentValue ) )
					{
						if( obj.IsPersistent )
						{

							FxObject	newObject = obj.GetEditClone();
							((FxClassPropertyInfo)viewer.Property).SetValue( newObject, controlValue );
							try
							{
								newObject.Save();
							}catch( Exception exception ){
                                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionUpdated", exception.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK, DialogResult.None);
								obj.RefreshObjectFromDB();
							}
						} else {
							((FxClassPropertyInfo)viewer.Property).SetValue( obj, controlValue );
						}
					}
				}
			}
		}

		/// <summary>
		/// Cancel needs no work here because its DialogResult closes the form. Any other tag
		/// applies the changes, and a failure shows a message and keeps the form open.
		/// </summary>
		private void ViewerCommandPressedHandler( object sender, CommandPressedEventArgs e )
		{
			switch( (ViewerButton)e.Command.Tag )
			{
			case ViewerButton.Cancel :
				break;
			default :
				try
				{
					this.ApplyChanges();
					// Se cierra una vez aceptados los cambios: en Mono, el DialogResult del botón cerraba antes de aplicarlos
					this.ParentForm.DialogResult = DialogResult.OK;
				}catch( Exception _e ){
                    FxFramework.Client.ApplicationMessages.ShowMessageBox(_e.Message, _e.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK, DialogResult.None);
					this.ParentForm.DialogResult = DialogResult.None;
				}
				break;
			}
		}

		/// <summary>
		/// Validates first: the first error from a non-read-only viewer is thrown before anything
		/// is written. It then copies values, validates table-backed objects, and saves only when
		/// there is no parent object.
		/// </summary>
		public override void ApplyChanges()
		{
			if( listValue != null )
			{
				foreach( FxPropertyViewer viewer in this.propertyViewers.Values )
				{
					if( ! viewer.ReadOnly )
					{
						Exception hasError = viewer.Valid;
						if( hasError != null ) throw hasError;
					}
				}

				// Manage rows
				List<FxObject>	outList;
				// Classes without TopTableInfo write into the shown objects. Otherwise EditList
				// writes into its existing clones, and other styles write into fresh edit clones.
				if( classInfo.TopTableInfo == null ) outList = listValue;
				else {
					outList = new List<FxObject>();
					foreach( FxObject obj in this.listValue )
					{
						if( ViewerStyle == FxViewerStyle.EditList ) outList.Add( obj );
						else outList.Add( obj.GetEditClone() );
					}
				}

				foreach( FxPropertyViewer viewer in this.propertyViewers.Values )
				{
					Type propertyType = ((FxClassPropertyInfo)viewer.Property).Property.PropertyType;
					// Scalar, writable viewers copy their value into every target object.
					// Object-typed and interface-typed viewers only apply their own changes.
					if( ! typeof( FxObject ).IsAssignableFrom( propertyType ) && ! propertyType.IsInterface && ! viewer.ReadOnly )
					{
						viewer.ApplyChanges();
						object value = viewer.Value;
						foreach( FxObject _object in outList )
						{
							((FxClassPropertyInfo)viewer.Property).SetValue( _object, value );
						}
					} else viewer.ApplyChanges();
				}
				if( classInfo.TopTableInfo != null )
				{
					foreach( FxObject _object in outList )_object.Validate( true );
				}
				if( parentObject == null ){
					foreach( FxObject o in outList ) o.Save();
				}
				// The parent-owned case leaves saving to the caller, which can read the results
				// through EditedObjects.
				this.editedObjects = outList.ToArray();
			}
		}
		public FxObject[ ] EditedObjects
		{
			get { return this.editedObjects; }
			set { this.editedObjects = value; }
		}
		protected override void OnSizeChanged( EventArgs e )
		{
			base.OnSizeChanged( e );
			// Re-runs the layout on every resize so the tiles follow the new size.
			this.PerformLayout();
		}

		private void mainTile_LayoutRequired( object sender, EventArgs e )
		{
			FireLayoutRequired( this.PropertyViewer );
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a name that has no viewer.
		/// </summary>
		public IFxPropertyViewer GetPropertyViewer( string propertyName )
		{
			return propertyViewers[propertyName];
		}

		/// <summary>
		/// First handles what the old state implies: leaving Invisible or Hidden shows the tab
		/// again, and leaving Visible re-enables its controls. It then applies the new state, where
		/// Visible keeps the page enabled but disables each control on it. Only the first page with
		/// the matching name is changed.
		/// </summary>
		private void _object_SectionStateChanged( object sender, FxSectionChangeStateEventArgs args )
		{
			if( ( args.OldState == FxObjectSectionStates.Invisible || args.OldState == FxObjectSectionStates.Hidden ) && args.State != FxObjectSectionStates.Invisible && args.State != FxObjectSectionStates.Hidden ) sections.VisibleSection( args.SectionName );
			foreach( TabPage page in sections.TabPages )
			{
				if( page.Name == args.SectionName )
				{
					if( args.OldState == FxObjectSectionStates.Visible && args.State != FxObjectSectionStates.Visible )
					{
						foreach( Control ctl in page.Controls ) ctl.Enabled = true;
					}
					switch( args.State )
					{
						case FxObjectSectionStates.Hidden :
						case FxObjectSectionStates.Invisible :
							sections.InvisibleSection( page.Name );
							break;
						case FxObjectSectionStates.Uneditable :
							page.Enabled = false;
							break;
						case FxObjectSectionStates.Editable :
							page.Enabled = true;
							break;
						case FxObjectSectionStates.Visible :
							page.Enabled = true;
							foreach( Control ctl in page.Controls ) ctl.Enabled = false;
							break;
					}
					break;					
				}
			}
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// On showing, focus moves to the next tab stop after the button panel, wrapping around
			// if needed.
			if (Visible && viewerCommands!=null)
			{
				SelectNextControl(viewerCommands,true,true,true,true);
			}
		}
		#region IFxTile Members
		/// <summary>
		/// These explicit interface members expose the control's own padding, bounds and size.
		/// </summary>
		ScrollableControl.DockPaddingEdges IFxTile.DockPadding
		{
			get
			{
				return DockPadding;
			}
		}

		Rectangle IFxTile.Bounds { get { return this.Bounds; } set
		{
			this.Bounds = value;
		}}

		#endregion

		#region IFxViewer Members

		int IFxViewer.Width 
		{
			get
			{
				return Width;
			}
			set
			{
				Width = value;
			}
		}

		int IFxViewer.Height
		{
			get
			{
				return Height;
			}
			set
			{
				Height = value;
			}
		}
		#endregion
	}
}
