/*
 * Describes one command method of a framework class: its MethodInfo, its command attribute, its
 * permissions, and optional companion members on the declaring class that are found by naming
 * convention (method name plus Properties, Caption, Visible, Enabled, State or ForeColor, each
 * with an optional matching Changed event). GetProperties reads a command's current state from one
 * object through those companions, falling back to the attribute, and the list overload merges the
 * states of several objects. Invoke runs the method, statically once for a whole list or once per
 * object, and turns the first failure into a returned FxException. The command image is looked up
 * lazily, once.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using VTSecurity		= CymeNix.Framework.Security;
using VTEvents			= CymeNix.Framework.Events;
using System.Windows.Forms;
using System.Data;

namespace CymeNix.Framework.Reflection
{
	/// <summary>
	/// Represents a command method declared by a framework class.
	/// </summary>
	public class FxClassCommandInfo
	{
		private FxClassInfo declaringClassInfo;

		private MethodInfo method;
		public FxClassInfo DeclaringClassInfo
		{
			get{return declaringClassInfo;}
		}

		public MethodInfo Method
		{
			get{return method;}
		}

		/// <summary>
		/// True for instance methods with exactly one parameter; Invoke passes the state object as
		/// that argument.
		/// </summary>
		private bool stateControl;
		private PropertyInfo commandPropertiesProperty;
		private EventInfo commandPropertiesChangedEvent;

		private PropertyInfo commandVisibleProperty;
		private EventInfo commandVisibleChangedEvent;

		private PropertyInfo commandEnabledProperty;
		private EventInfo commandEnabledChangedEvent;

		private PropertyInfo commandStateProperty;
		private EventInfo commandStateChangedEvent;

		private PropertyInfo commandCaptionProperty;
		private EventInfo commandCaptionChangedEvent;

		private PropertyInfo commandForeColorProperty;
		private EventInfo commandForeColorChangedEvent;

		private VTSecurity.FxItemPermissions permissions;

		public PropertyInfo CommandPropertiesProperty
		{
			get{return commandPropertiesProperty;}
		}
		public EventInfo CommandPropertiesChangedEvent
		{
			get{return commandPropertiesChangedEvent;}
		}

		public PropertyInfo CommandVisibleProperty
		{
			get{return commandVisibleProperty;}
		}
		public EventInfo CommandVisibleChangedEvent
		{
			get{return commandVisibleChangedEvent;}
		}

		public PropertyInfo CommandEnabledProperty
		{
			get{return commandEnabledProperty;}
		}
		public EventInfo CommandEnabledChangedEvent
		{
			get{return commandEnabledChangedEvent;}
		}

		public PropertyInfo CommandStateProperty
		{
			get{return commandStateProperty;}
		}
		public EventInfo CommandStateChangedEvent
		{
			get{return commandStateChangedEvent;}
		}

		public PropertyInfo CommandCaptionProperty
		{
			get{return commandCaptionProperty;}
		}
		public EventInfo CommandCaptionChangedEvent
		{
			get{return commandCaptionChangedEvent;}
		}

		public PropertyInfo CommandForeColorProperty
		{
			get{return commandForeColorProperty;}
		}
		public EventInfo CommandForeColorChangedEvent
		{
			get{return commandForeColorChangedEvent;}
		}

		internal VTSecurity.FxItemPermissions Permissions
		{
			get{return permissions;}
		}

		private FxCommandAttribute fxCommandAttribute;
		public FxCommandAttribute FxCommandAttribute
		{
			get{return fxCommandAttribute;}
		}

		private FxClassInfo imageClassInfo;
		private int imageRow;
		/// <summary>
		/// Guards SearchImage so the lookup runs only on the first read of ImageClassInfo or
		/// ImageRow.
		/// </summary>
		private bool imageSought;

		public FxClassInfo ImageClassInfo
		{
			get{SearchImage(); return imageClassInfo;}
		}

		public int ImageRow
		{
			get{SearchImage(); return imageRow;}
		}

		private void SearchImage()
		{
			if (! imageSought)
			{
				imageSought = true;
				// A negative ImageRow in the attribute means the command has no image of its own.
				if (fxCommandAttribute.ImageRow >= 0)
				{
					Image commandImages = declaringClassInfo.ClientSessionInfo.CommandImages;
					// The image strip must be tall enough to contain the requested row: with a
					// spacing of 16 and ImageRow 2 the height must be at least 48.
					if (commandImages != null && commandImages.Height >= declaringClassInfo.FxClassAttribute.CommandImageSpacingHeight * (fxCommandAttribute.ImageRow + 1))
					{
						imageClassInfo = declaringClassInfo;
						imageRow = fxCommandAttribute.ImageRow;
					}
				}
				// When no usable image was found, row 0 of FxObject's class info is used instead.
				if (imageClassInfo == null)
				{
					imageClassInfo = FxFramework.Framework.Reflector.GetClassInfo(typeof(FxObject));
					imageRow = 0;
				}
			}
		}

		internal FxClassCommandInfo(FxClassInfo declaringClassInfo, MethodInfo method, FxCommandAttribute fxCommandAttribute)
		{
			this.declaringClassInfo = declaringClassInfo;
			this.method = method;
			this.fxCommandAttribute = fxCommandAttribute;
			
			ParameterInfo[] argInfos = method.GetParameters();
			stateControl = ! method.IsStatic && argInfos.Length == 1;
			if (stateControl)
			{
				// The bitwise AND leaves only the toolbar and command palette flags on
				// state-controlled commands; every other site flag is cleared.
				fxCommandAttribute.Sites &=
					FxCommandSites.ToolBar | FxCommandSites.CommandPalette;
			}

			// A missing caption gets a generated key: class Foo with method Bar gives
			// LocalizablePrefix followed by MethodFooBarCaption.
			if (fxCommandAttribute.Caption == null)
				fxCommandAttribute.Caption = FxTranslator.LocalizablePrefix + "Method" + declaringClassInfo.ClassType.Name + method.Name + "Caption";


			permissions = new VTSecurity.FxItemPermissions(method);
			// An empty permission set is stored as null, so callers only need a null test.
			if (permissions.IsEmpty)
				permissions = null;
			// When a Properties companion exists, the individual companions are not looked up at
			// all and their fields stay null.
			commandPropertiesProperty = declaringClassInfo.ClassType.GetProperty(method.Name + "Properties");
			if (commandPropertiesProperty != null)
			{
				// The Changed event is optional; when it is absent the event field stays null even
				// though the property exists.
				commandPropertiesChangedEvent = declaringClassInfo.ClassType.GetEvent(method.Name + "PropertiesChanged");
			}
			else
			{
				commandCaptionProperty = declaringClassInfo.ClassType.GetProperty(method.Name + "Caption");
				if (commandCaptionProperty != null)
					commandCaptionChangedEvent = declaringClassInfo.ClassType.GetEvent(method.Name + "CaptionChanged");
				commandVisibleProperty = declaringClassInfo.ClassType.GetProperty(method.Name + "Visible");
				if (commandVisibleProperty != null)
					commandVisibleChangedEvent = declaringClassInfo.ClassType.GetEvent(method.Name + "VisibleChanged");
				commandEnabledProperty = declaringClassInfo.ClassType.GetProperty(method.Name + "Enabled");
				if (commandEnabledProperty != null)
					commandEnabledChangedEvent = declaringClassInfo.ClassType.GetEvent(method.Name + "EnabledChanged");
				commandStateProperty = declaringClassInfo.ClassType.GetProperty(method.Name + "State");
				if (commandStateProperty != null)
					commandStateChangedEvent = declaringClassInfo.ClassType.GetEvent(method.Name + "StateChanged");
				commandForeColorProperty = declaringClassInfo.ClassType.GetProperty(method.Name + "ForeColor");
				if (commandForeColorProperty != null)
					commandForeColorChangedEvent = declaringClassInfo.ClassType.GetEvent(method.Name + "ForeColorChanged");
			}
		}

		internal FxCommandProperties GetProperties(FxObject _object)
		{
			FxCommandProperties result;
			if (commandPropertiesProperty != null)
			{
				result = (FxCommandProperties)commandPropertiesProperty.GetValue(_object, null);
			}
			else
			{
				// Each companion property that exists overrides one field; fields without a
				// companion keep the attribute's values.
				result = fxCommandAttribute.Properties;
				if (commandVisibleProperty != null)
					result.Visible = (bool)commandVisibleProperty.GetValue(_object, null);
				if (commandEnabledProperty != null)
					result.Enabled = (bool)commandEnabledProperty.GetValue(_object, null);
				if (commandStateProperty != null)
					result.State = (int)commandStateProperty.GetValue(_object, null);
				if (commandCaptionProperty != null)
					result.Caption = (string)commandCaptionProperty.GetValue(_object, null);
				if (commandForeColorProperty != null)
					result.ForeColor = (KnownColor)commandForeColorProperty.GetValue(_object, null);
			}
			return result;
		}

		internal FxCommandProperties GetProperties(IList objects)
		{
			// With an empty list the result is visible, enabled, state 0 and has no caption.
			FxCommandProperties result = new FxCommandProperties();
			result.Visible = result.Enabled = true;
			result.State = 0;
			foreach (FxObject _object in objects)
			{
				if (_object == null)
					result.Enabled = false;
				else
				{
					FxCommandProperties properties = GetProperties(_object);
					// The first invisible object makes the whole result invisible, disabled, state
					// 0 and without caption, and stops the loop.
					result.Visible &= properties.Visible;
					if (! result.Visible)
					{
						result.Enabled = false;
						result.State = 0;
						result.Caption = null;
						break;
					}
					result.Enabled &= properties.Enabled;
					// State and ForeColor come from the last object examined, Caption from the
					// first non-null one; Enabled is true only if every object is enabled, so
					// enabled A and disabled B give false.
					result.State = properties.State;
					result.ForeColor = properties.ForeColor;
					if (result.Caption == null)
						result.Caption = properties.Caption;
				}
			}
			return result;
		}

		/// <summary>
		/// Executes the method.<br/>
		/// </summary>
		/// <returns>Null if successful.</returns>
		public Exception Invoke(string commandText, IList objects, object state)
		{
			Exception result = null;
			try
			{
				// The finally block restores the default cursor even when an exception escapes the
				// inner catch blocks.
				Cursor.Current = Cursors.WaitCursor;
				if (method.IsStatic)
				{
					// Static commands run only when state is null, receiving the whole list as
					// their single argument; with a non-null state nothing runs and null is
					// returned.
					if (state == null)
					{
						try
						{
							method.Invoke(null, new object[] {objects});
						}
						catch (Exception e)
						{
							System.Diagnostics.Trace.WriteLine("Error while click static button, message: " + e.Message);
							System.Diagnostics.Trace.WriteLine("Error while click static button, callstack: " + e.StackTrace);
							// Reflection wraps the method's own exception in
							// TargetInvocationException; unwrapping makes the real error the inner
							// exception of the FxException.
							if (e is TargetInvocationException)
								e = e.InnerException;

							// With several objects the message names their common base class; with
							// one object a database object's Name is included as well.
							if (objects.Count > 1)
								result = new FxException("!strExceptionCommandInvokeSeveralError",
									e, commandText,
									FxClassInfo.GetCommonBase(objects).FxClassAttribute.ObjectName);
							else
							{
								FxObject target = (FxObject)objects[0];
								FxDBObject targetDBObject = target as FxDBObject;
								if (targetDBObject == null)
									result = new FxException("!strExceptionCommandInvokeError",
										e, commandText, target.ClassInfo.FxClassAttribute.ObjectName);
								else
									result = new FxException("!strExceptionCommandInvokeDBObjectError",
										e, commandText, targetDBObject.Name, target.ClassInfo.FxClassAttribute.ObjectName);
							}
						}
					}
				}
				else
				{
					// State-controlled methods run only with a non-null state and the others only
					// with a null state; on a mismatch nothing runs and null is returned.
					if (stateControl ? state != null : state == null)
					{
						object[] args = stateControl ? new object[]{state} : null;
						foreach (FxObject target in objects)
						{
							try
							{
								method.Invoke(target, args);
							}
							catch (Exception e)
							{
								System.Diagnostics.Trace.WriteLine("Error while click button, message: " + e.Message);
								System.Diagnostics.Trace.WriteLine("Error while click button, callstack: " + e.StackTrace);
								if (e is TargetInvocationException)
									e = e.InnerException;
								FxDBObject targetDBObject = target as FxDBObject;
								if (targetDBObject == null)
								{
									FxException fxExLocal = e as FxException;
									// An FxException marked NotMasked is returned unchanged
									// instead of being wrapped in a generic command error.
									if (fxExLocal != null && fxExLocal.NotMasked)
									{
										result = fxExLocal;
									}
									else
									{
										result = new FxException("!strExceptionCommandInvokeError",
											e, commandText, target.ClassInfo.FxClassAttribute.ObjectName);
									}
								}
								else
								{
									FxException fxExLocal = e as FxException;
									if (fxExLocal != null && fxExLocal.NotMasked)
									{
										result = fxExLocal;
									}
									else
									{
										result = new FxException("!strExceptionCommandInvokeDBObjectError",
											e, commandText, targetDBObject.Name, target.ClassInfo.FxClassAttribute.ObjectName);
									}
								}
								// The first failure stops the loop: objects already processed keep
								// their changes and later ones are not invoked.
								break;
							}
						}
					}
				}
				if (result != null && FxFramework.Traces.SaveProgrammerEvent)
				{
					VTEvents.FxProgrammerEvent programmerEvent;
					// The saved event records the underlying error when there is one, while its
					// description carries the wrapper's message.
					if (result.InnerException != null)
						programmerEvent = new VTEvents.FxProgrammerEvent(result.InnerException);
					else
						programmerEvent = new VTEvents.FxProgrammerEvent(result);
					programmerEvent.Description = result.Message;
					programmerEvent.Save();
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
			return result;
		}
	}
}
