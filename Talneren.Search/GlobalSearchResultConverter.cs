/*
 * Turns the engine's SearchResult into the objects that Json.NET serializes for global search.
 * Convert builds one data entry per Result, in the order the engine returned them, and
 * GetGroupedSections gives the group count. The remaining classes are plain data holders whose
 * JsonProperty attributes set the camelCase field names.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Talneren.Search
{
    public static class GlobalSearchResultConverter
    {
        /// <summary>
        /// Converts engine results into the JSON shape used by global search. Took and NextFrom are
        /// fixed values, so there is no paging.
        /// </summary>
        public static GlobalSearchResult Convert(SearchResult searchResult)
        {
            // Total is the number of results returned. The engine caps each section at
            // recordCount, not the whole search, so Total can exceed the count the caller asked
            // for.
            var globalSearchResult = new GlobalSearchResult()
            {
                Success = searchResult.Success,
                Total = searchResult.Results.Count,
                NextFrom = 0,
                Took = 200,
                ErrorInfo = null,
                Data = new List<GlobalSearchResultData>()
            };

            foreach (Result result in searchResult.Results)
            {
                // EntityName follows the same rule as the engine's GetFileTableName, so "Lead"
                // gives FileLead and "Account" gives AccountFile. Type is a fixed lookup with the
                // same id the PostgreSQL setup uses to pick rows by TypeId. The parent record is
                // stored under a key equal to the section name, so a section named Id, Name or
                // Type would repeat a key and make the initializer throw.
                var resultData = new GlobalSearchResultData()
                {
                    EntityName = result.SchemaName == "Lead" ? "FileLead" : result.SchemaName + "File",
                    Id = result.Id,
                    FoundColumns = new FoundColumns()
                    {
                        Name = new List<string>()
                    },
                    ColumnValues = new Dictionary<string, dynamic>()
                    {
                        {"Id", result.Id},
                        {"Name", result.Name},
                        {"Type", new LookupValue(){Value = System.Guid.Parse("529bc2f8-0ee0-df11-971b-001d60e938c6"), DisplayValue = "Файл"}},
                        {result.SchemaName, result.Parent}
                    }
                };
                // FoundColumns.Name is left empty, so no column is reported as the one that
                // matched.
                globalSearchResult.Data.Add(resultData);
            }

            return globalSearchResult;
        }

        /// <summary>
        /// Always returns one group holding the count of all results, whatever schemaName is
        /// passed.
        /// </summary>
        public static List<SearchResultGroup> GetGroupedSections(SearchResult searchResult, string schemaName)
        {
            // Type and TypeAlias are constants.
            return new List<SearchResultGroup>
                {new SearchResultGroup() {Count = searchResult.Results.Count(), Type = "DocumentFile", TypeAlias = "File"}};
        }
    }

    public class SearchResultGroup
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("typeAlias")]
        public string TypeAlias { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }
    }

    public class GlobalSearchResult
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("errorInfo")]
        public GlobalSearchError ErrorInfo { get; set; }

        [JsonProperty("took")]
        public int Took { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("nextFrom")]
        public int NextFrom { get; set; }

        [JsonProperty("data")]
        public List<GlobalSearchResultData> Data { get; set; }
    }

    public class GlobalSearchResultData
    {
        [JsonProperty("id")]
        public System.Guid Id { get; set; }

        [JsonProperty("entityName")]
        public string EntityName { get; set; }

        [JsonProperty("columnValues")]
        public Dictionary<string, dynamic> ColumnValues { get; set; }

        [JsonProperty("foundColumns")]
        public FoundColumns FoundColumns { get; set; }
    }

    /// <summary>
    /// Serves both Result.Parent, whose DisplayValue the engine reads from the parent's primary
    /// display column, and the fixed Type entry.
    /// </summary>
    public class LookupValue
    {
        [JsonProperty("value")]
        public System.Guid Value { get; set; }

        [JsonProperty("displayValue")]
        public string DisplayValue { get; set; }
    }

    public class FoundColumns
    {
        /// <summary>
        /// Has no JsonProperty, so Json.NET writes it under its C# name "Name", not in camelCase.
        /// </summary>
        public List<string> Name { get; set; }
    }

    /// <summary>
    /// Has no members, so ErrorInfo is written as an empty object or as null.
    /// </summary>
    public class GlobalSearchError
    {

    }
}
