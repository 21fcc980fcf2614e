// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): a parameter, bound by its position to a ?
// placeholder (its name is only a label, as with Jet).
namespace System.Data.OleDb
{
	public sealed class OleDbParameter
	{
		private string parameterName;
		private OleDbType oleDbType;
		private object value;

		public OleDbParameter(string name, OleDbType dataType)
		{
			this.parameterName = name;
			this.oleDbType = dataType;
		}

		public string ParameterName
		{
			get { return this.parameterName; }
		}

		public OleDbType OleDbType
		{
			get { return this.oleDbType; }
		}

		public object Value
		{
			get { return this.value; }
			set { this.value = value; }
		}
	}
}
