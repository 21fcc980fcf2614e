/*
 * Describes a tab page container in a class's list of UI items. It is named with the "tabPage"
 * prefix, and a later FxContainerEndRenderInfo closes it. Its only editable value, Caption,
 * forwards to an FxBeginTabPageRenderInfoAttribute. That attribute supplies the inheritance from a
 * parent caption and the ShouldSerialize and Reset behaviour.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.Reflection;
  using System.ComponentModel;
  using System.ComponentModel.Design.Serialization;

  #region public class FxTabPageRenderInfo : FxContainerRenderInfo
  [TypeConverter(typeof(FxUIItemRenderInfoTypeConverter))]
  public class FxTabPageRenderInfo : FxContainerRenderInfo
  {
    #region Constructors
    public FxTabPageRenderInfo(FxClassRenderInfo classInfo)
      : this(classInfo, null)
    {
    }

    public FxTabPageRenderInfo(FxClassRenderInfo classInfo, string name)
      : base(classInfo, name, FxContainerStyles.TabPage)
    {
    }
    #endregion

    #region ItemNamePrefix
    protected override string ItemNamePrefix
    {
      get
      {
        return "tabPage";
      }
    }
    #endregion

    protected override Type RenderInfoType
    {
      get
      {
        return typeof(FxBeginTabPageRenderInfoAttribute);
      }
    }

    #region internal override InstanceDescriptor GetInstanceDescriptor()
    internal override InstanceDescriptor GetInstanceDescriptor()
    {
      ConstructorInfo constructorInfo = GetType().GetConstructor(new Type[] { typeof(FxClassRenderInfo), typeof(string) });
      // The false flag marks the descriptor incomplete. A designer serializer then emits the
      // constructor call with class info and name, and assigns Caption when ShouldSerializeCaption
      // is true.
      InstanceDescriptor instanceDescriptor = new InstanceDescriptor(constructorInfo, new object[] { this.ClassInfo, this.ItemName }, false);
      return instanceDescriptor;
    }
    #endregion

    public override string ToString()
    {
      // Display text such as "Tab Page: tabPage1", which is also the string form given by
      // FxUIItemRenderInfoTypeConverter.
      return "Tab Page: " + ItemName;
    }

    #region RenderInfo
    /// <summary>
    /// The getter's cast throws if the base render info is some other attribute type.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    protected new FxBeginTabPageRenderInfoAttribute RenderInfo
    {
      get
      {
        return (FxBeginTabPageRenderInfoAttribute)base.RenderInfo;
      }
    }
    #endregion

    #region Property overrides

    #region Caption
    [Description("Indicates tab page caption")]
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
    #endregion
  }
  #endregion
}
