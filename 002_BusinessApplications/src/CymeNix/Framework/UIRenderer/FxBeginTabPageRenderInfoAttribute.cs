/*
 * Holds the caption shown on a tab page. The caption is inherited from the parent attribute while
 * the page's own field is null, and is empty at the root. Assigning the inherited caption stores
 * null, so the page keeps tracking its parent and ShouldSerializeCaption stays false. ResetCaption
 * returns the page to inheriting.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.ComponentModel;

  #region FxBeginTabPageRenderInfoAttribute : FxControlRenderInfoAttribute
  [TypeConverter(typeof(FxControlRenderInfoAttributeTypeConverter))]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  public class FxBeginTabPageRenderInfoAttribute : FxControlRenderInfoAttribute
  {
    string caption;

    #region Properties
    #region Parent
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    internal new FxBeginTabPageRenderInfoAttribute Parent
    {
      get
      {
        return (FxBeginTabPageRenderInfoAttribute)base.Parent;
      }
      set
      {
        base.Parent = value;
      }
    }
    #endregion

    #region Caption
    [Category("Container")]
    [Description("Indicates tab page caption")]
    public string Caption
    {
      get
      {
        return this.caption == null ? DefaultCaption : this.caption;
      }
      set
      {
        // On a root attribute, an explicit empty string equals the default, so it is stored as
        // null and not serialized.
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
        // Recurses through Parent.Caption until an ancestor has its own caption.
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
    #endregion
  }
  #endregion
}
