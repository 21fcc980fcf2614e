using System;
using System.Data.OleDb;
using System.Windows.Forms;
using Framework.Lib;
using CymeNix.Framework;
using CymeNix.Supervisor.Client;
using CymeNix.Supervisor.Lib;
using CymeNix.Supervisor.Objects;
using CymeNix.Framework.FxPropertyWrappers;
using Common.Classes;
using Framework.Rdp;
using Framework.DataProxy;
using CymeNix.Framework.FxDataExplorer;
using Framework.DataAccess.OleDb;
using Framework.Schema.Sql;
using Framework.Explorer;
using CymeNix.Framework.FxWizards;
using CymeNix.Supervisor.VS.Schema;
using CymeNix.WinUI;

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
				if (vsUnitInfo != value)
				{
					vsUnitInfo = value;
				
					if (VSUnitInfoChanged != null)
						VSUnitInfoChanged(this, EventArgs.Empty);
				}
			}
		}
    }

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
