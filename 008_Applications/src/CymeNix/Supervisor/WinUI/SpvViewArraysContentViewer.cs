/*
 * Shows the array-valued properties of one object as a table. Each PropertyInfo in an
 * SpvViewArrays value becomes a column, and row i holds element i of each property's list read
 * from ClassUsed. Setting Value moves the ClassTypeChanged and ClassUsedChanged handlers to the
 * new value and rebuilds the table; later, either event rebuilds the whole list again. The size
 * properties fall back to the framework text size unless the property attribute fixes a width or
 * height.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.WinUI
{
    public class SpvViewArraysContentViewer : FxContentViewer
    {
        private IContainer components = null;
        /// <summary>
        /// Docked to fill the viewer; control_RefreshRequested clears and refills it on every
        /// rebuild.
        /// </summary>
        private FxListView listControl;

        /// <summary>
        /// Create a new SpvViewArraysContentViewer instance.
        /// </summary>
        public SpvViewArraysContentViewer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Utilizziamo le dispose fatte su ContainerControl in quanto la UserControl NON gestisce automaticamente
        /// il dispose dei membri del container
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new Container();
            this.listControl = new FxListView();
            this.SuspendLayout();
            // 
            // listControl
            // 
            this.listControl.AllowColumnReorder = true;
            this.listControl.Dock = DockStyle.Fill;
            this.listControl.FullRowSelect = true;
            this.listControl.HideSelection = true;
            this.listControl.Location = new Point(0, 0);
            this.listControl.MultiSelect = false;
            this.listControl.Name = "listControl";
            this.listControl.Size = new Size(160, 150);
            this.listControl.TabIndex = 2;
            this.listControl.View = View.Details;
            // 
            // SpvViewArraysContentViewer
            // 
            this.Controls.Add(this.listControl);
            this.Name = "SpvViewArraysContentViewer";
            this.Size = new Size(176, 56);
            this.ResumeLayout(false);    
        }
        /// <summary>
        ///  Get the range width are consumed by editor
        /// </summary>
        public override int MinWidth
        {
            get
            {
                int result = FxViewer.TextSize.Width;
                // A Width of -1 means no fixed width, so the framework text width is used.
                if (PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                    result = PropertyViewer.Property.FxPropertyAttribute.Width;
                return result;
            }
        }
        public override Framework.UI.FxHeightStyle HeightStyle
        {
            get
            {
                Framework.UI.FxHeightStyle result = base.HeightStyle;
                if (PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                    result = Framework.UI.FxHeightStyle.xcNotArrange;
                return result;
            }
        }
        public override Framework.UI.FxWidthStyle WidthStyle
        {
            get
            {
                Framework.UI.FxWidthStyle result = base.WidthStyle;
                if (PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                    result = Framework.UI.FxWidthStyle.xcNotArrange;
                return result;
            }
        }
        /// <summary>
        /// Get the range height are consumed by editor
        /// </summary>
        public override int MinHeight
        {
            get
            {
                int result = FxViewer.TextSize.Height;
                if (PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                    result = PropertyViewer.Property.FxPropertyAttribute.Height;
                return result;
            }
        }
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Detaches from the old value before it is replaced, so a replaced object no
                // longer triggers rebuilds.
                if (this.Value != null)
                {
                    SpvViewArrays viewArray = this.Value as SpvViewArrays;
                    if (viewArray != null)
                    {
                        viewArray.ClassTypeChanged -= new EventHandler(control_RefreshRequested);
                        viewArray.ClassUsedChanged -= new EventHandler(control_RefreshRequested);
                    }

                }

                base.Value = value;

                SpvViewArrays newViewArray = value as SpvViewArrays;
                if (newViewArray != null)
                {
                    newViewArray.ClassTypeChanged += new EventHandler(control_RefreshRequested);
                    newViewArray.ClassUsedChanged += new EventHandler(control_RefreshRequested);
                }
                // Also runs for a null value, which leaves an empty list because the rebuild
                // clears everything first.
                control_RefreshRequested(this, EventArgs.Empty);
            }
        }
        void control_RefreshRequested(object sender, EventArgs e)
        {
            SpvViewArrays viewArray = this.Value as SpvViewArrays;
            // Columns and items are cleared before the value is checked, so an incomplete value
            // shows an empty table instead of old rows.
            this.listControl.Items.Clear();
            this.listControl.Columns.Clear();
            if (viewArray != null && viewArray.Properties != null && viewArray.Properties.Count > 0 && viewArray.ClassUsed != null && viewArray.ClassType != null)
            {
                foreach (PropertyInfo pInfo in viewArray.Properties)
                {
                    string propertyLabel = "";
                    // The label comes from the class's property metadata when it has an entry
                    // under this name. Otherwise a resource key is built, for example Count
                    // declared on Item gives '!strPropertyItemCountLabel'. Either way the
                    // translator localizes it.
                    if (((FxObject)viewArray.ClassUsed).ClassInfo.PropertiesByName.Contains(pInfo.Name))
                        propertyLabel = ((FxClassPropertyInfo)((FxObject)viewArray.ClassUsed).ClassInfo.PropertiesByName[pInfo.Name]).Label;
                    else
                        propertyLabel = "!strProperty" + pInfo.DeclaringType.Name + pInfo.Name + "Label";

                    this.listControl.Columns.Add(FxFramework.Framework.Translator.GetLocalizedString(propertyLabel), 2, HorizontalAlignment.Center);
                }

                // Row count comes from the first property's list only; when the first property is
                // not an IList there are zero rows.
                IList primaProp = viewArray.Properties[0].GetValue(viewArray.ClassUsed, null) as IList;
                int maxArrays = primaProp == null ? 0 : primaProp.Count;

                for (int i = 0; i < maxArrays; i++)
                {
                    FxListViewItem newItem = new FxListViewItem();
                    bool second = true;

                    foreach (PropertyInfo pInfo in viewArray.Properties)
                    {
                        IList newProp = pInfo.GetValue(viewArray.ClassUsed, null) as IList;
                        string newContent = "";
                        // Null elements, elements whose text is empty, and properties that are not
                        // an IList all show as empty cells.
                        if (newProp != null && newProp[i] != null && !String.IsNullOrEmpty(newProp[i].ToString()))
                            newContent = newProp[i].ToString();

                        // second is true only for the first property, whose value becomes the item
                        // text; each later property adds a subitem, keeping cells in column order.
                        if (second)
                        {
                            newItem.Text = newContent;
                            second = false;
                        }
                        else
                            newItem.SubItems.Add(newContent);
                    }//end foreach 

                    this.listControl.Items.Add(newItem);
                }//end for

                // Column widths are reset only after all rows have been added.
                foreach (FxColumnHeader ch in listControl.Columns)
                    ch.Width = -1;
            }//end if

        }
    }//end class SpvViewArraysContentViewer
}
