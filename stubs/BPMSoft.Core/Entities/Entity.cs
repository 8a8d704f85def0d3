// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System;
using System.Collections.Generic;
using BPMSoft.Core.DB;

namespace BPMSoft.Core.Entities
{
	/// <summary>
	/// One record of a schema: its values by table column name.
	/// </summary>
	public class Entity
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public Entity(EntitySchema schema, UserConnection userConnection)
		{
			Schema = schema;
			UserConnection = userConnection;
		}

		public EntitySchema Schema { get; }

		public UserConnection UserConnection { get; }

		public Guid PrimaryColumnValue => GetTypedColumnValue<Guid>(Schema.PrimaryColumn);

		/// <summary>
		/// A lookup column X is read and written by its name X or by its value name XId.
		/// </summary>
		private string GetValueName(string columnName)
		{
			foreach (EntitySchemaColumn column in Schema.Columns)
			{
				if (column.ColumnValueName == columnName)
				{
					return columnName;
				}
			}
			return Schema.GetSchemaColumnByPath(columnName).ColumnValueName;
		}

		public object GetColumnValue(string columnName)
		{
			return _values.TryGetValue(GetValueName(columnName), out object value) ? value : null;
		}

		public object GetColumnValue(EntitySchemaColumn column)
		{
			return GetColumnValue(column.ColumnValueName);
		}

		public T GetTypedColumnValue<T>(string columnName)
		{
			return ValueConverter.Convert<T>(GetColumnValue(columnName));
		}

		public T GetTypedColumnValue<T>(EntitySchemaColumn column)
		{
			return GetTypedColumnValue<T>(column.ColumnValueName);
		}

		public void SetColumnValue(string columnName, object value)
		{
			_values[GetValueName(columnName)] = value;
		}

		/// <summary>
		/// Inserts the record with the values set; a record without Id gets a new one.
		/// </summary>
		public void Save()
		{
			if (PrimaryColumnValue == Guid.Empty)
			{
				SetColumnValue(Schema.PrimaryColumn.ColumnValueName, Guid.NewGuid());
			}
			var insert = new Insert(UserConnection).Into(Schema.Name);
			foreach (KeyValuePair<string, object> value in _values)
			{
				insert.Set(value.Key, Column.Parameter(value.Value));
			}
			insert.Execute();
		}
	}
}
