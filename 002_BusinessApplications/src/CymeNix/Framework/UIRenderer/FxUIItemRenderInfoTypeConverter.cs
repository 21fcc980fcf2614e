/*
 * Lets a designer display and serialize UI item render infos. Converting to a string gives the
 * item's ToString text, and converting to an InstanceDescriptor asks the item for its own
 * descriptor. Reading back rebuilds an item only from an InstanceDescriptor, by invoking it.
 * Refused or null conversions are traced when FxUIRenderer.TraceUIRendering is on.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Diagnostics;
  using System.ComponentModel.Design.Serialization;

  public class FxUIItemRenderInfoTypeConverter : TypeConverter
  {
    #region Type Converter
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      bool result = sourceType == typeof(System.String) || sourceType == typeof(InstanceDescriptor);
      if (!result)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".CanConvertFrom(" + sourceType.Name + ") returned false");
      }
      return result;
    }
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      bool result = destinationType == typeof(System.String) || destinationType == typeof(InstanceDescriptor);
      if (!result)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".CanConvertTo(" + destinationType.Name + ") returned false");
      }
      return result;
    }
    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      object result = null;
      // Only an InstanceDescriptor is turned into an object; any other value, a string included,
      // leaves the result null.
      if (value is InstanceDescriptor)
      {
        InstanceDescriptor instanceDescriptor = (InstanceDescriptor)value;
        result = instanceDescriptor.Invoke();
      }
      if (result == null)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".ConvertFrom(" + value.ToString() + ") returned null");
      }
      return result;
    }
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      object result = null;
      if (destinationType == typeof(System.String))
      {
        // Gives display text such as "Group Box: groupBox1" or "Property: Customer.Name".
        result = value.ToString();
      }
      else if (destinationType == typeof(InstanceDescriptor))
      {
        // Each item type overrides GetInstanceDescriptor and so chooses which constructor and
        // arguments its descriptor records.
        FxUIItemRenderInfo renderInfo = (FxUIItemRenderInfo)value;
        result = renderInfo.GetInstanceDescriptor();
      }
      if (result == null)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".ConvertTo(" + (value == null ? "(null)" : value.ToString()) + ", " + destinationType.Name + ") returned null");
      }
      return result;
    }
    #endregion
  }
}
