// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): the parameters of a command, in ? order.
using System.Collections;
using System.Collections.Generic;

namespace System.Data.OleDb
{
	/// <summary>
	/// Add accepts null or a parameter already in another collection, where OleDb throws.
	/// </summary>
	public sealed class OleDbParameterCollection : IEnumerable
	{
		private List<OleDbParameter> parameters = new List<OleDbParameter>();

		internal OleDbParameterCollection()
		{
		}

		public int Count
		{
			get { return this.parameters.Count; }
		}

		internal OleDbParameter this[int index]
		{
			get { return this.parameters[index]; }
		}

		public OleDbParameter Add(OleDbParameter value)
		{
			this.parameters.Add(value);

			return value;
		}

		public OleDbParameter Add(string parameterName, OleDbType oleDbType)
		{
			return this.Add(new OleDbParameter(parameterName, oleDbType));
		}

		public IEnumerator GetEnumerator()
		{
			return this.parameters.GetEnumerator();
		}
	}
}
