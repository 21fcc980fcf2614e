/*
 * Converts between a Type and its name as a string, so a type can be edited and stored as text.
 * Requests for any other source or destination type are refused and traced under
 * FxUIRenderer.TraceUIRendering.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;

  public class FxTypeTypeConverter : TypeConverter
  {
    #region Type Converter
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      bool result = sourceType == typeof(System.String);
      if (!result)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".CanConvertFrom(" + sourceType.Name + ") returned false");
      }
      return result;
    }
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      bool result = destinationType == typeof(System.String);
      if (!result)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".CanConvertTo(" + destinationType.Name + ") returned false");
      }
      return result;
    }
    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      string typeString = (string)value;
      // Type.GetType returns null for a name it cannot resolve. A name with no assembly part is
      // resolved only against the calling assembly and mscorlib.
      Type result = Type.GetType(typeString);
      if (result == null)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".ConvertFrom(" + value.ToString() + ") returned null");
      }
      return result;
    }
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      Type type = (Type)value;
      // Writes FullName, with no assembly part. A missing type is written as the text "(null)",
      // which reads back as null.
      object result = type == null ? "(null)" : type.FullName;
      if (result == null)
      {
        Trace.WriteLineIf(FxUIRenderer.TraceUIRendering, this.GetType().Name + ".ConvertTo(" + (value == null ? "(null)" : value.ToString()) + ", " + destinationType.Name + ") returned null");
      }
      return result;
    }
    #endregion
  }
}
