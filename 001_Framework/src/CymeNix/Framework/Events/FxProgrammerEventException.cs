using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.Events {
	/// <summary>
	/// Representa una excepción producida por un error de programación.
	/// </summary>
	[Serializable, FxClass(TableName="ProgrammerExceptions", LogEvents=false, MatrixView=View.Details)]
	public class FxProgrammerEventException : FxDBObject {
		#region Variables
		private FxReference _event;
		private FxCollection stackTrace;

		private string helpLink;
		private string source;

		private string targetSite;

		private string strStackTrace;
		#endregion

		#region Construccción y Destrucción
		internal FxProgrammerEventException(FxProgrammerEvent _event, Exception e) {
			this._event = _event;
			Description = e.Message;
			helpLink = e.HelpLink;
			source = e.Source;
			// Keeps at most the last 1250 characters, matching the Length of StrStackTrace.
			// Example: a 3000-character trace keeps characters 1750 to 2999.
			if ((e.StackTrace == null) || (e.StackTrace.Length < 1250)) {
				strStackTrace = e.StackTrace;
			} else {
				strStackTrace = e.StackTrace.Substring(e.StackTrace.Length - 1250, 1250);
			}
			if (e.TargetSite != null) {
				targetSite = e.TargetSite.Name;
			}
			Type eType = e.GetType();
			// Example: "InvalidOperationException". When the reflector knows the type, the
			// localized class description is added in parentheses.
			Name = eType.Name;
			FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(eType);
			if (classInfo != null) {
				Name = Name + " (" + FxFramework.Framework.Translator.GetLocalizedString(classInfo.FxClassAttribute.ClassDescription) + ")";
			}
			// true captures file names and line numbers. The frames come from the exception, not
			// from the current thread.
			System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, 0, true);
			// Insert runs before the frames are created, so each frame can reference this record's
			// cached version.
			Insert();
			for (int i = 0;i < st.FrameCount;i++) {
				System.Diagnostics.StackFrame stf = st.GetFrame(i);
				new FxProgrammerEventStackFrame((FxProgrammerEventException)GetCachedVersion(), stf);
			}
		}
		#endregion

		#region Serialización
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			// These keys must match the ones read in the serialization constructor.
			info.AddValue("Event", Event, typeof(FxReference));
			info.AddValue("HelpLink", HelpLink, typeof(string));
			info.AddValue("Source", Source, typeof(string));
			info.AddValue("TargetSite", TargetSite, typeof(string));
			info.AddValue("StrStackTrace", StrStackTrace, typeof(string));
		}

		public FxProgrammerEventException(SerializationInfo info, StreamingContext context) : base(info, context) {
			if (info != null) {
				// as yields null instead of throwing when a stored value has another type.
				Event = info.GetValue("Event", typeof(FxReference)) as FxReference;
				HelpLink = info.GetValue("HelpLink", typeof(string)) as string;
				Source = info.GetValue("Source", typeof(string)) as string;
				TargetSite = info.GetValue("TargetSite", typeof(string)) as string;
				StrStackTrace = info.GetValue("StrStackTrace", typeof(string)) as string;
				// StackTrace is not serialized; the collection is set up here by property name.
				InitCollectionFromObject(typeof(FxProgrammerEventException), "StackTrace");
			}
			AfterSerializeConstructor(info, typeof(FxProgrammerEventException));
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece el identificador de la causa de esta excepción.
		/// </summary>
		/// <value>El identificador de la causa de esta excepción.</value>
		[FxProperty(ReferencedClass=typeof(FxProgrammerEvent), NoUI=true)]
		public FxReference Event {
			get { return _event; }
			set { _event = value; }
		}

		/// <summary>
		/// Recupera o establece el link de ayuda asociado a esta excepción.
		/// </summary>
		/// <value>El link de ayuda asociado a esta excepción.</value>
		public string HelpLink {
			get { return helpLink; }
			set { helpLink = value; }
		}

		/// <summary>
		/// Recupera o establece el origen de la excepción.
		/// </summary>
		/// <value>El origen de la excepción.</value>
		public string Source {
			get { return source; }
			set { source = value; }
		}

		/// <summary>
		/// Recupera o establece el sitio que produjo esta excepción.
		/// </summary>
		/// <value>El sitio que produjo esta excepción.</value>
		public string TargetSite {
			get { return targetSite; }
			set { targetSite = value; }
		}

		/// <summary>
		/// Recupera o establece la pila de llamadas.
		/// </summary>
		/// <value>Un CymeNix.Framework.FxCollection que contiene la pila de llamadas.</value>
		[FxProperty(ReferencedClass=typeof(FxProgrammerEventStackFrame), ReferencedProperty="Exception")]
		public FxCollection StackTrace {
			get { return stackTrace; }
			set { stackTrace = value; }
		}

		[FxProperty(Length=1250, MinHeight=true, Multiline=true)]
		public virtual string StrStackTrace {
			get { return strStackTrace; }
			set { strStackTrace = value; }
		}
		#endregion

		#region Acceso a Propiedades
		public override object GetPropertyValue(string property, ref bool find) {
			find = true;
			// These names must stay in step with the property names and with SetPropertyValue.
			switch(property) {
				case "StackTrace": return StackTrace;
				case "Event": return Event;
				case "HelpLink": return HelpLink;
				case "Source": return Source;
				case "TargetSite": return TargetSite;
				case "StrStackTrace": return StrStackTrace;
			}
			find = false;
			return base.GetPropertyValue(property, ref find);
		}

		public override bool SetPropertyValue(string property, object value) {
			// Direct casts throw InvalidCastException on a value of the wrong type. Returning true
			// means the name was handled here.
			switch(property) {
				case "StackTrace": StackTrace = (FxCollection)value; return true;
				case "Event": Event = (FxReference)value; return true;
				case "HelpLink": HelpLink = (string)value; return true;
				case "Source": Source = (string)value; return true;
				case "TargetSite": TargetSite = (string)value; return true;
				case "StrStackTrace": StrStackTrace = (string)value; return true;
			}
			return base.SetPropertyValue(property, value);
		}
		#endregion
	}
}
