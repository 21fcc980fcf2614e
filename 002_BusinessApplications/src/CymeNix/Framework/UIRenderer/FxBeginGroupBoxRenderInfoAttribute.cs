/*
 * Holds the caption and style a designer sets for a group box. Each value is inherited from a
 * parent attribute of the same type until it is set explicitly. A null field means the value is
 * inherited: the getters fall back to the parent's value, or to an empty caption and Window1 at
 * the root. The setters store null when given the inherited value. The ShouldSerialize and Reset
 * pairs follow the designer pattern, so only explicitly set values are written out.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.ComponentModel;

  #region class FxBeginGroupBoxRenderInfoAttribute : FxControlRenderInfoAttribute
  [TypeConverter(typeof(FxControlRenderInfoAttributeTypeConverter))]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  public class FxBeginGroupBoxRenderInfoAttribute : FxControlRenderInfoAttribute
  {
    string caption;
    FxControlStyles? style;

    #region Properties
    #region Parent
    /// <summary>
    /// Hides the base Parent behind a typed view; the getter's cast throws if the base link holds
    /// another attribute type.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    internal new FxBeginGroupBoxRenderInfoAttribute Parent
    {
      get
      {
        return (FxBeginGroupBoxRenderInfoAttribute)base.Parent;
      }
      set
      {
        base.Parent = value;
      }
    }
    #endregion

    #region Caption
    [Category("Container")]
    [Description("Indicates property caption, to be displaied as a label before property contents")]
    public string Caption
    {
      get
      {
        return this.caption == null ? DefaultCaption : this.caption;
      }
      set
      {
        // Storing null for a value equal to the inherited one keeps the link to the parent. If the
        // parent caption is "Address" and this one is set to "Address", a later change of the
        // parent to "Home" also shows here.
        if (value == DefaultCaption)
        {
          this.caption = null;
        }
        else
        {
          this.caption = value;
        }
      }
    }
    private string DefaultCaption
    {
      get
      {
        // Parent.Caption repeats this lookup up the chain until some level has its own caption;
        // the root supplies an empty string.
        return Parent == null ? string.Empty : Parent.Caption;
      }
    }
    public bool ShouldSerializeCaption()
    {
      return caption != null;
    }
    public void ResetCaption()
    {
      caption = null;
    }
    #endregion

    #region Style
    [Category("Container")]
    [Description("Indicates style of rendered group box")]
    public FxControlStyles Style
    {
      get
      {
        return this.style == null ? DefaultStyle : this.style.Value;
      }
      set
      {
        // Same rule as Caption: with no parent, setting Window1 stores null, so nothing is
        // serialized for it.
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
}
