/*
 * Shows one property of one or more viewed objects as a drop-down list of FxPropertyOption items,
 * and keeps the viewer's value and the combo's selection in step. GetOptions builds the options
 * from one of several sources: a per-object options method intersected across all viewed objects,
 * enum values, the two booleans, or the stored objects of a referenced class. Setting Value from
 * outside rebuilds the item list when needed and selects the matching option. Picking an item
 * writes its value back and raises the value-changed event. Each opening of the list refills it,
 * and the droppingDown and isChangedByCombo flags keep these paths from feeding back into each
 * other.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI
{
	public class FxComboContentViewer : FxContentViewer
	{
		private FxComboBox cboContent;
		/// <summary>
		/// True from the combo's DropDown event until its DropUp event; warning comments are shown
		/// only in that span.
		/// </summary>
		private bool comboIsDropDown;
				
		/// <summary>
		/// True only while cboContent_DropDown refills the list, so selection events raised by that
		/// refill are ignored.
		/// </summary>
		private bool droppingDown;

        /// <summary>
        /// True only while FireValueChanged runs for a user pick, so a listener that writes Value
        /// back does not rebuild the combo.
        /// </summary>
        private bool isChangedByCombo;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.IContainer components;

		public FxComboContentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // Without a framework instance the combo gets no image list, so options show no icons.
            if (FxFramework.Framework != null)
            {
                cboContent.ImageList = ((FxClientReflector)FxFramework.Framework.Reflector).SmallIcons;
            }
        }

        /// <remarks>
        /// Use after having changed the UI Translation.
        /// </remarks>
        public override void Translate()
        {
            // Reassigning the current value runs the setter again. For a value that is neither
            // FxNothing nor FxSeveral, its second condition lets an unchanged value through, so
            // selection and enabled state are reapplied.
            Value = base.Value;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.cboContent = new FxComboBox();
            this.SuspendLayout();
            // 
            // cboContent
            // 
            this.cboContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboContent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboContent.Location = new System.Drawing.Point(0, 0);
            this.cboContent.Name = "cboContent";
            this.cboContent.Size = new System.Drawing.Size(150, 21);
            this.cboContent.TabIndex = 0;
            this.cboContent.Sorted = true;
            this.cboContent.DropDown += new System.EventHandler(this.cboContent_DropDown);
            this.cboContent.DropUp += new System.EventHandler(this.cboContent_DropUp);
            this.cboContent.SelectedIndexChanged += new System.EventHandler(this.cboContent_SelectedIndexChanged);
            // 
            // FxComboContentViewer
            // 
            this.Controls.Add(this.cboContent);
            this.Name = "FxComboContentViewer";
            this.Size = new System.Drawing.Size(150, 20);
            this.ResumeLayout(false);
        }
		#endregion

		/// <remarks>
		/// Minimum <see cref="FxViewer.Width"/> property, to allow it to show the <see cref="FxViewer.Text"/> property correctly.
		/// </remarks>
		public override int MinWidth
		{
			// The minimum size is the shared text size of FxViewer, not a measurement of this
			// combo's items.
			get {return FxViewer.TextSize.Width;}
		}
		/// <remarks>
		/// Minimum <see cref="FxViewer.Height"/> property, to allow it to show the <see cref="FxViewer.Text"/> property correctly.
		/// </remarks>
		public override int MinHeight
		{
			get {return FxViewer.TextSize.Height;}
		}

        public override FxHeightStyle HeightStyle
        {
            get
            {
                // A combo always occupies a single line, whatever the property.
                return FxHeightStyle.OneLine;
            }
        }

        /// <returns><see cref="FxPropertyOption"/></returns>
		private ArrayList GetOptions()
		{
            // Stays null when no source applies, for example for a string property; callers then
            // leave the combo empty.
            ArrayList options = null;
			IList ilist = null;
            FxPropertyViewer propertyViewer = (FxPropertyViewer)PropertyViewer;
            FxObjectViewer objectViewer = propertyViewer.ObjectViewer;
			if (objectViewer != null)
			{
				// The viewed objects come from ListValue when set, otherwise from the viewer's
				// value when that is a list; a single object yields no list.
				ilist = objectViewer.ListValue != null ? objectViewer.ListValue : objectViewer.Value as IList;
			}
			if (ilist != null && ilist.Count > 0)
			{
                if (PropertyViewer.Property.PropertyOptionsMethodInfo != null)
                {
                    // Only options offered by every viewed object survive. For example, if object
                    // A offers {x, y, z} and object B offers {y, z}, the result is {y, z}, with
                    // matching decided by the options' Equals.
                    options = new ArrayList((ICollection)PropertyViewer.Property.PropertyOptionsMethodInfo.Invoke(ilist[0], new object[] { }));
                    for (int i = 1; i < ilist.Count; i++)
                    {
                        ArrayList another = new ArrayList((ICollection)PropertyViewer.Property.PropertyOptionsMethodInfo.Invoke(ilist[i], new object[] { }));
                        // Walking backwards keeps RemoveAt from shifting indexes that have not
                        // been checked yet.
                        for (int j = options.Count - 1; j >= 0; j--)
                        {
                            FxPropertyOption option = (FxPropertyOption)options[j] as FxPropertyOption;
                            if (!another.Contains(option))
                            {
                                options.RemoveAt(j);
                            }
                        }
                    }
                }
                else
                {
                    Type type = ((FxClassPropertyInfo)PropertyViewer.Property).Property.PropertyType;
                    if (type.IsSubclassOf(typeof(Enum)))
                    {
                        FxEnumInfo enumInfo = ((FxReflector)(FxClientReflector)FxFramework.Framework.Reflector).GetEnumInfo(type);
                        options = new ArrayList();
                        foreach (Object value in Enum.GetValues(type))
                        {
                            options.Add(new FxPropertyOption(value, enumInfo.GetValueLabel(value), enumInfo.GetValueIconIndex(value)));
                        }
                    }
                    else if (type == typeof(bool))
                    {
                        options = new ArrayList();
                        options.Add(new FxPropertyOption(true, "!strGeneralBooleanTrue"));
                        options.Add(new FxPropertyOption(false, "!strGeneralBooleanFalse"));
                    }
                    else if (typeof(FxReference).IsAssignableFrom(type))
                    {
                        options = new ArrayList();
                        // The null choice is offered only when the property's attribute for this
                        // class marks it Nullable.
                        if (((FxClassPropertyInfo)PropertyViewer.Property).GetFxPropertyAttribute(((FxPropertyViewer)PropertyViewer).ObjectViewer.ClassInfo).Nullable)
                        {
                            options.Add(new FxPropertyOption(null, FxNothing.LocalizableLabel));
                        }
                        FxCollection col = new FxCollection(((FxClassPropertyInfo)PropertyViewer.Property).ReferencedClass.ClassType);
                        // Loads every stored object of the referenced class, one option each with
                        // its name and icon.
                        col.GetDBObjects();
                        foreach (FxDBObject dbObject in col.Objects)
                        {
                            FxReference reference = (FxReference)dbObject;
                            options.Add(new FxPropertyOption(reference, dbObject.Name, dbObject.GetIconIndex()));
                        }
                    }
                }
			} 
            else if (((FxClassPropertyInfo)propertyViewer.Property).Property.PropertyType == typeof(FxReference)) 
            {
                // With no viewed objects, a property typed exactly as FxReference always offers
                // the null choice first, whatever its Nullable setting.
                FxCollection col = new FxCollection(((FxClassPropertyInfo)propertyViewer.Property).ReferencedClass.ClassType);
				col.GetDBObjects();
                options = new ArrayList();
				options.Add(new FxPropertyOption(null, FxNothing.LocalizableLabel));
                if (col.HaveObjects())
                {
                    foreach (FxDBObject dbObject in col.Objects)
                    {
                        FxReference reference = (FxReference)dbObject;
                        FxPropertyOption option = new FxPropertyOption(reference, dbObject.Name, dbObject.GetIconIndex());
                        options.Add(option);
                    }
                }
			} 
            else if (((FxClassPropertyInfo)propertyViewer.Property).Property.PropertyType.IsEnum)
            {
                // This enum path gives labels but no icon indexes, unlike the enum path above.
                options = new ArrayList();
                FxEnumInfo enumInfo = FxFramework.Framework.Reflector.GetEnumInfo(((FxClassPropertyInfo)propertyViewer.Property).Property.PropertyType);
                ArrayList enumValues = new ArrayList(Enum.GetValues(((FxClassPropertyInfo)propertyViewer.Property).Property.PropertyType));
                foreach (object eValue in enumValues)
                {
                    options.Add(new FxPropertyOption(eValue, enumInfo.GetValueLabel(eValue)));
                }
            }
            return options;
		}

        private bool MustBeSorted()
        {
            // Sorting is the default when there is no property viewer; otherwise the property's
            // attribute decides.
            bool result = true;
            FxPropertyViewer propertyViewer = (FxPropertyViewer)PropertyViewer;
            if (propertyViewer != null)
            {
                result = ((FxClassPropertyInfo)propertyViewer.Property).FxPropertyAttribute.ComboMustBeSorted;
            }
            return result;
        }

        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Proceeds when the value differs, comparing with null-aware Equals. It also
                // proceeds for an equal value whenever the stored value is not an FxPropertyOption
                // and the new value is neither FxNothing nor FxSeveral. For example, setting 5
                // over a stored 5 still runs, but setting an FxNothing over an equal FxNothing
                // does not.
                if ((base.Value == null ? value != null : !base.Value.Equals(value)) || (!(base.Value is FxPropertyOption) && !(value is FxNothing) && !(value is FxSeveral)))
                {
                    base.Value = value;

                    if (!isChangedByCombo)
                    {
                        FxPropertyOption option = null;
                        // Only the first item is examined: the loop leaves on its first pass,
                        // keeping that item only when its value equals the new one; otherwise the
                        // list is rebuilt below.
                        foreach (FxPropertyOption opt in cboContent.Items)
                        {
                            if (value == null ? opt.Value != null : !value.Equals(opt.Value))
                            {
                                break;
                            }
                            option = opt;
                            break;
                        }

                        DisableValueChanged();
                        
                        if (option == null)
                        {
                            ArrayList arrayList = null;
                            // A missing value or FxSeveral gets a single labelled placeholder
                            // option, so the combo shows that label instead of a blank.
                            if (value is FxNothing || value == null)
                            {
                                arrayList = new ArrayList();
                                arrayList.Add(new FxPropertyOption(value, FxNothing.LocalizableLabel));
                            }
                            else if (value is FxSeveral)
                            {
                                arrayList = new ArrayList();
                                arrayList.Add(new FxPropertyOption(value, FxSeveral.LocalizableLabel));
                            }
                            else
                            {
                                arrayList = GetOptions();
                            }
                            if (arrayList != null)
                            {
                                for (int i = 0; i < arrayList.Count; i++)
                                {
                                    FxPropertyOption opt = (FxPropertyOption)arrayList[i];
                                    if (opt.Value == null ? base.Value == null : opt.Value.Equals(base.Value))
                                    {
                                        // For a reference whose stored object can still be loaded,
                                        // the option takes the viewer's own instance, so the
                                        // option and base.Value hold the same object.
                                        FxReference reference = base.Value as FxReference;
                                        if (reference != null)
                                        {
                                            FxDBObject obj = reference.GetDBObject();
                                            if (obj != null)
                                            {
                                                opt.Value = base.Value;
                                            }
                                        }
                                        option = opt;
                                        break;
                                    }
                                }
                            }
                            cboContent.Items.Clear();
                            if (arrayList != null)
                                cboContent.Items.AddRange(arrayList.ToArray());
                            // A value matching no option falls back to the first option and is
                            // traced. Selecting it raises SelectedIndexChanged, whose handler then
                            // stores that option's value in base.Value.
                            if (option == null && arrayList != null && arrayList.Count > 0)
                            {
                                option = (FxPropertyOption)arrayList[0];
                                if (option.Value != null)
                                    Trace.WriteLine("Automatically changing combo value from \"" + value.ToString() + "\" to \"" + option.Value.ToString() + "\" (\"" + option.Label.ToString() + "\"), because it is not a valid option");
                                else
                                    Trace.WriteLine("Automatically changing combo value from \"" + value.ToString() + "\" to \"null\" (\"" + option.Label.ToString() + "\"), because it is not a valid option");
                            }
                        }
                        cboContent.SelectedItem = option;

                        EnableValueChanged();
                    }
                    
                    // The combo is locked when read-only or when the value is FxNothing. This runs
                    // even when isChangedByCombo skipped the list update above.
                    cboContent.Enabled = !ReadOnly && !(base.Value is FxNothing);
                }
            }
        }

        public override FxViewerStyle ViewerStyle
        {
        get {return base.ViewerStyle;}
        set
            {
                base.ViewerStyle = value;
                // Uses the same enabling rule as the Value setter, since a style change can alter
                // ReadOnly.
                cboContent.Enabled = !ReadOnly && !(base.Value is FxNothing);
            }
        }

		// Events

        private void cboContent_DropUp(object sender, System.EventArgs e)
		{
			comboIsDropDown = false;
		}

        private void cboContent_DropDown(object sender, System.EventArgs e)
		{
			comboIsDropDown = true;
			// Setting droppingDown first makes the SelectedIndexChanged handler ignore the
			// clearing, refilling and reselecting below, so refreshing the list never changes the
			// value.
			droppingDown = true;
			try
			{
				// Sort order is applied before the items are added, so the refill lands already
				// ordered.
				cboContent.Sorted = MustBeSorted();
				Object oSelectedItem = cboContent.SelectedItem;
				cboContent.Items.Clear();
				ArrayList options = GetOptions();
				if (options != null)
				{
					cboContent.Items.AddRange(options.ToArray());
				}
				// The previous selection is kept when an equal option is in the fresh list;
				// otherwise the first item is selected.
				bool found = options != null && options.Contains(oSelectedItem);
				if (found)
				{
					cboContent.SelectedItem = oSelectedItem;
				}
				else
				{
					if (cboContent.Items != null && cboContent.Items.Count > 0)
					{
						cboContent.SelectedItem = cboContent.Items[0];
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are traced and swallowed, which can leave the list empty or only partly
				// filled.
				Trace.WriteLine("Error dropping down combo: " + ex.Message);
			}
			finally
			{
				// Cleared in finally so a failed refill cannot leave later selections ignored.
				droppingDown = false;
			}
		}

        private void cboContent_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!droppingDown)
			{
				// An empty selection maps to null.
				object val = (cboContent.SelectedItem == null ? null : (object)((FxPropertyOption)cboContent.SelectedItem).Value);
				// On object operands != compares references, so a boxed bool or enum from an
				// option counts as a change even when it is equal.
				if (base.Value != val)
				{
                    base.Value = val;

                    // While listeners run, the Value setter may store a new value but leaves the
                    // items and selection alone.
                    isChangedByCombo = true;
                    FireValueChanged(this, EventArgs.Empty);
                    isChangedByCombo = false;
				}

                FxPropertyOption selectedItem = (FxPropertyOption)cboContent.SelectedItem;
                // A warning comment shows only while the user has the list open, and only if the
                // picked option carries one.
                if (selectedItem != null && comboIsDropDown && selectedItem.LocalizableComment != null)
                {
                    ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(selectedItem.LocalizableComment, string.Empty, MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
                }
			}
		}
    }
}
