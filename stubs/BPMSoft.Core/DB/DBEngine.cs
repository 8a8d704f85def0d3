// Stand-in for the host platform's API (not the real platform): only the members the parts call.
namespace BPMSoft.Core.DB
{
	public enum DBEngineType
	{
		PostgreSql
	}

	/// <summary>
	/// The database engine of a connection; this stand-in always runs on PostgreSQL.
	/// </summary>
	public class DBEngine
	{
		public DBEngineType DBEngineType => DBEngineType.PostgreSql;
	}
}
