// Stand-in for the host platform's API (not the real platform): only the members the parts call.
// Entity schemas are read from the PostgreSQL catalogue.
using System;
using System.Collections.Generic;
using BPMSoft.Core.DB;
using Npgsql;

namespace BPMSoft.Core.Entities
{
	/// <summary>
	/// Gives the schema of a table: primary column Id, display column Name, and a lookup column X
	/// for each column XId that has a foreign key.
	/// </summary>
	public class EntitySchemaManager
	{
		private const string ColumnsSql = @"SELECT a.attname, rt.relname
FROM pg_attribute a
JOIN pg_class t ON t.oid = a.attrelid
JOIN pg_namespace n ON n.oid = t.relnamespace
LEFT JOIN pg_constraint fk ON fk.conrelid = t.oid AND fk.contype = 'f' AND fk.conkey = ARRAY[a.attnum]
LEFT JOIN pg_class rt ON rt.oid = fk.confrelid
WHERE t.relname = @name AND n.nspname = current_schema() AND t.relkind IN ('r', 'v', 'p')
	AND a.attnum > 0 AND NOT a.attisdropped
ORDER BY a.attnum";

		private readonly UserConnection _userConnection;

		public EntitySchemaManager(UserConnection userConnection)
		{
			_userConnection = userConnection;
		}

		/// <summary>
		/// Throws when no table has this name.
		/// </summary>
		public EntitySchema GetInstanceByName(string name)
		{
			var columns = new List<EntitySchemaColumn>();
			using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
			using (NpgsqlCommand command = dbExecutor.CreateCommand(ColumnsSql))
			{
				command.Parameters.AddWithValue("name", name);
				using (NpgsqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						string columnValueName = reader.GetString(0);
						string referenceName = reader.IsDBNull(1) ? null : reader.GetString(1);
						columns.Add(new EntitySchemaColumn(this, columnValueName, referenceName));
					}
				}
			}
			if (columns.Count == 0)
			{
				throw new InvalidOperationException("Entity schema \"" + name + "\" not found");
			}
			return new EntitySchema(name, columns);
		}
	}
}
