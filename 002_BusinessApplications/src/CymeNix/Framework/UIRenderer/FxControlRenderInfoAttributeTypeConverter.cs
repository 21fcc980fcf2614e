/*
 * Lets a designer show and serialize control render info attributes. The property grid expands
 * them without their TypeId, and conversion runs only between an attribute and an
 * InstanceDescriptor. Each attribute builds its own descriptor through GetInstanceDescriptor, and
 * ConvertFrom invokes a descriptor to rebuild the attribute. Refused or empty conversions are
 * traced when FxUIRenderer.TraceUIRendering is on.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using System.ComponentModel;
  using System.ComponentModel.Design;
  using System.Diagnostics;
  using System.ComponentModel.Design.Serialization;

  public class FxControlRenderInfoAttributeTypeConverter : ExpandableObjectConverter
  {
    public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
    {
      PropertyDescriptorCollection propDescCollection = base.GetProperties(context, value, attributes);
      List<PropertyDescriptor> constrainedProperties = new List<PropertyDescriptor>();
      // TypeId is defined on every Attribute and is not a setting to edit, so it is filtered out
      // of the expanded properties.
      foreach (PropertyDescriptor propDescr in propDescCollection)
      {
        if (propDescr.Name != "TypeId")
        {
          constrainedProperties.Add(propDescr);
        }
      }
      return new PropertyDescriptorCollection(constrainedProperties.ToArray());
    }

    #region Type Converter
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      // Strings are refused, so these attributes cannot be typed in as text; they round-trip only
      // through designer code.
      bool result = sourceType == typeof(InstanceDescriptor);
      if (!result)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".CanConvertFrom(" + sourceType.Name + ") returned false");
      }
      return result;
    }
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      bool result = destinationType == typeof(InstanceDescriptor);
      if (!result)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".CanConvertTo(" + destinationType.Name + ") returned false");
      }
      return result;
    }
    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      object result = null;
      // Invoke runs the recorded constructor with the recorded arguments; any other kind of value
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
      if (destinationType == typeof(InstanceDescriptor))
      {
        // The cast expects an FxControlRenderInfoAttribute; any other object throws
        // InvalidCastException.
        FxControlRenderInfoAttribute renderInfo = (FxControlRenderInfoAttribute)value;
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
