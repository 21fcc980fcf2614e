using System;

namespace CymeNix.Framework
{
	
	/// <summary>
	/// Serves as container for mesages.
	/// </summary>
	[Serializable]
	public class FxInformation 
	{
		/// <summary>
		/// Type of info
		/// </summary>
		FxSeverityLevel severity;

		/// <summary>
		/// Text of message.
		/// </summary>
		string text;

		/// <summary>
		/// Format arguments of message.
		/// </summary>
		object[] textArguments;

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public FxInformation()
		{
            // A new message is information level, with empty text and no format arguments.
            this.severity = FxSeverityLevel.information;
			this.text = string.Empty;
			this.textArguments = null;
		}

		/// <summary>
		/// Constructor with core parameters.
		/// </summary>
        /// <param name="severity">Severity of massage.</param>
		/// <param name="text">Text of message.</param>
		/// <param name="args">Format arguments.</param>
		public FxInformation(FxSeverityLevel severity, string text, object[] args)
		{
            this.severity = severity;
			this.text = text;
			// The argument array is kept by reference, so later changes to its elements by the
			// caller show up in this message.
			this.textArguments = args;
		}

        /// <summary>
        /// Gets or sets the Severity for the message.
        /// </summary>
        public FxSeverityLevel Severity
		{
			get
			{
				return this.severity;
			}
            set
            {
                if (this.severity != value)
                {
                    this.severity = value;
                }
            }
		}

		/// <summary>
		/// Gets or sets the text of the the message.
		/// </summary>
        public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				// String inequality compares contents, so assigning equal text leaves the stored
				// instance in place.
				if (this.text != value)
				{
					this.text = value;					
				}
			}
		}

		/// <summary>
		/// Gets or sets the text arguments of the the message.
		/// </summary>
		public object[] TextArguments
		{
			get
			{
				// Returns the stored array itself, so callers can change its elements without
				// going through the setter.
				return this.textArguments;
			}
			set
			{
				if (this.textArguments != value)
				{
					this.textArguments = value;
				}
			}
		}
	}

	/// <summary>
	/// Event arguments for passing information.
	/// </summary>
	[Serializable]
	public class FxInformationPassedEventArgs : EventArgs
	{
		/// <summary>
		/// The information message.
		/// </summary>
		private FxInformation information;

		/// <summary>
		/// Constructor with passed parameter.
		/// </summary>
		/// <param name="info">Information message.</param>
		public FxInformationPassedEventArgs(FxInformation info)
		{
			this.information = info;
		}

		/// <summary>
		/// Gets the information message.
		/// </summary>
		public FxInformation Information
		{
			get
			{
				return this.information;
			}
		}	
	}

}
