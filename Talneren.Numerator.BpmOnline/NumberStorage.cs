/*
 * Keeps named counters in the SmrNumberStorage table and hands out the next value for one name.
 * Each increment runs in a single transaction: a no-op update locks the row, and the current
 * number and last write time are read. The incrementer then computes the next value, and the row
 * is written back and committed. A name seen for the first time gets a row starting at 0.
 */
using System;
using System.Data;
using Talneren.Numerator.BpmOnline.Incrementer;
using Talneren.Numerator.Core;
using BPMSoft.Core;
using BPMSoft.Core.DB;

namespace Talneren.Numerator.BpmOnline
{
    public class NumberStorage : INumberStorage
    {
        private readonly UserConnection _userConnection;
        private readonly IIncrementer _incrementer;

        public NumberStorage(string name, UserConnection userConnection, IIncrementer incrementer)
        {
            _userConnection = userConnection;
            _incrementer = incrementer;
            // Id is the counter row's Name; the handler builds it from the schema name, or from
            // schema, column and binding value.
            Id = name;
        }

        public string Id { get; }

        public int IncrementNumber()
        {

            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                dbExecutor.StartTransaction();
                // Locks the counter row until the commit, so a concurrent increment waits here and
                // then reads the number written by this one.
                new Update(_userConnection, "SmrNumberStorage")
                        .Set("Name", Column.Parameter(Id))
                            .Where("Name").IsEqual(Column.Parameter(Id)).Execute(dbExecutor);
                Select selectQuery = new Select(_userConnection)
                                            .Column("Number")
                                            .Column("ModifiedOn")
                                            .From("SmrNumberStorage")
                                                .Where("Name").IsEqual(Column.Parameter(Id));
                selectQuery.SpecifyNoLockHints();
                // For a new row this stays at the current time, so the yearly incrementer does not
                // reset it and the first value is 1.
                DateTime lastUpdate = DateTime.UtcNow;
                int currentNumber;
                using (IDataReader reader = selectQuery.ExecuteReader(dbExecutor))
                {
                    if (reader.Read())
                    {
                        // Column 0 is Number and column 1 is ModifiedOn, in the order the select
                        // lists them.
                        currentNumber = reader.GetInt32(0);
                        lastUpdate = reader.GetDateTime(1);
                    }
                    else
                    {
                        // Creates the row with 0 so the update below has a row to hit; the first
                        // number returned is then 1. The reader is closed first, as the connection
                        // runs one command at a time.
                        reader.Close();
                        InsertCurrentNumber(dbExecutor);
                        currentNumber = 0;
                    }
                }

                // Example: a stored 41 written in the current year gives 42 with either
                // incrementer; if it was written in an earlier year, the yearly incrementer gives
                // 1.
                currentNumber = _incrementer.GetNextNumber(currentNumber, lastUpdate);
                Query currentUpdateQuery = new Update(_userConnection, "SmrNumberStorage")
                        .Set("Number", Column.Parameter(currentNumber))
                        .Set("ModifiedOn", Column.Parameter(DateTime.UtcNow))
                            .Where("Name").IsEqual(Column.Parameter(Id));
                currentUpdateQuery.Execute(dbExecutor);
                // The commit releases the row lock taken by the first update.
                dbExecutor.CommitTransaction();
                return currentNumber;
            }
        }
        
        private void InsertCurrentNumber(DBExecutor dbExecutor)
        {
            var insert = new Insert(dbExecutor.UserConnection)
                .Into("SmrNumberStorage")
                .Set("Name", Column.Parameter(Id))
                .Set("ModifiedOn", Column.Parameter(DateTime.UtcNow))
                .Set("Number", Column.Parameter(0));
            insert.Execute(dbExecutor);
        }
    }
}
