/*
 * Contract for searching sections and applying one section's full-text index settings.
 */
namespace Talneren.Search
{
    public interface ISearchEngine
    {
        SearchResult Search(string query, string schemaName, int recordCount);

        void ApplySettings(SearchSettings settings, bool isUpdate);
    }
}
