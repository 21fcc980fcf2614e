// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): the OleDbType values that the code uses.
namespace System.Data.OleDb
{
	public enum OleDbType
	{
		SmallInt = 2,
		Integer = 3,
		Single = 4,
		Double = 5,
		Date = 7,
		Boolean = 11,
		UnsignedTinyInt = 17,
		UnsignedBigInt = 21,
		VarWChar = 202,
		LongVarWChar = 203,
		LongVarBinary = 205
	}
}
