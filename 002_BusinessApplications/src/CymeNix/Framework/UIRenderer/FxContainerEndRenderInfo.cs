/*
 * Marks the close of a container in a class's ordered list of UI items. When it is created without
 * a name, it takes the name of the container it closes. That name is looked up when the class info
 * is assigned. It is written back through the two-argument constructor for designer serialization.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.Reflection;
  using System.ComponentModel;
  using System.ComponentModel.Design.Serialization;

  #region public class FxContainerEndRenderInfo : FxUIItemRenderInfo
  [TypeConverter(typeof(FxUIItemRenderInfoTypeConverter))]
  public class FxContainerEndRenderInfo : FxUIItemRenderInfo
  {
    #region Constructors
    public FxContainerEndRenderInfo(FxClassRenderInfo classInfo)
      : this(classInfo, null)
    {
    }

    public FxContainerEndRenderInfo(FxClassRenderInfo classInfo, string name)
      : base(classInfo, name)
    {
    }
    #endregion

    #region ClassInfo
    protected internal override FxClassRenderInfo ClassInfo
    {
      get
      {
        return base.ClassInfo;
      }
      protected set
      {
        base.ClassInfo = value;
        // Walks the items backwards and counts each end as one level of nesting. For [groupBox1,
        // tabPage1, end of tabPage1], the end raises the count to 1, tabPage1 brings it back to 0,
        // and groupBox1 is taken. If no open container is found, the name stays null.
        if (ItemName == null)
        {
          int count = 0;
          for (int i = ClassInfo.UIItems.Count - 1; i >= 0; i--)
          {
            FxUIItemRenderInfo renderInfo = ClassInfo.UIItems[i];
            if (renderInfo is FxContainerRenderInfo)
            {
              if (count == 0)
              {
                ItemName = renderInfo.ItemName;
                break;
              }
              else
              {
                count--;
              }
            }
            else if (renderInfo is FxContainerEndRenderInfo)
            {
              count++;
            }
          }
        }
      }
    }
    #endregion

    internal override InstanceDescriptor GetInstanceDescriptor()
    {
      ConstructorInfo constructorInfo = GetType().GetConstructor(new Type[] { typeof(FxClassRenderInfo), typeof(string) });
      // Uses the descriptor's default completeness, so the constructor call alone restores this
      // item.
      InstanceDescriptor instanceDescriptor = new InstanceDescriptor(constructorInfo, new object[] { this.ClassInfo, this.ItemName });
      return instanceDescriptor;
    }

    public override string ToString()
    {
      return "Container End: " + ItemName;
    }
  }
  #endregion
}
