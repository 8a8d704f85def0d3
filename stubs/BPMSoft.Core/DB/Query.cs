// Stand-in for the host platform's API (not the real platform): only the members the parts call.
// Queries are built as PostgreSQL text with quoted identifiers; values go as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;

namespace BPMSoft.Core.DB
{
	/// <summary>
	/// A query built in code and run on the platform's database.
	/// </summary>
	public abstract class Query
	{
		private readonly List<string> _conditions = new List<string>();
		private readonly List<QueryParameter> _conditionParameters = new List<QueryParameter>();

		protected Query(UserConnection userConnection)
		{
			UserConnection = userConnection;
		}

		public UserConnection UserConnection { get; }

		/// <summary>
		/// Named values of the @name placeholders written in a query's text.
		/// </summary>
		public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

		/// <summary>
		/// Changes nothing here: GetSqlText always gives the text with its placeholders.
		/// </summary>
		public bool BuildParametersAsValue { get; set; }

		/// <summary>
		/// PostgreSQL readers take no shared locks, so there is no hint to add.
		/// </summary>
		public void SpecifyNoLockHints(bool withNoLock = true)
		{
		}

		internal void AddCondition(string columnName, string operation, IList<QueryParameter> parameters)
		{
			string text = Quote(columnName) + " " + operation + " ";
			if (operation == "IN")
			{
				text += "(" + string.Join(", ", parameters.Select((p, i) => "{" + (_conditionParameters.Count + i) + "}")) + ")";
			}
			else
			{
				text += "{" + _conditionParameters.Count + "}";
			}
			_conditions.Add(text);
			_conditionParameters.AddRange(parameters);
		}

		/// <summary>
		/// Writes the query text, calling addParameter for each value to get its placeholder.
		/// </summary>
		protected abstract void BuildSql(StringBuilder sb, Func<QueryParameter, string> addParameter);

		protected void BuildWhere(StringBuilder sb, Func<QueryParameter, string> addParameter)
		{
			if (_conditions.Count == 0)
			{
				return;
			}
			string[] placeholders = _conditionParameters.Select(addParameter).ToArray();
			sb.Append(" WHERE ");
			sb.Append(string.Join(" AND ", _conditions.Select(c => string.Format(c, placeholders))));
		}

		public string GetSqlText()
		{
			var sb = new StringBuilder();
			int i = 0;
			BuildSql(sb, p => "@P" + (++i));
			return sb.ToString();
		}

		internal NpgsqlCommand CreateCommand(DBExecutor dbExecutor)
		{
			var parameters = new List<QueryParameter>();
			var sb = new StringBuilder();
			BuildSql(sb, p =>
			{
				parameters.Add(p);
				return "@P" + parameters.Count;
			});
			NpgsqlCommand command = dbExecutor.CreateCommand(sb.ToString());
			for (int i = 0; i < parameters.Count; i++)
			{
				command.Parameters.AddWithValue("P" + (i + 1), parameters[i].Value ?? DBNull.Value);
			}
			foreach (KeyValuePair<string, object> parameter in Parameters)
			{
				command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
			}
			return command;
		}

		public int Execute()
		{
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection())
			{
				return Execute(dbExecutor);
			}
		}

		public int Execute(DBExecutor dbExecutor)
		{
			using (NpgsqlCommand command = CreateCommand(dbExecutor))
			{
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The rows are read in full; as on a PostgreSQL connection, the executor runs no other
		/// query until the reader is closed.
		/// </summary>
		public IDataReader ExecuteReader(DBExecutor dbExecutor)
		{
			var table = new DataTable();
			using (NpgsqlCommand command = CreateCommand(dbExecutor))
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					Type type = reader.GetFieldType(i);
					table.Columns.Add(reader.GetName(i), type == typeof(TimeOnly) ? typeof(TimeSpan) : type == typeof(DateOnly) ? typeof(DateTime) : type);
				}
				var values = new object[reader.FieldCount];
				while (reader.Read())
				{
					reader.GetValues(values);
					for (int i = 0; i < values.Length; i++)
					{
						values[i] = ValueConverter.FromDatabase(values[i]);
					}
					table.Rows.Add(values);
				}
			}
			return dbExecutor.OpenReader = table.CreateDataReader();
		}

		/// <summary>
		/// The first column of the first row; the type's default when there is no row or the value
		/// is null.
		/// </summary>
		public T ExecuteScalar<T>()
		{
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection())
			using (NpgsqlCommand command = CreateCommand(dbExecutor))
			{
				return ValueConverter.Convert<T>(ValueConverter.FromDatabase(command.ExecuteScalar()));
			}
		}

		internal static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}
	}

	public static class QueryConditions
	{
		public static QueryCondition<TQuery> Where<TQuery>(this TQuery query, string columnName) where TQuery : Query
		{
			return new QueryCondition<TQuery>(query, columnName);
		}

		public static QueryCondition<TQuery> And<TQuery>(this TQuery query, string columnName) where TQuery : Query
		{
			return new QueryCondition<TQuery>(query, columnName);
		}
	}

	/// <summary>
	/// A column named in a condition, waiting for its comparison.
	/// </summary>
	public class QueryCondition<TQuery> where TQuery : Query
	{
		private readonly TQuery _query;
		private readonly string _columnName;

		internal QueryCondition(TQuery query, string columnName)
		{
			_query = query;
			_columnName = columnName;
		}

		public TQuery IsEqual(QueryParameter parameter)
		{
			_query.AddCondition(_columnName, "=", new[] { parameter });
			return _query;
		}

		public TQuery IsNotEqual(QueryParameter parameter)
		{
			_query.AddCondition(_columnName, "<>", new[] { parameter });
			return _query;
		}

		public TQuery In(IEnumerable<QueryParameter> parameters)
		{
			_query.AddCondition(_columnName, "IN", parameters.ToList());
			return _query;
		}
	}

	/// <summary>
	/// A value passed to a query as a parameter.
	/// </summary>
	public class QueryParameter
	{
		public QueryParameter(object value)
		{
			Value = value;
		}

		public object Value { get; }
	}

	public static class Column
	{
		public static QueryParameter Parameter(object value)
		{
			return new QueryParameter(value);
		}

		public static QueryParameter[] Parameters(System.Collections.IEnumerable values)
		{
			return values.Cast<object>().Select(v => new QueryParameter(v)).ToArray();
		}
	}

	internal static class ValueConverter
	{
		/// <summary>
		/// Dates are read as DateTime and times of day as TimeSpan.
		/// </summary>
		public static object FromDatabase(object value)
		{
			switch (value)
			{
				case DateOnly date:
					return date.ToDateTime(TimeOnly.MinValue);
				case TimeOnly time:
					return time.ToTimeSpan();
				default:
					return value;
			}
		}

		public static T Convert<T>(object value)
		{
			if (value == null || value is DBNull)
			{
				return default(T);
			}
			if (value is T typed)
			{
				return typed;
			}
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (type == typeof(Guid))
			{
				return (T)(object)Guid.Parse(value.ToString());
			}
			return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
