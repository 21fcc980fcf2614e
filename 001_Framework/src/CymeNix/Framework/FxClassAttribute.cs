/*
 * Holds class-level settings, read from a class's attribute, for how the framework shows and
 * stores that class: command image layout, tab and form borders, dialog keys, matrix view and
 * commands, and database mapping. Most members are plain stored values with defaults. Three pairs
 * share state: DBTable with TableName, MatrixView with MatrixViewSet, and MatrixCommands with
 * _MatrixCommands.
 */
namespace CymeNix.Framework
{
    using System;
    using CymeNix.Framework.UI;

    /// <summary>
    /// A class can carry at most one of these, and with Inherited=false a derived class does not
    /// pick up its base class's attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited=false, AllowMultiple=false)]
    public class FxClassAttribute : Attribute
    {
        // Fields
        private System.Windows.Forms.DockStyle commandDock = System.Windows.Forms.DockStyle.Right;
        /// <summary>
        /// 0x10 is 16, so both image sides default to 16, with 20 for each spacing.
        /// </summary>
        private int commandImageHeight = 0x10;
        private int commandImageSpacingHeight = 20;
        private int commandImageSpacingWidth = 20;
        private int commandImageWidth = 0x10;
        private int commandSpans = 0;
        private bool confirmDeletion = true;
        private bool logEvents = true;
        private bool mainTab = true;
        private int maxPerRow = 1;
        private bool minimizable = false;
        private int paletteStates = 1;
        private bool translate = true;
        private int columnNumber = 1;
        /// <summary>
        /// Kept in step with tableName by the DBTable accessors rather than stored on its own.
        /// </summary>
        private bool dbTable;
        private string tableName;
        private System.Windows.Forms.View matrixView;
        /// <summary>
        /// Set only by the MatrixView setter, so it can tell an explicit assignment of the enum's
        /// default value from no assignment at all.
        /// </summary>
        private bool matrixViewSet;
        /// <summary>
        /// Typed as object so that null can mean MatrixCommands was never set, which a value of the
        /// enum type itself cannot express.
        /// </summary>
        private object matrixCommands;

        // Properties
        public System.Windows.Forms.DockStyle CommandDock
        {
            get
            {
                return this.commandDock;
            }
            set
            {
                this.commandDock = value;
            }
        }

        public string CommandImage { get; set; }

        public int CommandImageHeight
        {
            get
            {
                return this.commandImageHeight;
            }
            set
            {
                this.commandImageHeight = value;
            }
        }

        public int CommandImageSpacingHeight
        {
            get
            {
                return this.commandImageSpacingHeight;
            }
            set
            {
                this.commandImageSpacingHeight = value;
            }
        }

        public int CommandImageSpacingWidth
        {
            get
            {
                return this.commandImageSpacingWidth;
            }
            set
            {
                this.commandImageSpacingWidth = value;
            }
        }

        public int CommandImageWidth
        {
            get
            {
                return this.commandImageWidth;
            }
            set
            {
                this.commandImageWidth = value;
            }
        }

        public int CommandSpans
        {
            get
            {
                return this.commandSpans;
            }
            set
            {
                this.commandSpans = value;
            }
        }

        public int ColumnNumber
        {
            get
            {
                return this.columnNumber;
            }
            set
            {
                this.columnNumber = value;
            }
        }

        public bool ConfirmDeletion
        {
            get
            {
                return this.confirmDeletion;
            }
            set
            {
                this.confirmDeletion = value;
            }
        }

        public bool LogEvents
        {
            get
            {
                return this.logEvents;
            }
            set
            {
                this.logEvents = value;
            }
        }

        public bool MainTab
        {
            get
            {
                return this.mainTab;
            }
            set
            {
                this.mainTab = value;
            }
        }

        public int MaxPerRow
        {
            get
            {
                return this.maxPerRow;
            }
            set
            {
                this.maxPerRow = value;
            }
        }

        public bool Minimizable
        {
            get
            {
                return this.minimizable;
            }
            set
            {
                this.minimizable = value;
            }
        }

        public int PaletteStates
        {
            get
            {
                return this.paletteStates;
            }
            set
            {
                this.paletteStates = value;
            }
        }

        public bool Translate
        {
            get
            {
                return this.translate;
            }
            set
            {
                this.translate = value;
            }
        }

        public bool HideNode { get; set; }

        public bool NoUI { get; set; }

        public bool UIClass { get; set; }

        public string CollectionName { get; set; }

        public PermissionCategory Category { get; set; }

        public int ShowControlBox { get; set; }

        public int BottomBorder { get; set; }

        public string ClassDescription { get; set; }

        public bool DBTable
        {
            get
            {
                // Any table name forces DBTable to true, and the getter writes that back to the
                // field. For example, after TableName = "X" and one read of DBTable, TableName =
                // null still leaves DBTable true.
                if (this.tableName != null)
                {
                    this.dbTable = true;
                }
                return this.dbTable;
            }
            set
            {
                this.dbTable = value;
                // Turning DBTable off also drops the table name, so the getter does not turn it
                // back on at the next read.
                if (!this.dbTable)
                {
                    this.tableName = null;
                }
            }
        }

        public bool EnterToAccept { get; set; }

        public int FormHeight { get; set; }

        public int FormWidth { get; set; }

        public int LeftBorder { get; set; }

        public bool LeftAlignment { get; set; }

        public FxMatrixCommands MatrixCommands
        {
            get
            {
                if (this.matrixCommands != null)
                {
                    return (FxMatrixCommands)this.matrixCommands;
                }
                // An unset value reads as the enum's default, so callers of this property cannot
                // tell unset from explicitly default.
                return default(FxMatrixCommands);
            }
            set
            {
                this.matrixCommands = value;
            }
        }

        public Boolean Abstract { get; set; }

        public string ObjectName { get; set; }

        public string TableName
        {
            get
            {
                return this.tableName;
            }
            set
            {
                this.tableName = value;
            }
        }

        /// <summary>
        /// Gives framework code the raw stored value, null when MatrixCommands was never assigned,
        /// unlike the public property.
        /// </summary>
        internal object _MatrixCommands
        {
            get
            {
                return this.matrixCommands;
            }
            set
            {
                this.matrixCommands = value;
            }
        }

        public bool CanFilter { get; set; }

        public System.Windows.Forms.View MatrixView
        {
            get
            {
                return this.matrixView;
            }
            set
            {
                this.matrixView = value;
                // Any assignment, even of the default view, marks the view as chosen.
                this.matrixViewSet = true;
            }
        }

        public bool EscToCancel { get; set; }

        /// <summary>
        /// Unlike the other auto-properties, this one starts at All instead of the enum's zero
        /// value.
        /// </summary>
        public FxClassViewers Viewers { get; set; } = FxClassViewers.All;

        public int RightBorder { get; set; }

        public bool ShowAboutBox { get; set; }

        internal bool MatrixViewSet
        {
            get
            {
                return this.matrixViewSet;
            }
        }

        public bool ShowInTaskBar { get; set; }

        public System.Windows.Forms.TabAlignment TabAlignment { get; set; }

        public System.Windows.Forms.TabAppearance TabAppearance { get; set; }

        public int TopBorder { get; set; }
    }
}
