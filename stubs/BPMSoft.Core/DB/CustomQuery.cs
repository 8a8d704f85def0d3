// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System;
using System.Text;

namespace BPMSoft.Core.DB
{
	/// <summary>
	/// A query whose SQL text is given as it is.
	/// </summary>
	public class CustomQuery : Query
	{
		public CustomQuery(UserConnection userConnection) : base(userConnection)
		{
		}

		public CustomQuery(UserConnection userConnection, string sqlText) : base(userConnection)
		{
			SqlText = sqlText;
		}

		public string SqlText { get; set; }

		protected override void BuildSql(StringBuilder sb, Func<QueryParameter, string> addParameter)
		{
			sb.Append(SqlText);
		}
	}
}
