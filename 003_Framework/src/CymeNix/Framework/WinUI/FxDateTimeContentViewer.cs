/*
 * Shows a date-and-time value in one docked DateTimePicker and reports edits back to the viewer
 * framework. Setting Value stores it in the base class. It then either displays the value with the
 * culture pattern or blanks the field when the value isn't a DateTime the picker can hold. User
 * edits come back through the picker's ValueChanged handler, which writes base.Value and calls
 * FireValueChanged. ViewerStyle keeps the picker's Enabled state in step with ReadOnly, and the
 * sizing members ask for a fixed height of one text line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
    public class FxDateTimeContentViewer : FxContentViewer
    {
        public FxDateTimeContentViewer()
        {
            this.InitializeComponent();
            // Fecha y hora con los formatos cortos de la cultura, como en las listas
            this.dtpDatePicker.Format = DateTimePickerFormat.Custom;
            this.dtpDatePicker.CustomFormat = this.dateFormat;
            this.dtpDatePicker.ValueChanged += new System.EventHandler(this.dtpDatePicker_ValueChanged);
        }
        #region Sizes

        /// <summary>
        /// Field initializers run before the constructor body, so this pattern is ready when the
        /// constructor sets the picker's CustomFormat; under en-US it is "M/d/yyyy h:mm:ss tt".
        /// </summary>
        private readonly string dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
        private System.Windows.Forms.DateTimePicker dtpDatePicker;
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.dtpDatePicker = new System.Windows.Forms.DateTimePicker();
            this.SuspendLayout();
            // 
            // dtpDatePicker
            // 
            this.dtpDatePicker.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dtpDatePicker.Location = new System.Drawing.Point(0, 0);
            this.dtpDatePicker.Name = "dtpDatePicker";
            this.dtpDatePicker.Size = new System.Drawing.Size(296, 20);
            this.dtpDatePicker.TabIndex = 0;
            this.Controls.Add(this.dtpDatePicker);
            // 
            // FxDateTimeContentViewer
            // 
            this.Name = "FxDateTimeContentViewer";
            this.Size = new System.Drawing.Size(296, 150);
            this.ResumeLayout(false);
        }

        public override void Translate()
        {
        }
        public override int MinWidth
        {
            get
            {
                return FxViewer.TextSize.Width;
            }
        }
        public override int MinHeight
        {
            get
            {
                return FxViewer.TextSize.Height;
            }
        }

        public override CymeNix.Framework.UI.FxHeightStyle HeightStyle
        {
            get
            {
                return CymeNix.Framework.UI.FxHeightStyle.StyleFixHeight;
            }
        }
        #endregion
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                // The picker only accepts values between its MinimumDateTime and MaximumDateTime,
                // so null, a non-DateTime or a date outside that range counts as no date; in that
                // case the picker keeps its previous Value behind the blank format.
                bool hasDate = value is DateTime && (DateTime)value >= DateTimePicker.MinimumDateTime && (DateTime)value <= DateTimePicker.MaximumDateTime;
                // Una fecha vacía (DateTime.MinValue) se muestra como un campo vacío; Mono no repinta al cambiar el formato
                this.dtpDatePicker.CustomFormat = hasDate ? this.dateFormat : " ";
                this.dtpDatePicker.Invalidate();
                if (hasDate)
                {
                    // Assigning the picker's Value raises its ValueChanged handler, which would
                    // restore the format, write base.Value and call FireValueChanged; these two
                    // calls bracket that programmatic change.
                    this.DisableValueChanged();
                    this.dtpDatePicker.Value = (DateTime)value;
                    this.EnableValueChanged();
                }
            }
        }

        private void dtpDatePicker_ValueChanged(object sender, System.EventArgs e)
        {
            // Restores the full pattern, so a field shown blank displays the date once the user
            // picks one.
            this.dtpDatePicker.CustomFormat = this.dateFormat;
            base.Value = this.dtpDatePicker.Value;
            this.FireValueChanged(this, e);
        }
        public override CymeNix.Framework.UI.FxViewerStyle ViewerStyle
        {
            get
            {
                return base.ViewerStyle;
            }
            set
            {
                base.ViewerStyle = value;
                this.dtpDatePicker.Enabled = !this.ReadOnly;
            }
        }
    }
}
