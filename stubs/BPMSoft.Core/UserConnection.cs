// Stand-in for the host platform's API (not the real platform): only the members the parts call,
// running on PostgreSQL through Npgsql.
using BPMSoft.Core.DB;
using BPMSoft.Core.Entities;

namespace BPMSoft.Core
{
	/// <summary>
	/// A connection to the platform's database, made by the host from a connection string.
	/// </summary>
	public class UserConnection
	{
		public UserConnection(string connectionString)
		{
			ConnectionString = connectionString;
			DBEngine = new DBEngine();
			EntitySchemaManager = new EntitySchemaManager(this);
		}

		public string ConnectionString { get; }

		public DBEngine DBEngine { get; }

		public EntitySchemaManager EntitySchemaManager { get; }

		/// <summary>
		/// Opens a new database connection; the caller disposes it.
		/// </summary>
		public DBExecutor EnsureDBConnection()
		{
			return new DBExecutor(this);
		}
	}
}
