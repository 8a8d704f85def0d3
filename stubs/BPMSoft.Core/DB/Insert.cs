// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BPMSoft.Core.DB
{
	/// <summary>
	/// INSERT of one row with the columns set.
	/// </summary>
	public class Insert : Query
	{
		private readonly List<KeyValuePair<string, QueryParameter>> _values = new List<KeyValuePair<string, QueryParameter>>();
		private string _tableName;

		public Insert(UserConnection userConnection) : base(userConnection)
		{
		}

		public Insert Into(string tableName)
		{
			_tableName = tableName;
			return this;
		}

		public Insert Set(string columnName, QueryParameter value)
		{
			_values.Add(new KeyValuePair<string, QueryParameter>(columnName, value));
			return this;
		}

		protected override void BuildSql(StringBuilder sb, Func<QueryParameter, string> addParameter)
		{
			sb.Append("INSERT INTO ").Append(Quote(_tableName));
			sb.Append(" (").Append(string.Join(", ", _values.Select(v => Quote(v.Key)))).Append(")");
			sb.Append(" VALUES (").Append(string.Join(", ", _values.Select(v => addParameter(v.Value)))).Append(")");
		}
	}
}
