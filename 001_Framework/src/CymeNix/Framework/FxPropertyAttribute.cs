/*
 * Declares two reflection attributes. FxPropertyAttribute carries a property's database mapping
 * and its viewer layout and behaviour, and FxCommandAttribute marks a method as a viewer command
 * with its caption, image and tooltip settings. Most settings are plain auto-properties defaulting
 * to false or null; a few keep explicit defaults in backing fields. Three are stored as object so
 * that "never set" (null) can be told apart from an explicit value. FxClientClassPropertyInfo
 * reads Length, MinValue and MaxValue from here to work out input limits.
 */
namespace CymeNix.Framework
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using CymeNix.Framework.UI;

    /// <summary>
    /// Describe una propiedad de un objeto del framework: su campo en la base de datos,
    /// y como se muestra en los visores (secciones, envoltorio, estilo, tamaño...).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited=true, AllowMultiple=false)]
    public class FxPropertyAttribute : Attribute
    {
        // Fields
        private int width = -1;
        /// <summary>
        /// Width, Height, SortNumber and the separations start at -1 and are returned exactly as
        /// stored when not set.
        /// </summary>
        private int height = -1;
        private int sortNumber = -1;
        private int separationWidth = -1;
        private int separationHeight = -1;
        private int maxPerRow = 1;
        /// <summary>
        /// Because this defaults to 250, FxClientClassPropertyInfo.MaxChars returns 250 for any
        /// property that does not set Length, numeric ones included.
        /// </summary>
        private int length = 250;
        private bool nullable = true;
        private FxReferenceCascadeType cascade = FxReferenceCascadeType.CascadeInJet;
        /// <summary>
        /// Nullable so the Sites getter can pick a default from NoUI when nothing was assigned.
        /// </summary>
        private FxPropertySites? sites;
        private KnownColor foreColor = KnownColor.Transparent;
        private ContentAlignment alignment = ContentAlignment.MiddleLeft;
        /// <summary>
        /// Boxed as object: null means the attribute never set the value, which the internal
        /// _Vertical, _Cloned and _MatrixCommands accessors expose.
        /// </summary>
        private object vertical;
        private object cloned;
        private object matrixCommands;

        // Database
        public string FieldName { get; set; }
        public bool NoDB { get; set; }
        public bool Key { get; set; }
        public bool Id { get; set; }
        public bool Version { get; set; }
        public bool Type { get; set; }
        public bool Unique { get; set; }
        public bool Sort { get; set; }
        public bool Encrypted { get; set; }
        public bool Reference { get; set; }
        public int Length { get { return this.length; } set { this.length = value; } }
        public object DBNullValue { get; set; }
        public bool Nullable { get { return this.nullable; } set { this.nullable = value; } }
        public Type ReferencedClass { get; set; }
        public string ReferencedProperty { get; set; }
        public FxReferenceCascadeType Cascade { get { return this.cascade; } set { this.cascade = value; } }
        public FxPropertySettingCategory Setting { get; set; }
        public FxFileType FileType { get; set; }
        public string FileExtension { get; set; }
        public bool IsEventDateProperty { get; set; }
        public bool ForceAccessLevel { get; set; }
        public bool Localizable { get; set; }

        // User interface
        public bool NoUI { get; set; }
        public string Label { get; set; }
        public string Section { get; set; }
        // Sin sitios indicados: en todos, o en ninguno si es NoUI
        public FxPropertySites Sites { get { return this.sites ?? (this.NoUI ? FxPropertySites.None : FxPropertySites.All); } set { this.sites = value; } }
        public FxPropertyWrapperStyle Wrapper { get; set; }
        public FxControlStyles Style { get; set; }
        public DockStyle Dock { get; set; }
        public ContentAlignment Alignment { get { return this.alignment; } set { this.alignment = value; } }
        public PictureBoxSizeMode SizeMode { get; set; }
        public KnownColor ForeColor { get { return this.foreColor; } set { this.foreColor = value; } }
        public int Width { get { return this.width; } set { this.width = value; } }
        public int Height { get { return this.height; } set { this.height = value; } }
        public int SortNumber { get { return this.sortNumber; } set { this.sortNumber = value; } }
        public int SeparationWidth { get { return this.separationWidth; } set { this.separationWidth = value; } }
        public int SeparationHeight { get { return this.separationHeight; } set { this.separationHeight = value; } }
        public int MaxPerRow { get { return this.maxPerRow; } set { this.maxPerRow = value; } }
        public bool MinHeight { get; set; }
        public bool IsHeightVariable { get; set; }
        public bool Multiline { get; set; }
        public bool ReadOnly { get; set; }
        public bool Transparent { get; set; }
        public bool EditInViewers { get; set; }
        public bool EditWholeField { get; set; }
        public bool AutoSelect { get; set; }
        public bool SpinButton { get; set; }
        public bool ComboMustBeSorted { get; set; }
        public bool AllowMultipleColumns { get; set; }
        public bool HideAcceptCancelButtons { get; set; }
        public bool ShowSelection { get; set; }
        public bool ShowLines { get; set; }
        public bool HideRootNodes { get; set; }
        public bool Expanded { get; set; }
        public bool IgnoreFocus { get; set; }
        public bool Mesh { get; set; }
        public bool Link { get; set; }
        public string SelectionProperty { get; set; }
        public string SelectionGroupProperty { get; set; }
        public string SelectionGroupSelection { get; set; }
        /// <summary>
        /// Stored untyped; FxClientClassPropertyInfo converts it with Convert.ChangeType to the
        /// property's type, so MinValue = 0 on a decimal property becomes 0m.
        /// </summary>
        public object MinValue { get; set; }
        public object MaxValue { get; set; }

        public bool Vertical
        {
            // An unset value reads as false; the raw null stays visible only through _Vertical.
            get { return this.vertical != null && (bool) this.vertical; }
            set { this.vertical = value; }
        }

        internal object _Vertical { get { return this.vertical; } }

        public bool Cloned
        {
            get { return this.cloned != null && (bool) this.cloned; }
            set { this.cloned = value; }
        }

        internal object _Cloned { get { return this.cloned; } }

        public FxMatrixCommands MatrixCommands
        {
            // An unset value reads as FxMatrixCommands.Default.
            get { return this.matrixCommands == null ? FxMatrixCommands.Default : (FxMatrixCommands) this.matrixCommands; }
            set { this.matrixCommands = value; }
        }

        internal object _MatrixCommands { get { return this.matrixCommands; } }
    }

    /// <summary>
    /// Marca un metodo de un objeto del framework como comando de los visores.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited=true, AllowMultiple=false)]
    public class FxCommandAttribute : Attribute
    {
        // Fields
        private FxCommandSites sites = FxCommandSites.All;
        /// <summary>
        /// ImageRow and PaletteColor start at -1 when the attribute does not set them.
        /// </summary>
        private int imageRow = -1;
        private int paletteColor = -1;

        public FxCommandSites Sites { get { return this.sites; } set { this.sites = value; } }
        public string Caption { get; set; }
        public int ImageRow { get { return this.imageRow; } set { this.imageRow = value; } }
        public int PaletteColor { get { return this.paletteColor; } set { this.paletteColor = value; } }
        public bool LayoutAtEnd { get; set; }
        public bool NoUI { get; set; }
        public string Section { get; set; }
        public FxAccessLevel RequiredAccessLevel { get; set; }
        /// <summary>
        /// Estado inicial del comando en un objeto (visible, habilitado, con su texto), que se completa con sus propiedades
        /// &lt;Comando&gt;Visible, Enabled, State, Caption y ForeColor.
        /// </summary>
        public FxCommandProperties Properties { get { FxCommandProperties properties = new FxCommandProperties(); properties.Caption = this.Caption; return properties; } }
        public string ToolTipTitle { get; set; }
        public string ToolTipText { get; set; }
        public string ToolTipProperty { get; set; }
        public ToolTipIcon ToolTipIcon { get; set; }
        public int ToolTipActionValue { get; set; }
    }
}
