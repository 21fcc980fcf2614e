/*
 * Holds the style a designer sets for a panel. The style is inherited from the parent attribute
 * while the panel's own field is null, and is Window1 at the root of the chain. The setter clears
 * the field when given the inherited style, so ShouldSerializeStyle reports only real overrides
 * and ResetStyle returns the panel to inheritance. FxPanelRenderInfoAttribute adds nothing and
 * reuses all of this under a second name.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.ComponentModel;

  #region FxBeginPanelRenderInfoAttribute
  [TypeConverter(typeof(FxControlRenderInfoAttributeTypeConverter))]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  public class FxBeginPanelRenderInfoAttribute : FxControlRenderInfoAttribute
  {
    FxControlStyles? style;

    #region Properties
    #region Parent
    /// <summary>
    /// Typed view of the base Parent; the cast throws if the base link holds an attribute of
    /// another type.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    internal new FxBeginPanelRenderInfoAttribute Parent
    {
      get
      {
        return (FxBeginPanelRenderInfoAttribute)base.Parent;
      }
      set
      {
        base.Parent = value;
      }
    }
    #endregion

    #region Style
    [Category("Container")]
    [Description("Indicates style of rendered panel")]
    public FxControlStyles Style
    {
      get
      {
        return this.style == null ? DefaultStyle : this.style.Value;
      }
      set
      {
        // Setting the style currently inherited stores null rather than a copy, for example
        // Window1 with no parent. The panel then keeps following its parent if that parent
        // changes.
        if (value == DefaultStyle)
        {
          this.style = null;
        }
        else
        {
          this.style = value;
        }
      }
    }
    private FxControlStyles DefaultStyle
    {
      get
      {
        return Parent == null ? FxControlStyles.Window1 : Parent.Style;
      }
    }
    public bool ShouldSerializeStyle()
    {
      return this.style != null;
    }
    public void ResetStyle()
    {
      this.style = null;
    }
    #endregion
    #endregion
  }
  #endregion

  #region FxPanelRenderInfoAttribute
  [TypeConverter(typeof(FxControlRenderInfoAttributeTypeConverter))]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  public class FxPanelRenderInfoAttribute : FxBeginPanelRenderInfoAttribute
  {
  }
  #endregion
}
