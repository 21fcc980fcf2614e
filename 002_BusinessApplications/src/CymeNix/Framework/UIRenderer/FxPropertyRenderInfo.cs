/*
 * Describes how one property of the rendered class is rendered. It is keyed by its PropertyInfo
 * and named "pty" plus the property name. Visible and Caption forward to an
 * FxPropertyRenderInfoAttribute. When no caption is set, it falls back to a key string built from
 * the declaring type and property names. For designer serialization it records only the class info
 * and property name, so reloading goes through the constructor that looks the property up by name.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.Reflection;
  using System.ComponentModel;
  using System.ComponentModel.Design.Serialization;

 	[TypeConverter(typeof(FxUIItemRenderInfoTypeConverter))]
  public class FxPropertyRenderInfo : FxControlRenderInfo
	{
    PropertyInfo propertyInfo;

    #region Constructors
    /// <summary>
    /// The property is looked up on RenderClass with the class info's binding flags. It must be
    /// found, because the chained constructor reads its Name.
    /// </summary>
    public FxPropertyRenderInfo(FxClassRenderInfo classInfo, string propertyName)
      : this(classInfo, classInfo.RenderClass.GetProperty(propertyName, classInfo.BindingFlags), null)
    {
    }

    public FxPropertyRenderInfo(FxClassRenderInfo classInfo, PropertyInfo propertyInfo)
      : this(classInfo, propertyInfo, null)
    {
    }

    public FxPropertyRenderInfo(FxClassRenderInfo classInfo, PropertyInfo propertyInfo, FxUIItemRenderInfo overriddenInfo)
      : base(classInfo, "pty" + propertyInfo.Name)
    {
      this.propertyInfo = propertyInfo;
    }
    #endregion

    protected override Type RenderInfoType
    {
      get
      {
        return typeof(FxPropertyRenderInfoAttribute);
      }
    }

    #region PropertyInfo
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public PropertyInfo PropertyInfo
    {
      get
      {
        return this.propertyInfo;
      }
    }
    #endregion

    #region internal override InstanceDescriptor GetInstanceDescriptor()
    internal override InstanceDescriptor GetInstanceDescriptor()
    {
      ConstructorInfo constructorInfo = GetType().GetConstructor(new Type[] { typeof(FxClassRenderInfo), typeof(string) });
      // The descriptor is marked incomplete, so Visible and Caption values that their
      // ShouldSerialize methods report are written as separate assignments after construction.
      InstanceDescriptor instanceDescriptor = new InstanceDescriptor(constructorInfo, new object[] { this.ClassInfo, this.propertyInfo.Name }, false);
      return instanceDescriptor;
    }
    #endregion

    public override string ToString()
    {
      // Uses the declaring type, so a property inherited from a base class shows that base class
      // name.
      return "Property: " + this.propertyInfo.DeclaringType.Name + "." + this.propertyInfo.Name;
    }

    #region RenderInfo
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    protected new FxPropertyRenderInfoAttribute RenderInfo
    {
      get
      {
        return (FxPropertyRenderInfoAttribute)base.RenderInfo;
      }
    }
    #endregion

    #region Property overrides
    protected override string DefaultItemName
    {
      get
      {
        // Matches the name given to the base constructor, for example "ptyName" for a property
        // called Name; it is null only when no PropertyInfo is held.
        return this.propertyInfo == null ? null : "pty" + this.propertyInfo.Name;
      }
    }

    #region Visible
    [Description("Indicates whether property will be rendered")]
    [Category("Control Behaviour")]
    public bool Visible
    {
      get
      {
        return RenderInfo.Visible;
      }
      set
      {
        RenderInfo.Visible = value;
      }
    }
    public bool ShouldSerializeVisible()
    {
      return RenderInfo.ShouldSerializeVisible();
    }
    public void ResetVisible()
    {
      RenderInfo.ResetVisible();
    }
    #endregion

    #region Caption
    [Category("Control Behaviour")]
    [Description("Indicates property caption, to be displaied as a label before property contents")]
    public string Caption
    {
      get
      {
        // A null caption on the attribute means the computed default is shown.
        return RenderInfo.Caption == null ? DefaultCaption : RenderInfo.Caption;
      }
      set
      {
        // Stores null for the default, so the attribute holds nothing that can be rebuilt and
        // ShouldSerializeCaption stays false.
        RenderInfo.Caption = value == DefaultCaption ? null : value;
      }
    }
    private string DefaultCaption
    {
      get
      {
        // For a Name property declared on Customer this gives "!strPropertyCustomerNameLabel"; an
        // inherited property keeps the key of the class that declares it.
        return "!strProperty" + PropertyInfo.DeclaringType.Name + PropertyInfo.Name + "Label";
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
}
