/*
 * One search hit: a file's Id and Name, its section schema and its parent record.
 */
using System;

namespace Talneren.Search
{
	public class Result
	{
        public Guid Id { get; set; }
	    
        public string Name { get; set; }

        public string SchemaName { get; set; }

        public LookupValue Parent { get; set; }
    }
}
