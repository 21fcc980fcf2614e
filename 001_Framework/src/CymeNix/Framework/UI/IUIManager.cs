/*
 * Factory contract for UI objects. It creates forms and object, property and content viewers for a
 * given FxViewerStyle, and it exposes layout separation, a maximum size and a Stack of windows.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.UI
{
    public interface IFxUIManager
    {
        IFxForm GetNewForm();
        /// <summary>
        /// Because showButtons is passed by ref, the implementation can overwrite the caller's
        /// value based on the given objects.
        /// </summary>
        void SetButtonsDialogBox(IList objects, ref Boolean showButtons);
        IFxObjectViewer GetNewObjectViewer(FxViewerStyle viewerStyle,
            FxClassInfo classInfo, Boolean mainTab, FxObject parent, Boolean hideAcceptCancelButtons);
        IFxPropertyViewer GetNewPropertyViewer(FxViewerStyle viewerStyle,
            FxClientClassPropertyInfo propertyInfo, FxPropertyWrapperStyle wrapperStyle, Boolean hideAcceptCancelButtons);
        IFxContentViewer GetNewContentViewer(FxViewerStyle viewerStyle, Type contentType, Boolean hasOptionsMethod, Boolean hideAcceptCancelButtons);

        Size Separation { get; }
        Size MaxSize { get; }
        Stack WindowsList { get; }
    }
}
