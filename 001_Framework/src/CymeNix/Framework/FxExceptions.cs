/*
 * Defines the framework's exception family, where each error carries a message key plus optional
 * format arguments, and the final text is built lazily when Message is read. The text is
 * translated through the framework translator and then filled in with string.Format. FxException
 * holds the arguments and a notMasked flag, and it serializes the arguments alongside the standard
 * exception data. The concurrency subclasses deserialize through that full path. The other
 * subclasses rebuild themselves from the serialized message text alone.
 */
using System;
using System.Collections;
using System.Resources;
using System.Runtime.Serialization;

namespace CymeNix.Framework
{
	[Serializable]
	public class FxException : ApplicationException
	{
		/// <summary>
		/// Stays null unless at least one argument was passed, so Message can skip formatting when
		/// there are none.
		/// </summary>
		private object[] parameters = null;
		/// <summary>
		/// Set only by constructors and defaults to false; the class only exposes it and never
		/// reads it itself.
		/// </summary>
		private bool notMasked = false;

		public bool NotMasked
		{
			get{return notMasked;}
		}

		public FxException(string message) : base(message)
		{
		}

		public FxException(string message, bool notMasked) : base(message)
		{
			this.notMasked = notMasked;
		}

		public FxException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public FxException(string message, params object[] parameters) : base(message)
		{
			// A call with no extra arguments leaves parameters null, so braces in the message are
			// not treated as format placeholders.
			if(parameters.Length > 0)
				this.parameters = parameters;
		}

		public FxException(string message, bool notMasked, params object[] parameters) : base(message)
		{
			this.notMasked = notMasked;

			if(parameters.Length > 0)
				this.parameters = parameters;
		}

		public FxException(string message, Exception innerException, params object[] parameters)
			: base(message, innerException)
		{
			if(parameters.Length > 0)
				this.parameters = parameters;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Written under the key "parameters" so the serialization constructor below can read
			// it back.
			info.AddValue("parameters", parameters);
		}

		public FxException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			parameters = (object[])info.GetValue("parameters", typeof(Array));
		}

		public override string Message
		{
			get
			{
				// Holds the raw key or text given to the constructor; translation only happens if
				// a framework and translator both exist.
				string message = base.Message;

				if(FxTranslator.IsLocalizable(message) && FxFramework.Framework != null && FxFramework.Framework.Translator != null)
					message = FxFramework.Framework.Translator.GetLocalizedString(message);

				if(this.parameters != null)
				{
					ArrayList formatParameters = new ArrayList();

					foreach(object o in parameters)
						formatParameters.Add(o is string && FxTranslator.IsLocalizable((string)o)? FxFramework.Framework.Translator.GetLocalizedString((string)o) : o);

					// Calls string.Format(string, object[]), so with message "{0} missing" and one
					// argument "x" the result is "x missing".
					message = (string)typeof(string).GetMethod("Format", new Type[]{typeof(string), typeof(object[])}).Invoke(
						null, new object[]{message, formatParameters.ToArray()});
				}

				return message;
			}
		}
	}

	/// <summary>
	/// Abstract base for the deleted and updated errors; its serialization constructor uses the
	/// full FxException path, so arguments survive a round trip.
	/// </summary>
	[Serializable]
	public abstract class FxConcurrencyException : FxException
	{
		public FxConcurrencyException(string message) : base(message)
		{}

		public FxConcurrencyException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	[Serializable]
	public class FxObjectDeletedException : FxConcurrencyException
	{
		public FxObjectDeletedException() : base("!strExceptionDeleted")
		{}

		public FxObjectDeletedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	[Serializable]
	public class FxObjectUpdatedException : FxConcurrencyException
	{
		public FxObjectUpdatedException() : base("!strExceptionUpdated")
		{}

		public FxObjectUpdatedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	[Serializable]
	public class FxValidationException : FxException
	{
		public FxValidationException() : base("!strExceptionWrongPassword")
		{}
		/// <summary>
		/// Rebuilds the exception only from the standard "Message" entry, so inner exception,
		/// arguments and notMasked are not restored here.
		/// </summary>
		public FxValidationException(SerializationInfo info, StreamingContext context) : base((string)info.GetValue("Message", typeof(string)))
		{}
	}

	[Serializable]
	public class FxSessionDisposedException : FxException
	{
		public FxSessionDisposedException() : base("!strExceptionDisposedSession")
		{}
		public FxSessionDisposedException(SerializationInfo info, StreamingContext context) : base((string)info.GetValue("Message", typeof(string)))
		{}
	}

	[Serializable]
	internal class FxWrongApplicationDataPathException : FxException
	{
		/// <summary>
		/// The path becomes the single format argument substituted into the translated message.
		/// </summary>
		public FxWrongApplicationDataPathException(string path, Exception innerException) : base("!strExceptionWrongApplicationDataPath", innerException, path)
		{}
		public FxWrongApplicationDataPathException(SerializationInfo info, StreamingContext context) : base((string)info.GetValue("Message", typeof(string)))
		{}
	}

	[Serializable]
	internal class FxWrongServerDataPathException : FxException
	{
		public FxWrongServerDataPathException(string path, Exception innerException) : base("!strExceptionWrongServerDataPath", innerException, path)
		{}
		public FxWrongServerDataPathException(SerializationInfo info, StreamingContext context) : base((string)info.GetValue("Message", typeof(string)))
		{}
	}

	[Serializable]
	public class FxChangingNotAllowException : FxException
	{
		public FxChangingNotAllowException() : base("!strExceptionUpdateNewDenied")
		{}
		public FxChangingNotAllowException(SerializationInfo info, StreamingContext context) : base((string)info.GetValue("Message", typeof(string)))
		{}
	}

	[Serializable]
	public class FxManyInstancesException : FxException
	{
		public FxManyInstancesException() : base("!strExceptionManyInstances")
		{}
		public FxManyInstancesException(SerializationInfo info, StreamingContext context) : base((string)info.GetValue("Message", typeof(string)))
		{}
	}

	[Serializable]
	public class FxInvalidSessionException : FxException
	{
		public FxInvalidSessionException() : base("!strExceptionInvalidSession")
		{}

		public FxInvalidSessionException(SerializationInfo info, StreamingContext context) : base((string)info.GetValue("Message", typeof(string)))
		{}
	}

}
