// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BPMSoft.Core.DB
{
	/// <summary>
	/// SELECT of named columns from one table, with inner joins, AND-ed conditions and a row limit.
	/// </summary>
	public class Select : Query
	{
		private readonly List<string> _columns = new List<string>();
		private readonly List<string> _joins = new List<string>();
		private string _tableName;
		private int _top = -1;

		public Select(UserConnection userConnection) : base(userConnection)
		{
		}

		public Select Column(string columnName)
		{
			_columns.Add(Quote(columnName));
			return this;
		}

		public Select From(string tableName)
		{
			_tableName = tableName;
			return this;
		}

		public Select Top(int rowCount)
		{
			_top = rowCount;
			return this;
		}

		public Join InnerJoin(string tableName)
		{
			return new Join(this, tableName);
		}

		internal void AddJoin(string text)
		{
			_joins.Add(text);
		}

		protected override void BuildSql(StringBuilder sb, Func<QueryParameter, string> addParameter)
		{
			sb.Append("SELECT ").Append(string.Join(", ", _columns));
			sb.Append(" FROM ").Append(Quote(_tableName));
			foreach (string join in _joins)
			{
				sb.Append(join);
			}
			BuildWhere(sb, addParameter);
			if (_top >= 0)
			{
				sb.Append(" LIMIT ").Append(_top);
			}
		}
	}

	/// <summary>
	/// INNER JOIN of a table, waiting for its ON columns.
	/// </summary>
	public class Join
	{
		private readonly Select _select;
		private readonly string _tableName;

		internal Join(Select select, string tableName)
		{
			_select = select;
			_tableName = tableName;
		}

		public JoinCondition On(string sourceAlias, string sourceColumnName)
		{
			return new JoinCondition(_select, " INNER JOIN " + Query.Quote(_tableName) + " ON " +
				Query.Quote(sourceAlias) + "." + Query.Quote(sourceColumnName));
		}
	}

	public class JoinCondition
	{
		private readonly Select _select;
		private readonly string _text;

		internal JoinCondition(Select select, string text)
		{
			_select = select;
			_text = text;
		}

		public Select IsEqual(string alias, string columnName)
		{
			_select.AddJoin(_text + " = " + Query.Quote(alias) + "." + Query.Quote(columnName));
			return _select;
		}
	}
}
