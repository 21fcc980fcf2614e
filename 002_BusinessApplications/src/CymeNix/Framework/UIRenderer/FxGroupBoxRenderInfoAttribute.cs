/*
 * Exposes the group box attribute under a second name, with every property, default and
 * serialization rule taken unchanged from FxBeginGroupBoxRenderInfoAttribute.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.ComponentModel;

  #region class FxGroupBoxRenderInfoAttribute : FxBeginGroupBoxRenderInfoAttribute
  [TypeConverter(typeof(FxControlRenderInfoAttributeTypeConverter))]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  public class FxGroupBoxRenderInfoAttribute : FxBeginGroupBoxRenderInfoAttribute
  {
  }
  #endregion
}
