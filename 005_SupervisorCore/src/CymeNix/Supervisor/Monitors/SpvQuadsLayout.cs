/*
 * Stores named screen layouts, each with a panel count and a collection of panel rectangles. Two
 * setup helpers create a layout, or correct its count, and add panel geometry only where none
 * matches, so repeated calls with the same arguments create nothing new. Two small holder classes
 * carry a selected layout, one as a reference and one as the object, and raise a change event when
 * it changes. A monitor configuration points at a view and derives a number from the name of the
 * layout its view type refers to. The persistent classes serialize their extra fields after the
 * base fields and send unknown property names to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Xml.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.Events;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Monitors
{
    #region SpvQuadsLayout
    [Serializable]
    [FxClass(TableName = "QuadsLayouts")]
    public class SpvQuadsLayout
        : FxDBObject
    {
        /// <summary>
        /// Stays -1 until a value is assigned or read from the stream.
        /// </summary>
        private int panelsNumber = -1;
        FxCollection panels;

        #region SpvQuadsLayout(...)

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("PanelsNumber", PanelsNumber);
        }
        public SpvQuadsLayout(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                // State is reset to 0 here and in the parameterless constructor.
                State = 0;
                PanelsNumber = (int)info.GetValue("PanelsNumber", typeof(int));
                // Panels is not part of the serialized data; InitCollectionFromObject is called
                // for it instead.
                InitCollectionFromObject(typeof(SpvQuadsLayout), "Panels");
            }
            AfterSerializeConstructor(info, typeof(SpvQuadsLayout));
        }

        public SpvQuadsLayout()
        {
            State = 0;
        }

        #endregion
        #region "Properties"
        [FxProperty(NoUI = true, Sort = true)]
        public int PanelsNumber
        {
            get { return panelsNumber; }
            set
            {
                if (panelsNumber != value)
                {
                    panelsNumber = value;
                    SetDirty();
                }
            }
        }

        
        /// <summary>
        /// Exact, case-sensitive comparison with the name Tour.
        /// </summary>
        public bool IsTour()
        {
            return this.Name == "Tour";
        }

        /// <summary>
        /// Panels whose QuadsLayout property references this layout; assigning the collection does
        /// not mark the object dirty.
        /// </summary>
        [FxProperty(ReferencedClass = typeof(SpvPanel), ReferencedProperty = "QuadsLayout", Section="")]
        public FxCollection Panels
        {
            get { return panels; }
            set { panels = value; }
        }

        #endregion
        #region "Methods"

        /// <summary>
        /// Loads all layouts, finds one by exact name and returns a cached instance. A missing
        /// layout is created and saved; an existing one with a different PanelsNumber is corrected.
        /// Example: a stored 2x2 with PanelsNumber 3, called with 4, is cloned, set to 4, updated,
        /// and its cached version returned; if 4 is already stored, the found object comes back
        /// unchanged.
        /// </summary>
        internal static SpvQuadsLayout AssertExistence(string name, int panelsNumber)
        {
            FxCollection layouts = new FxCollection(typeof(SpvQuadsLayout));
            layouts.GetObjects();

            SpvQuadsLayout layout = (SpvQuadsLayout)layouts.SearchObject("Name", FxOperator.Equals, name);

            if (layout == null)
            {
                layout = new SpvQuadsLayout();
                layout.Name = name;
                layout.PanelsNumber = panelsNumber;
                layout.Save(true);
                // The cached copy is returned rather than the instance just saved.
                layout = (SpvQuadsLayout)layout.GetCachedVersion();
            }
            else
            {
                if (layout.PanelsNumber != panelsNumber)
                {
                    // The change goes through an edit clone rather than the fetched object, and
                    // the cached version is fetched again after Update.
                    SpvQuadsLayout repaired = (SpvQuadsLayout)layout.GetEditClone();
                    repaired.PanelsNumber = panelsNumber;
                    repaired.Update();
                    layout = (SpvQuadsLayout)repaired.GetCachedVersion();
                }
            }

            return layout;
        }

        /// <summary>
        /// Ensures the layout exists, then one SpvPanel per rectangle; stored panels missing from
        /// the array are left in place, and a null array only asserts the layout.
        /// </summary>
        public static void AssertExistence(string layoutName, int panelsNumber, params RectangleF[] panels)
        {
            SpvQuadsLayout layout = AssertExistence(layoutName, panelsNumber);

            if (panels != null)
            {
                // Loads the layout's stored panels so the searches below can find them.
                if (layout != null && layout.Panels != null)
                    layout.Panels.GetObjects();

                int i = 0;
                foreach (RectangleF rect in panels)
                {
                    SpvPanel panel = null;
                    if (layout.Panels != null)
                    {
                        // A panel matches only on the layout plus exact float equality of all four
                        // values, so a rectangle that differs in any of them gets a new panel.
                        FxFilter filter = new FxFilter(typeof(SpvPanel));
                        filter.AddCondition("QuadsLayout", FxOperator.Equals, layout);
                        filter.AddCondition("Left", FxOperator.Equals, rect.Left);
                        filter.AddCondition("Top", FxOperator.Equals, rect.Top);
                        filter.AddCondition("Width", FxOperator.Equals, rect.Width);
                        filter.AddCondition("Height", FxOperator.Equals, rect.Height);
                        panel = (SpvPanel)layout.Panels.SearchObject(filter);
                    }

                    if (panel == null)
                    {
                        SpvPanel r = new SpvPanel();
                        r.QuadsLayout = layout;
                        // i counts every rectangle, matched or not, so a new panel's PanelIndex is
                        // its position in the array; with the first of two rectangles already
                        // stored, the second is created with PanelIndex 1.
                        r.PanelIndex = i;
                        r.Left = rect.Left;
                        r.Top = rect.Top;
                        r.Width = rect.Width;
                        r.Height = rect.Height;
                        r.Save();
                        panel = (SpvPanel) r.GetCachedVersion();
                    }
                    ++i;
                }
            }
        }

        #endregion

        #region SpvQuadsLayout - Required overrides
        /// <summary>
        /// Handles Panels and PanelsNumber; other names go to FxDBObject's lookup after find is
        /// cleared.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object result = null;
            switch (property)
            {
                case "Panels":
                    result = this.Panels;
                    break;
                case "PanelsNumber":
                    result = PanelsNumber;
                    break;
                default:
                    find = false;
                    break;
            }

            if (!find)
                result = base.GetPropertyValue(property, ref find);

            return result;
        }
        /// <summary>
        /// Casts directly, so a null PanelsNumber throws on unboxing and a value of the wrong type
        /// throws InvalidCastException.
        /// </summary>
        public override bool SetPropertyValue(string property, object value)
        {
            bool result = true;
            switch (property)
            {
                case "Panels":
                    Panels = (FxCollection)value;
                    break;
                case "PanelsNumber":
                    PanelsNumber = (int)value;
                    break;
                default:
                    result = false;
                    break;
            }
            if (!result)
                result = base.SetPropertyValue(property, value);
            return result;
        }
        #endregion
    }
    #endregion
    #region SpvQuadsLayoutPanel
    /// <summary>
    /// Holds the selected layout as a reference and announces changes; it has no dirty tracking.
    /// </summary>
    public class SpvQuadsLayoutPanel
    {
        FxReference selectedQuadsLayout;
        [FxProperty(ReferencedClass=typeof(SpvQuadsLayout), NoUI=true, Wrapper=FxPropertyWrapperStyle.Both)]
        public FxReference SelectedQuadsLayout
        {
            get { return selectedQuadsLayout; }
            set
            {
                // Fires only on a real change: null to non-null, non-null to null, or a non-null
                // reference replaced by one that is not Equal to it.
                if (
                    selectedQuadsLayout == null && value != null ||
                    selectedQuadsLayout != null && value == null ||
                    selectedQuadsLayout != null && !selectedQuadsLayout.Equals(value)
                    )
                {
                    selectedQuadsLayout = value;
                    if (SelectedQuadsLayoutChanged != null)
                        SelectedQuadsLayoutChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler SelectedQuadsLayoutChanged;
    }
    #endregion
    #region SpvQuadsLayoutWrapper
    /// <summary>
    /// Like SpvQuadsLayoutPanel, but holds the layout object itself and detects a change with the
    /// != operator.
    /// </summary>
    public class SpvQuadLayoutWrapper
    {
        private SpvQuadsLayout quadsLayout;

        [FxProperty(NoUI = true, Wrapper = FxPropertyWrapperStyle.Both)]
        public SpvQuadsLayout QuadsLayout
        {
            get { return quadsLayout; }
            set
            {
                if (quadsLayout != value)
                {
                    quadsLayout = value;
                    if (QuadsLayoutChanged != null)
                        QuadsLayoutChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler QuadsLayoutChanged;
    }
    #endregion

    #region SpvMonitor(s)Configuration
    [Serializable]
    [FxClass(TableName = "MonitorConfigurations", CanFilter = true)]
    public class SpvConfigurationMonitor
        : FxDBObject
    {
        /// <summary>
        /// Reference to the SpvView this configuration uses; null means none.
        /// </summary>
        private FxReference view = null;

        #region SpvConfigurationMonitor(...)
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("View", View);
        }

        public SpvConfigurationMonitor(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                View = info.GetValue("View", typeof(FxReference)) as FxReference;
            }
            AfterSerializeConstructor(info, typeof(SpvConfigurationMonitor));
        }

        public SpvConfigurationMonitor()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Overridden only to set the length, the label and the sites where the name appears; the
        /// value stays in the base.
        /// </summary>
        [FxProperty(Sort = true, Length = 100, Label = "!strPropertyFxDBObjectNameLabel", Sites = FxPropertySites.Viewer | FxPropertySites.Editor)]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [FxProperty(ReferencedClass = typeof(SpvView))]
        public FxReference View
        {
            get
            {
                return view;
            }
            set
            {
                if (!object.Equals(view, value))
                {
                    view = value;
                    SetDirty();
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Follows View to its SpvView, then that view's ViewType to a SpvQuadsLayout, and maps the
        /// layout's name to a number. A missing view, view type or layout gives 0, as does 0x0; 1x1
        /// gives 1, 2x2 gives 2, 1x5 gives 3, 3x3 gives 4, 1x12 gives 5 and 4x4 gives 6. Any other
        /// name gives 7, so a view whose type is the layout 3x3 yields 4.
        /// </summary>
        public int GetNewState()
        {
            int result = 0;
            if (this.view != null)
            {
                SpvView objectView = (SpvView)this.view.GetObject();
                if (objectView.ViewType != null)
                {
                    SpvQuadsLayout layout = (SpvQuadsLayout)objectView.ViewType.GetObject();
                    if (layout != null)
                    {
                        // Names must match exactly; a name such as 3X3 falls through to 7.
                        if (layout.Name == "0x0")
                            result = 0;
                        else if (layout.Name == "1x1")
                            result = 1;
                        else if (layout.Name == "2x2")
                            result = 2;
                        else if (layout.Name == "1x5")
                            result = 3;
                        else if (layout.Name == "3x3")
                            result = 4;
                        else if (layout.Name == "1x12")
                            result = 5;
                        else if (layout.Name == "4x4")
                            result = 6;
                        else
                            result = 7;
                    }
                }
            }
            return result;
        }
        #endregion

        #region SpvConfigurationMonitor - Required overrides
        /// <summary>
        /// Only View is handled here; other names go to the base.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object result = null;
            switch (property)
            {
                case "View": result = View; break;
                default: find = false; break;
            }

            if (!find)
                result = base.GetPropertyValue(property, ref find);

            return result;
        }
        public override bool SetPropertyValue(string property, object value)
        {
            bool result = true;
            switch (property)
            {
                case "View": View = (FxReference)value; break;
                default: result = false; break;
            }
            if (!result)
                result = base.SetPropertyValue(property, value);
            return result;
        }
        #endregion
    }
    #endregion
}
