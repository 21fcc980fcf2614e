// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): the schema rowsets that the code asks for.
namespace System.Data.OleDb
{
	public static class OleDbSchemaGuid
	{
		public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
		public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
	}
}
