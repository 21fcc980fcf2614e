/*
 * Holds the selection state that template management works on: the current unit, the selected
 * template and a viewer style. Unit and SelectedTemplate raise their change events only when the
 * assigned value differs, so repeated assignments stay silent; ViewerStyle has no event.
 */
using System;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using System.Xml.Serialization;

namespace CymeNix.Supervisor.Objects {
  public class SpvTemplateManage {
    SpvSingleUnit unit;
    EventHandler unitChanged;
    FxViewerStyle viewerStyle;
    SpvTemplate selectedTemplate;
    EventHandler selectedTemplateChanged;
		
    public SpvSingleUnit Unit {
      get { return unit; }
			set {
        // object.Equals copes with null on either side, so assigning null while unit is already
        // null raises nothing.
        if( object.Equals(unit, value) == false ) {
          unit = value;
          if( unitChanged != null ) {
            unitChanged(this, EventArgs.Empty);
          }
        }
      }
		}

    public event EventHandler UnitChanged {
      add { unitChanged += value; }
      remove { unitChanged -= value; }
    }

    public FxViewerStyle ViewerStyle {
      get {
        return viewerStyle;
      }
      set {
        viewerStyle = value;
      }
    }


    public SpvTemplate SelectedTemplate {
      get {
        return selectedTemplate;
      }
      set {
        // This compares with != rather than object.Equals, unlike Unit above.
        if (this.selectedTemplate != value) {
          selectedTemplate = value;

          if (selectedTemplateChanged != null)
            selectedTemplateChanged(this, EventArgs.Empty);
        }
      }
    }

    public event EventHandler SelectedTemplateChanged {
      add { selectedTemplateChanged += value; }
      remove { selectedTemplateChanged -= value; }
    }
  }
}
