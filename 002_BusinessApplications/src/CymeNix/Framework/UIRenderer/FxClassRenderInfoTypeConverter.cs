using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace CymeNix.Framework.UIRenderer
{
	/// <summary>
	///    TypeConverter for FxClassRenderInfo instance
	/// </summary>
	public class FxClassRenderInfoTypeConverter : TypeConverter
	{
		#region Public methods
		/// <summary>
		///    Indicates whether type converter can convert 
		///    from string or InstanceDescriptor types
		/// </summary>
		/// <param name="context">
		///    An <see cref="ITypeDescriptorContext"/> containing additional context
		///    information
		/// </param>
		/// <param name="sourceType">
		///    A Type instance describing the source type which is to be 
		///    converted to <see cref="FxClassRenderInfo"/>
		/// </param>
		/// <returns>
		///    A boolean value which is true if source type is string or an instance 
		///    of <see cref="InstanceDescriptor"/>
		/// </returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Only string and InstanceDescriptor are accepted as sources; any other type is
			// refused and, when UI rendering tracing is on, the refusal is logged.
			bool ret = (sourceType == typeof(string) || 
				sourceType == typeof(InstanceDescriptor));

			if(ret == false)
				Trace.WriteLineIf(FxUIRenderer.TraceUIRendering,
					this.GetType().Name + ".CanConvertFrom(" + 
					sourceType.Name + ") returned false");

			return ret;
		}
		
		/// <summary>
		///    Indicates whether type converter can convert
		///    to string or InstanceDescriptor types
		/// </summary>
		/// <param name="context">
		///    An <see cref="ITypeDescriptorContext"/> containing additional context
		///    information
		/// </param>
		/// <param name="destinationType">
		///    A Type instance describing the destination type which is to be 
		///    converted from <see cref="FxClassRenderInfo"/>
		/// </param>
		/// <returns>
		///    A boolean value which is true if destination type is string or 
		///    an instance of <see cref="InstanceDescriptor"/>
		/// </returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			bool ret = (destinationType == typeof(string) || 
				destinationType == typeof(InstanceDescriptor));

			if(ret == false)
				Trace.WriteLineIf(FxUIRenderer.TraceUIRendering,
					this.GetType().Name + ".CanConvertTo(" + 
					destinationType.Name + ") returned false");

			return ret;
		}

		/// <summary>
		///    Converts an object from <see cref="InstanceDescriptor"/> type to
		///    type <see cref="FxClassRenderInfo"/>
		/// </summary>
		/// <param name="context">
		///    An <see cref="ITypeDescriptorContext"/> containing additional context
		///    information
		/// </param>
		/// <param name="culture">
		///    unused
		/// </param>
		/// <param name="value">
		///    An object identifying the value to be converted
		/// </param>
		/// <returns>
		///    An object representing the converted value
		/// </returns>
		public override object ConvertFrom(ITypeDescriptorContext context,
			CultureInfo culture, object value)
		{
			object ret = null;

			// Only an InstanceDescriptor yields an instance here; every other value leaves ret
			// null and takes the trace branch below.
			if(value is InstanceDescriptor)
			{
				InstanceDescriptor id = (InstanceDescriptor)value;
				// Invoke runs the member held by the descriptor with its stored arguments, so the
				// result is whatever that constructor or method builds.
				ret = id.Invoke();
			}

			if(ret == null)
				Trace.WriteLineIf(FxUIRenderer.TraceUIRendering,
					this.GetType().Name + ".ConvertFrom(" + 
					value.ToString() + ") returned null");

			return ret;
		}

		/// <summary>
		///    Converts an object from <see cref="FxClassRenderInfo"/> type to
		///    type <see cref="string"/> or <see cref="InstanceDescriptor"/> type
		/// </summary>
		/// <param name="context">
		///    An <see cref="ITypeDescriptorContext"/> containing additional context
		///    information
		/// </param>
		/// <param name="culture">
		///    unused
		/// </param>
		/// <param name="value">
		///    An object identifying the value to be converted
		/// </param>
		/// <param name="destinationType">
		///    An <see cref="InstanceDescriptor"/> 
		/// </param>
		/// <returns>
		///    An object representing the converted value
		/// </returns>
		public override object ConvertTo(ITypeDescriptorContext context,
			CultureInfo culture, object value, Type destinationType)
		{
			object ret = null;
			if(destinationType == typeof(string))
			{
				ret = value.ToString();
			}
			else if(destinationType == typeof(InstanceDescriptor))
			{
				FxClassRenderInfo ci = (FxClassRenderInfo)value;
				// The argument array below must match this (Type, FxClassRenderStyles) signature
				// in count and order.
				ConstructorInfo cinfo = typeof(FxClassRenderInfo).GetConstructor(
					new Type[]{ typeof(Type), typeof(FxClassRenderStyles) } );

				// Passing false marks the descriptor incomplete, so a designer serializer also
				// emits property assignments after the constructor call.
				ret = new InstanceDescriptor(
					cinfo, new object[]{ ci.RenderClass, ci.RenderStyle }, false);
			}

			if(ret == null)
				Trace.WriteLineIf(FxUIRenderer.TraceUIRendering,
					this.GetType().Name + ".ConvertTo(" + 
					((value == null) ? "(null)" : value.ToString()) + ", " +
					destinationType.Name + ") returned null");

			return ret;
		}

		/// <summary>
		///    Validates the target object with the targeted <see cref="FxClassRenderInfo"/>
		///    type
		/// </summary>
		/// <param name="context">
		///    An <see cref="ITypeDescriptorContext"/> containing additional context
		///    information
		/// </param>
		/// <param name="value">
		///    An object identifying the value to be validated
		/// </param>
		/// <returns>
		///    A boolean value which is true if object is valid
		/// </returns>
		public override bool IsValid(ITypeDescriptorContext context, object value)
		{
			FxClassRenderInfo renderInfo = (FxClassRenderInfo)value;
			// A null result from the instance's IsValid counts as valid; any non-null result
			// counts as invalid.
			return (renderInfo.IsValid() == null);
		}
		#endregion
	}
}
