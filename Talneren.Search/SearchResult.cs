/*
 * Search response holding a success flag, an optional error code and the list of hits.
 */
using System.Collections.Generic;

namespace Talneren.Search
{
	public class SearchResult
	{
        public bool Success {get;set;}
	    
	    public SearchError Error {get;set;}

		public List<Result> Results{get;set;}
	}

    public enum SearchError
    {
        NotIndex
    }
}
