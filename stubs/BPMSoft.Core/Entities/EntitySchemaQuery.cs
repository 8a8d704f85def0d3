// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System.Collections.Generic;
using System.Data;
using BPMSoft.Core.DB;

namespace BPMSoft.Core.Entities
{
	/// <summary>
	/// Reads the added columns of every record of a schema. This stand-in keeps no access rights
	/// and no translations, so UseAdminRights and UseLocalization change nothing.
	/// </summary>
	public class EntitySchemaQuery
	{
		private readonly List<EntitySchemaQueryColumn> _columns = new List<EntitySchemaQueryColumn>();

		public EntitySchemaQuery(EntitySchema rootSchema)
		{
			RootSchema = rootSchema;
		}

		public EntitySchema RootSchema { get; }

		public bool UseLocalization { get; set; }

		public bool UseAdminRights { get; set; }

		public EntitySchemaQueryColumn AddColumn(string columnPath)
		{
			var column = new EntitySchemaQueryColumn(RootSchema.GetSchemaColumnByPath(columnPath));
			_columns.Add(column);
			return column;
		}

		public EntityCollection GetEntityCollection(UserConnection userConnection)
		{
			var select = new Select(userConnection).From(RootSchema.Name);
			foreach (EntitySchemaQueryColumn column in _columns)
			{
				select.Column(column.SchemaColumn.ColumnValueName);
			}
			var collection = new EntityCollection();
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor))
			{
				while (reader.Read())
				{
					var entity = new Entity(RootSchema, userConnection);
					for (int i = 0; i < _columns.Count; i++)
					{
						entity.SetColumnValue(_columns[i].SchemaColumn.ColumnValueName, reader.GetValue(i));
					}
					collection.Add(entity);
				}
			}
			return collection;
		}
	}

	public class EntitySchemaQueryColumn
	{
		internal EntitySchemaQueryColumn(EntitySchemaColumn schemaColumn)
		{
			SchemaColumn = schemaColumn;
		}

		public EntitySchemaColumn SchemaColumn { get; }

		public string Name => SchemaColumn.Name;
	}

	public class EntityCollection : List<Entity>
	{
	}
}
