// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): the error of a failed SQLite call, with the
// HRESULT that Jet gives for the same kind of error (ErrorCode 0x80040E10 no value given for a parameter, i.e. an
// unknown column; 0x80040E37 table not found; 0x80040E14 syntax; 0x80004005 the others).
using System.Data.Common;
using System.Runtime.Serialization;

namespace System.Data.OleDb
{
	[Serializable]
	public sealed class OleDbException : DbException
	{
		internal OleDbException(string message, int errorCode, Exception innerException)
			: base(message, innerException)
		{
			// Only the HResult is kept, so ErrorCode gives it; unlike the .NET class, this stub
			// has no Errors collection.
			this.HResult = errorCode;
		}

		private OleDbException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
