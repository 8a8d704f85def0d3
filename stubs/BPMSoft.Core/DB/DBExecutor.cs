// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System;
using System.Data;
using Npgsql;

namespace BPMSoft.Core.DB
{
	/// <summary>
	/// One open PostgreSQL connection with an optional transaction; queries run on it.
	/// </summary>
	public class DBExecutor : IDisposable
	{
		private NpgsqlTransaction _transaction;

		public DBExecutor(UserConnection userConnection)
		{
			UserConnection = userConnection;
			Connection = new NpgsqlConnection(userConnection.ConnectionString);
			Connection.Open();
		}

		public UserConnection UserConnection { get; }

		internal NpgsqlConnection Connection { get; }

		public void StartTransaction()
		{
			_transaction = Connection.BeginTransaction();
		}

		public void CommitTransaction()
		{
			_transaction.Commit();
			_transaction = null;
		}

		/// <summary>
		/// The last reader handed out; while it is open, no other command may run.
		/// </summary>
		internal IDataReader OpenReader { get; set; }

		internal NpgsqlCommand CreateCommand(string sqlText)
		{
			if (OpenReader != null && !OpenReader.IsClosed)
			{
				throw new InvalidOperationException("A command is already in progress: " + sqlText);
			}
			return new NpgsqlCommand(sqlText, Connection, _transaction);
		}

		/// <summary>
		/// An open transaction that was not committed is rolled back.
		/// </summary>
		public void Dispose()
		{
			_transaction?.Dispose();
			_transaction = null;
			Connection.Dispose();
		}
	}
}
