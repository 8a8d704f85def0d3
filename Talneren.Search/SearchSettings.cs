/*
 * Per-section settings read from JSON: schema, language code, stop words and enabled flag.
 */
namespace Talneren.Search
{
	public class SearchSettings
	{
		public string SchemaName { get; set; }

		public string LanguageCode { get; set; }
		
		public string StopList {get;set;}

		public bool IsEnabled { get; set; }
	}
}
