/*
 * Wraps a VSUnitInfo that holds a VSUnit in a UI framework object. It exposes that info as a
 * node-wrapped property and raises VSUnitInfoChanged when a different instance is assigned.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.VS
{
    [ FxClass ( UIClass = true, Translate = false ) ]
	public class VSUnitInfoObject : FxObject 
	{
	// Fields
        private VSUnitInfo					vsUnitInfo			;

    // Events
		public event EventHandler VSUnitInfoChanged;

	// Constructor 
		public VSUnitInfoObject(VSUnit unit) : base()
		{
			vsUnitInfo = new VSUnitInfo();
            vsUnitInfo.Unit = unit;
		}

	// Properties
		[FxProperty(Wrapper = FxPropertyWrapperStyle.NodeWrapper)]
		public VSUnitInfo VSUnitInfo
		{
			get
			{
				return vsUnitInfo;	
			}
			set
			{
				// Reference comparison, since VSUnitInfo defines no equality, so reassigning the
				// same instance raises no event.
				if (vsUnitInfo != value)
				{
					vsUnitInfo = value;
				
					if (VSUnitInfoChanged != null)
						VSUnitInfoChanged(this, EventArgs.Empty);
				}
			}
		}
    }

    /// <summary>
    /// Only carries the unit reference, which is null until Unit is set.
    /// </summary>
    public class VSUnitInfo
    {
        // Fields
        private VSUnit              unit                    ;

        // Properties
        public VSUnit Unit
        {
            get { return unit; }
            set { unit = value; }
        }
        public VSUnitInfo()
        {

        }

    }
}
