/*
 * Runs every rule over the text and merges their facts into one dictionary keyed by fact name.
 * When the text is null or empty, no rule runs.
 */
using System.Collections.Generic;

namespace Talneren.Recognizer.Core
{
    public class TextProcessor : ITextProcessor
    {
        private readonly IList<IRule> _rules;

        public TextProcessor(IList<IRule> rules)
        {
            _rules = rules;
        }

        public IDictionary<string, object> GetFacts(string text)
        {
            var res = new Dictionary<string, object>(2);
            if (!string.IsNullOrEmpty(text))
            {
                foreach (var rule in _rules)
                {
                    var facts = rule.Apply(text);
                    foreach (var fact in facts)
                    {
                        // Add throws if two facts share a name, so each fact name can come from
                        // only one rule.
                        res.Add(fact.Name, fact.Value);
                    }
                }
            }
            return res;
        }
    }
}
