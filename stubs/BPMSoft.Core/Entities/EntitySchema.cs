// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BPMSoft.Core.Entities
{
	public class EntitySchema
	{
		internal EntitySchema(string name, IList<EntitySchemaColumn> columns)
		{
			Name = name;
			Columns = new EntitySchemaColumnCollection(columns);
			PrimaryColumn = Columns.FindByName("Id");
			PrimaryDisplayColumn = Columns.FindByName("Name");
		}

		public string Name { get; }

		public EntitySchemaColumnCollection Columns { get; }

		public EntitySchemaColumn PrimaryColumn { get; }

		public EntitySchemaColumn PrimaryDisplayColumn { get; }

		/// <summary>
		/// The column of this schema with the given name; throws when there is none.
		/// </summary>
		public EntitySchemaColumn GetSchemaColumnByPath(string columnPath)
		{
			EntitySchemaColumn column = Columns.FindByName(columnPath);
			if (column == null)
			{
				throw new InvalidOperationException("Column \"" + columnPath + "\" not found in schema \"" + Name + "\"");
			}
			return column;
		}

		/// <summary>
		/// A new record of this schema, not yet in the database.
		/// </summary>
		public Entity CreateEntity(UserConnection userConnection)
		{
			return new Entity(this, userConnection);
		}
	}

	public class EntitySchemaColumnCollection : IEnumerable<EntitySchemaColumn>
	{
		private readonly IList<EntitySchemaColumn> _columns;

		internal EntitySchemaColumnCollection(IList<EntitySchemaColumn> columns)
		{
			_columns = columns;
		}

		/// <summary>
		/// Null when the schema has no column with this name.
		/// </summary>
		public EntitySchemaColumn FindByName(string name)
		{
			return _columns.FirstOrDefault(c => c.Name == name);
		}

		public IEnumerator<EntitySchemaColumn> GetEnumerator()
		{
			return _columns.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class EntitySchemaColumn
	{
		private readonly EntitySchemaManager _manager;
		private readonly string _referenceSchemaName;

		internal EntitySchemaColumn(EntitySchemaManager manager, string columnValueName, string referenceSchemaName)
		{
			_manager = manager;
			_referenceSchemaName = referenceSchemaName;
			ColumnValueName = columnValueName;
			bool isLookup = referenceSchemaName != null;
			Name = isLookup && columnValueName.Length > 2 && columnValueName.EndsWith("Id")
				? columnValueName.Substring(0, columnValueName.Length - 2)
				: columnValueName;
			DataValueType = new DataValueType(isLookup);
		}

		public string Name { get; }

		/// <summary>
		/// The table column holding the value: XId for a lookup column X.
		/// </summary>
		public string ColumnValueName { get; }

		public DataValueType DataValueType { get; }

		/// <summary>
		/// The schema a lookup column refers to; null for other columns.
		/// </summary>
		public EntitySchema ReferenceSchema =>
			_referenceSchemaName == null ? null : _manager.GetInstanceByName(_referenceSchemaName);
	}

	public class DataValueType
	{
		internal DataValueType(bool isLookup)
		{
			IsLookup = isLookup;
		}

		public bool IsLookup { get; }
	}
}
