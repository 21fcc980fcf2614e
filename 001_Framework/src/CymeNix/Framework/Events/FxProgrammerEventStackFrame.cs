using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace CymeNix.Framework.Events {
	/// <summary>
	/// Representa un frame de la pila de llamadas de una excepción en producida en un error de programación.
	/// </summary>
	[Serializable, FxClass(TableName="ProgrammerStackFrames", MatrixView=View.Details, LogEvents=false)]
	public class FxProgrammerEventStackFrame : FxObject {
		#region Variables
		private FxReference exception;
		private int id;

		private string assemblyName;
		private string className;
		private string methodName;
		private string sourceFile;
		private int sourceLine;
		private int sourceColumn;
		#endregion

		#region Construccción y Destrucción
		/// <summary>
		/// Captures one frame of a programmer-error exception and stores it at once. The frame's
		/// method must have a declaring type, because the assembly and class names are read from it
		/// without a check.
		/// </summary>
		internal FxProgrammerEventStackFrame(FxProgrammerEventException exception, System.Diagnostics.StackFrame stackFrame) {
			this.exception = exception;

			System.Reflection.MethodBase method = stackFrame.GetMethod();
			Type type = method.DeclaringType;
			assemblyName = type.Assembly.GetName().Name;
			className = type.Name;
			methodName = method.Name;
			// Without debug symbols, or when the StackFrame was built without file information,
			// GetFileName returns null and the line and column come back as 0. Those values are
			// stored as they are.
			sourceFile = stackFrame.GetFileName();
			sourceLine = stackFrame.GetFileLineNumber();
			sourceColumn = stackFrame.GetFileColumnNumber();
			
			// Insert runs inside the constructor, so every field, including the owning exception
			// reference, has to be assigned before this call.
			Insert();
		}
		#endregion

		#region Serialización
		/// <summary>
		/// Each key written here must be read back with the same name and type in the serialization
		/// constructor below. A field added to only one side breaks round-tripping.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("Exception", Exception, typeof(FxReference));
			info.AddValue("Id", Id, typeof(int));
			info.AddValue("AssemblyName", AssemblyName, typeof(string));
			info.AddValue("ClassName", ClassName, typeof(string));
			info.AddValue("MethodName", MethodName, typeof(string));
			info.AddValue("SourceFile", SourceFile, typeof(string));
			info.AddValue("SourceLine", SourceLine, typeof(int));
			info.AddValue("SourceColumn", SourceColumn, typeof(int));
		}

		/// <summary>
		/// Values go through the property setters. AfterSerializeConstructor runs even when info is
		/// null, and then every field keeps its default.
		/// </summary>
		public FxProgrammerEventStackFrame(SerializationInfo info, StreamingContext context) : base(info, context) {
			if (info != null) {
				Exception = info.GetValue("Exception", typeof(FxReference)) as FxReference;
				// SerializationInfo.GetValue throws when a name is absent, so data written without
				// one of these keys cannot be read back.
				Id = (int)info.GetValue("Id", typeof(int));
				AssemblyName = info.GetValue("AssemblyName", typeof(string)) as string;
				ClassName = info.GetValue("ClassName", typeof(string)) as string;
				MethodName = info.GetValue("MethodName", typeof(string)) as string;
				SourceFile = info.GetValue("SourceFile", typeof(string)) as string;
				SourceLine = (int)info.GetValue("SourceLine", typeof(int));
				SourceColumn = (int)info.GetValue("SourceColumn", typeof(int));
			}
			AfterSerializeConstructor(info, typeof(FxProgrammerEventStackFrame));
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece el identificador de la excepción de la que es stackframe.
		/// </summary>
		/// <value>El identificador de la excepción de la que es stackframe.</value>
		[FxProperty(ReferencedClass=typeof(FxProgrammerEventException), NoUI=true)]
		public FxReference Exception {
			get { return exception; }
			set { exception = value; }
		}

		/// <summary>
		/// Recupera o establece el identificador de este stackframe.
		/// </summary>
		/// <value>El identificador de este stackframe.</value>
		[FxProperty(Id=true, Key=true, NoUI=true)]
		public int Id {
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Recupera o establece el nombre del ensamblado al que pertenece el método en el que ha ocurrido la excepción.
		/// </summary>
		/// <value>nombre del ensamblado al que pertenece el método en el que ha ocurrido la excepción.</value>
		public string AssemblyName {
			get { return assemblyName; }
			set { assemblyName = value; }
		}
		
		/// <summary>
		/// Recupera o establece el nombre de la clase en la que ha ocurrido la excepción.
		/// </summary>
		/// <value>El nombre de la clase en la que ha ocurrido la excepción.</value>
		public string ClassName {
			get { return className; }
			set { className = value; }
		}

		/// <summary>
		/// Recupera o establece el nombre del método en el que ha ocurrido la excepción.
		/// </summary>
		/// <value>El nombre del método en el que ha ocurrido la excepción.</value>
		public string MethodName {
			get { return methodName; }
			set { methodName = value; }
		}

		/// <summary>
		/// Recupera o establece el nombre del fichero fuente en el que ocurrió la excepción.
		/// </summary>
		/// <value>El nombre del fichero fuente en el que ocurrió la excepción.</value>
		public string SourceFile {
			get { return sourceFile; }
			set { sourceFile = value; }
		}

		/// <summary>
		/// Recupera o establece la línea en la que ocurrió la excepción.
		/// </summary>
		/// <value>La línea en la que ocurrió la excepción.</value>
		public int SourceLine {
			get { return sourceLine; }
			set { sourceLine = value; }
		}

		/// <summary>
		/// Recupera o establece la columna en la que ocurrió la excepción.
		/// </summary>
		/// <value>La columna en la que ocurrió la excepción.</value>
		public int SourceColumn {
			get { return sourceColumn; }
			set { sourceColumn = value; }
		}
		#endregion

		#region Acceso a Propiedades
		/// <summary>
		/// find is set before returning a known property and cleared before delegating, so the base
		/// class decides it for every other name. Names are matched exactly and case-sensitively.
		/// </summary>
		public override object GetPropertyValue(string property, ref bool find) {
			find = true;
			switch(property) {
				case "AssemblyName": return AssemblyName;
				case "ClassName": return ClassName;
				case "Exception": return Exception;
				case "Id": return Id;
				case "MethodName": return MethodName;
				case "SourceFile": return SourceFile;
				case "SourceColumn": return SourceColumn;
				case "SourceLine": return SourceLine;
			}
			find = false;
			return base.GetPropertyValue(property, ref find);
		}

		/// <summary>
		/// The casts throw InvalidCastException on a wrong type. An int property only accepts a
		/// boxed int, so a boxed long such as 5L fails.
		/// </summary>
		public override bool SetPropertyValue(string property, object value) {
			switch(property) {
				case "AssemblyName": AssemblyName = (string)value; return true;
				case "ClassName": ClassName = (string)value; return true;
				case "Exception": Exception = (FxReference)value; return true;
				case "Id": Id = (int)value; return true;
				case "MethodName": MethodName = (string)value; return true;
				case "SourceFile": SourceFile = (string)value; return true;
				case "SourceColumn": SourceColumn = (int)value; return true;
				case "SourceLine": SourceLine = (int)value; return true;
			}
			return base.SetPropertyValue(property, value);
		}
		#endregion
	}
}
