// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BPMSoft.Core.DB
{
	/// <summary>
	/// UPDATE of the columns set, in the rows matching the conditions.
	/// </summary>
	public class Update : Query
	{
		private readonly List<KeyValuePair<string, QueryParameter>> _values = new List<KeyValuePair<string, QueryParameter>>();
		private readonly string _tableName;

		public Update(UserConnection userConnection, string tableName) : base(userConnection)
		{
			_tableName = tableName;
		}

		public Update Set(string columnName, QueryParameter value)
		{
			_values.Add(new KeyValuePair<string, QueryParameter>(columnName, value));
			return this;
		}

		protected override void BuildSql(StringBuilder sb, Func<QueryParameter, string> addParameter)
		{
			sb.Append("UPDATE ").Append(Quote(_tableName)).Append(" SET ");
			sb.Append(string.Join(", ", _values.Select(v => Quote(v.Key) + " = " + addParameter(v.Value))));
			BuildWhere(sb, addParameter);
		}
	}
}
