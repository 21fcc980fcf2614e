/*
 * Signals a UI renderer error, using the text "FxUIRendererException" whenever no message is
 * given.
 */
namespace CymeNix.Framework.UIRenderer
{
  using System;
  using System.Runtime.Serialization;

  #region FxUIRendererException
  public class FxUIRendererException : ApplicationException
	{
    #region Constructors
    public FxUIRendererException()
      : this(null, null)
    {
    }

    public FxUIRendererException(string message)
      : this(message, null)
    {
    }

    public FxUIRendererException(string message, Exception inner)
      : base(message == null ? "FxUIRendererException" : message, inner)
    {
    }

    /// <summary>
    /// Rebuilds the exception from serialized data, as standard serializable exception types do.
    /// </summary>
    protected FxUIRendererException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion
	}
  #endregion
}
