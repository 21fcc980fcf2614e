/*
 * Exposes the tab page attribute under a second name, with its caption, inheritance and
 * serialization rules taken unchanged from FxBeginTabPageRenderInfoAttribute.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.ComponentModel;

  #region class FxTabPageRenderInfoAttribute : FxBeginTabPageRenderInfoAttribute
  [TypeConverter(typeof(FxControlRenderInfoAttributeTypeConverter))]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  public class FxTabPageRenderInfoAttribute : FxBeginTabPageRenderInfoAttribute
  {
  }
  #endregion
}
