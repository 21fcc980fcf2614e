/*
 * Describes a group box container in a class's list of UI items. It is named with the "groupBox"
 * prefix, and a later FxContainerEndRenderInfo in the list closes it. Its caption and style live
 * in an FxBeginGroupBoxRenderInfoAttribute reached through RenderInfo. The public properties only
 * forward to that attribute, so inheritance from a parent attribute and the ShouldSerialize and
 * Reset rules come from there.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.Reflection;
  using System.ComponentModel;
  using System.ComponentModel.Design.Serialization;

  #region public class FxGroupBoxRenderInfo : FxContainerRenderInfo
  [TypeConverter(typeof(FxUIItemRenderInfoTypeConverter))]
  public class FxGroupBoxRenderInfo : FxContainerRenderInfo
  {
    #region Constructors
    public FxGroupBoxRenderInfo(FxClassRenderInfo classInfo)
      : this(classInfo, null)
    {
    }

    public FxGroupBoxRenderInfo(FxClassRenderInfo classInfo, string name)
      : base(classInfo, name, FxContainerStyles.GroupBox)
    {
    }
    #endregion

    #region ItemNamePrefix
    protected override string ItemNamePrefix
    {
      get
      {
        return "groupBox";
      }
    }
    #endregion

    protected override Type RenderInfoType
    {
      get
      {
        return typeof(FxBeginGroupBoxRenderInfoAttribute);
      }
    }

    #region internal override InstanceDescriptor GetInstanceDescriptor()
    internal override InstanceDescriptor GetInstanceDescriptor()
    {
      ConstructorInfo constructorInfo = GetType().GetConstructor(new Type[] { typeof(FxClassRenderInfo), typeof(string) });
      // Passing false marks the descriptor incomplete. A designer serializer then writes the
      // constructor call with class info and name, and sets Caption and Style separately where
      // their ShouldSerialize methods return true.
      InstanceDescriptor instanceDescriptor = new InstanceDescriptor(constructorInfo, new object[] { this.ClassInfo, this.ItemName }, false);
      return instanceDescriptor;
    }
    #endregion

    public override string ToString()
    {
      // Display text such as "Group Box: groupBox1"; FxUIItemRenderInfoTypeConverter also returns
      // it as the string form.
      return "Group Box: " + ItemName;
    }

    #region RenderInfo
    /// <summary>
    /// The getter's cast throws if the base render info is not a group box attribute.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    protected new FxBeginGroupBoxRenderInfoAttribute RenderInfo
    {
      get
      {
        return (FxBeginGroupBoxRenderInfoAttribute)base.RenderInfo;
      }
    }
    #endregion

    #region Property overrides
    #region Caption
    [Description("Indicates group box caption")]
    [Category("Container")]
    public string Caption
    {
      get
      {
        return RenderInfo.Caption;
      }
      set
      {
        RenderInfo.Caption = value;
      }
    }
    public bool ShouldSerializeCaption()
    {
      return RenderInfo.ShouldSerializeCaption();
    }
    public void ResetCaption()
    {
      RenderInfo.ResetCaption();
    }
    #endregion

    #region Style
    [Description("Indicates group box style")]
    [Category("Container")]
    public FxControlStyles Style
    {
      get
      {
        return RenderInfo.Style;
      }
      set
      {
        RenderInfo.Style = value;
      }
    }
    public bool ShouldSerializeStyle()
    {
      return RenderInfo.ShouldSerializeStyle();
    }
    public void ResetStyle()
    {
      RenderInfo.ResetStyle();
    }
    #endregion
    #endregion
  }
  #endregion
}
