using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Gestor de la interfaz Windows Forms: crea los formularios y los visores de objetos,
	/// de propiedades y de contenidos. Las aplicaciones registran sus visores por tipo
	/// (AddContentViewers / AddContentEditors); los tipos sin visor registrado usan los del framework.
	/// </summary>
	public class FxWinUIManager : IFxUIManager, IDisposable
	{
		#region Members
		private Hashtable contentViewers = new Hashtable();
		private Hashtable contentEditors = new Hashtable();
		/// <summary>
		/// Content types in the order they were first registered. Registering a type again replaces
		/// its viewer but keeps its original position, so the interface lookup order stays fixed.
		/// </summary>
		private ArrayList registrationOrder = new ArrayList();
		private Stack windowsList = new Stack();
		private FxSkin skin;
		/// <summary>
		/// Buttons for the next object viewer only. SetButtonsDialogBox sets them and
		/// GetNewObjectViewer resets them to OKCancel once used.
		/// </summary>
		private MessageBoxButtons messageBoxButtons = MessageBoxButtons.OKCancel;
		private bool disposed;
		#endregion

		public FxWinUIManager()
		{
		}

		#region Skin and registration
		/// <summary>
		/// Skin con el que se dibujan los controles
		/// </summary>
		public FxSkin Skin
		{
			get
			{
				// A disposed skin is replaced rather than returned. Even after this manager is
				// disposed, the next access builds a new skin.
				if (this.skin == null || this.skin.IsDisposed)
				{
					this.skin = new FxSkin();
				}
				return this.skin;
			}
		}

		/// <summary>
		/// Registra el visor de contenidos de un tipo (clase, clase base o interfaz) para los visores de solo lectura
		/// </summary>
		public void AddContentViewers(Type contentType, Type viewerType)
		{
			this.Register(this.contentViewers, contentType, viewerType);
		}

		/// <summary>
		/// Registra el editor de contenidos de un tipo (clase, clase base o interfaz) para los visores de edicion
		/// </summary>
		public void AddContentEditors(Type contentType, Type viewerType)
		{
			this.Register(this.contentEditors, contentType, viewerType);
		}

		private void Register(Hashtable table, Type contentType, Type viewerType)
		{
			// Nulls are checked first so that viewerType.FullName below cannot throw.
			if (contentType == null || viewerType == null)
			{
				throw new ArgumentNullException(contentType == null ? "contentType" : "viewerType");
			}
			// A type that is not a content viewer is rejected here, at registration, rather than
			// when a viewer is first built.
			if (!typeof(IFxContentViewer).IsAssignableFrom(viewerType))
			{
				throw new ArgumentException(viewerType.FullName + " is not a content viewer", "viewerType");
			}
			// A later registration for the same content type overwrites the earlier one.
			table[contentType] = viewerType;
			if (!this.registrationOrder.Contains(contentType))
			{
				this.registrationOrder.Add(contentType);
			}
		}

		/// <summary>
		/// Visor registrado para el tipo: el del propio tipo, el de su clase base mas cercana o el de una de sus interfaces
		/// </summary>
		private Type FindRegisteredViewer(Hashtable table, Type contentType)
		{
			// The class chain is searched before any interface. The exact type wins, then the
			// nearest base class, and only then an interface.
			for (Type type = contentType; type != null; type = type.BaseType)
			{
				Type viewerType = (Type)table[type];
				if (viewerType != null)
				{
					return viewerType;
				}
			}
			// Among several matching interfaces, the one registered first wins.
			foreach (Type registered in this.registrationOrder)
			{
				// Viewers and editors share registrationOrder, so the interface must also be
				// present in this particular table.
				if (registered.IsInterface && registered.IsAssignableFrom(contentType) && table.Contains(registered))
				{
					return (Type)table[registered];
				}
			}
			return null;
		}

		/// <summary>
		/// Tipo del visor de contenidos para un tipo: el registrado o, si no hay, el del framework
		/// </summary>
		public Type GetContentViewerType(FxViewerStyle viewerStyle, Type contentType, bool hasOptionsMethod)
		{
			// The table for the requested style is searched first and the other one is the
			// fallback. A type registered only as an editor still gets that editor in read-only
			// viewers, and the reverse. Only View picks viewers first; every other style picks
			// editors first.
			Hashtable first = viewerStyle == FxViewerStyle.View ? this.contentViewers : this.contentEditors;
			Hashtable second = viewerStyle == FxViewerStyle.View ? this.contentEditors : this.contentViewers;
			Type viewerType = this.FindRegisteredViewer(first, contentType);
			if (viewerType == null)
			{
				viewerType = this.FindRegisteredViewer(second, contentType);
			}
			if (viewerType == null)
			{
				// los booleanos se editan eligiendo Si o No
				viewerType = GetFrameworkViewerType(contentType, hasOptionsMethod || (contentType == typeof(bool) && viewerStyle != FxViewerStyle.View));
			}
			return viewerType;
		}

		private static Type GetFrameworkViewerType(Type contentType, bool hasOptionsMethod)
		{
			// Order matters here. MessageBoxIcon is an enum, so it must be tested before the enum
			// rule that would give it a combo. FxObject is tested last so that any of the earlier
			// types that is also an FxObject keeps its own viewer.
			if (contentType == typeof(MessageBoxIcon))
			{
				return typeof(FxMessageBoxIconContentViewer);
			}
			if (hasOptionsMethod || contentType.IsEnum || contentType == typeof(FxReference))
			{
				return typeof(FxComboContentViewer);
			}
			if (typeof(IFxMatrix).IsAssignableFrom(contentType))
			{
				return typeof(FxMatrixContentViewer);
			}
			if (typeof(FxTree).IsAssignableFrom(contentType))
			{
				return typeof(FxTreeContentViewer);
			}
			if (typeof(FxPageCollection).IsAssignableFrom(contentType))
			{
				return typeof(FxPageCollectionContentViewer);
			}
			if (typeof(System.Drawing.Image).IsAssignableFrom(contentType))
			{
				return typeof(FxImageContentViewer);
			}
			if (typeof(FxEditableImage).IsAssignableFrom(contentType))
			{
				return typeof(FxEditableImageContentViewer);
			}
			if (contentType == typeof(FxTypedObject))
			{
				return typeof(FxTypedObjectContentViewer);
			}
			if (contentType == typeof(DateTime))
			{
				return typeof(FxDateTimeContentViewer);
			}
			if (typeof(FxToolBar).IsAssignableFrom(contentType))
			{
				return typeof(FxToolBarContentViewer);
			}
			if (typeof(FxCommandPanel).IsAssignableFrom(contentType))
			{
				return typeof(FxCommandPanelContentViewer);
			}
			if (typeof(FxCommandPalette).IsAssignableFrom(contentType))
			{
				return typeof(FxCommandPaletteContentViewer);
			}
			if (typeof(FxImageEditorParams).IsAssignableFrom(contentType))
			{
				return typeof(FxImageEditorParamsContentViewer);
			}
			if (typeof(FxGrid).IsAssignableFrom(contentType))
			{
				return typeof(FxGridContentViewer);
			}
			if (typeof(FxDetail).IsAssignableFrom(contentType))
			{
				return typeof(FxDetailContentViewer);
			}
			if (typeof(FxObject).IsAssignableFrom(contentType))
			{
				return typeof(FxObjectViewer);
			}
			// Anything not matched above, such as strings and numbers, is shown as text.
			return typeof(FxTextContentViewer);
		}
		#endregion

		#region IFxUIManager Members
		public IFxForm GetNewForm()
		{
			return new FxForm();
		}

		/// <summary>
		/// Para los objetos con botones propios (IFxMessageBoxButtons, como FxDialogBox) indica si se muestran
		/// y recuerda cuales son para el siguiente visor de objetos
		/// </summary>
		public void SetButtonsDialogBox(IList objects, ref bool showButtons)
		{
			// Reset first, so a list with no IFxMessageBoxButtons object leaves the default. A
			// null list returns with showButtons untouched.
			this.messageBoxButtons = MessageBoxButtons.OKCancel;
			if (objects == null)
			{
				return;
			}
			// When several objects carry buttons, the last one's buttons win. showButtons can only
			// be turned off here: it ends false if any of them hides its buttons.
			foreach (object obj in objects)
			{
				IFxMessageBoxButtons buttons = obj as IFxMessageBoxButtons;
				if (buttons != null)
				{
					this.messageBoxButtons = buttons.GetMessageBoxButtons();
					showButtons = showButtons && buttons.VisibleButtons();
				}
			}
		}

		public IFxObjectViewer GetNewObjectViewer(FxViewerStyle viewerStyle, FxClassInfo classInfo, bool mainTab, FxObject parent, bool hideAcceptCancelButtons)
		{
			// The pending buttons are taken and reset before building, so they apply to this
			// viewer only, even if Prepare throws.
			MessageBoxButtons buttons = this.messageBoxButtons;
			this.messageBoxButtons = MessageBoxButtons.OKCancel;
			FxObjectViewer viewer = new FxObjectViewer();
			try
			{
				viewer.Prepare(viewerStyle, classInfo, mainTab, buttons, parent, hideAcceptCancelButtons);
			}
			catch
			{
				// The half-prepared viewer is disposed and the original exception is rethrown.
				viewer.Dispose();
				throw;
			}
			return viewer;
		}

		/// <summary>
		/// Visor de una propiedad: el envoltorio (etiqueta, marco o ninguno) que pide el llamante
		/// o, con ViewerWrapper, el del atributo de la propiedad; dentro, el visor de su contenido
		/// </summary>
		public IFxPropertyViewer GetNewPropertyViewer(FxViewerStyle viewerStyle, FxClientClassPropertyInfo propertyInfo, FxPropertyWrapperStyle wrapperStyle, bool hideAcceptCancelButtons)
		{
			// ViewerWrapper defers to the property's attribute. Any wrapper other than Labeled or
			// Framed gets the plain wrapper.
			FxPropertyWrapperStyle wrapper = wrapperStyle == FxPropertyWrapperStyle.ViewerWrapper ? propertyInfo.FxPropertyAttribute.Wrapper : wrapperStyle;
			FxWrappedPropertyViewer propertyViewer;
			switch (wrapper)
			{
				case FxPropertyWrapperStyle.Labeled:
					propertyViewer = new FxLabeledPropertyViewer();
					break;
				case FxPropertyWrapperStyle.Framed:
					propertyViewer = new FxFramedPropertyViewer();
					break;
				default:
					propertyViewer = new FxWrappedPropertyViewer();
					break;
			}
			propertyViewer.Property = propertyInfo;
			FxContentViewer content = (FxContentViewer)this.GetNewContentViewer(viewerStyle, propertyInfo.Property.PropertyType,
				propertyInfo.PropertyOptionsMethodInfo != null, hideAcceptCancelButtons);
			propertyViewer.Content = content;
			// Back-link so the content can reach its wrapper.
			content.PropertyViewer = propertyViewer;
			// Must come after Content is set: the wrapper's ViewerStyle setter writes through to
			// the content.
			propertyViewer.ViewerStyle = viewerStyle;
			propertyViewer.Dock = propertyInfo.FxPropertyAttribute.Dock;
			// Translation also delegates to the content, so it needs Content assigned.
			propertyViewer.Translate();
			return propertyViewer;
		}

		public IFxContentViewer GetNewContentViewer(FxViewerStyle viewerStyle, Type contentType, bool hasOptionsMethod, bool hideAcceptCancelButtons)
		{
			Type viewerType = this.GetContentViewerType(viewerStyle, contentType, hasOptionsMethod);
			// FxObject types get a full object viewer built from their class info, with no parent
			// and not as the main tab.
			if (viewerType == typeof(FxObjectViewer))
			{
				FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(contentType);
				return this.GetNewObjectViewer(viewerStyle, classInfo, false, null, hideAcceptCancelButtons);
			}
			// The viewer type needs a public parameterless constructor for
			// Activator.CreateInstance.
			FxContentViewer viewer = (FxContentViewer)Activator.CreateInstance(viewerType);
			viewer.ViewerStyle = viewerStyle;
			return viewer;
		}

		public Size Separation
		{
			get { return FxViewer.Separation; }
		}

		public Size MaxSize
		{
			// Falls back to 1024x768 when no primary screen is reported.
			get { return Screen.PrimaryScreen == null ? new Size(1024, 768) : Screen.PrimaryScreen.WorkingArea.Size; }
		}

		/// <summary>
		/// Pila de las ventanas abiertas (la de arriba es la propietaria de la siguiente)
		/// </summary>
		public Stack WindowsList
		{
			get { return this.windowsList; }
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Later calls do nothing. The skin is released only on the disposing path, never from
			// a finalizer.
			if (!this.disposed)
			{
				if (disposing && this.skin != null)
				{
					this.skin.Dispose();
					this.skin = null;
				}
				this.disposed = true;
			}
		}
		#endregion
	}
}
