/*
 * Picks the document type whose name appears earliest in the text, ignoring case. When two names
 * start at the same position, the type listed first is kept, because only a strictly smaller index
 * replaces the current pick. If no name matches, the list is empty.
 */
using System.Collections.Generic;

namespace Talneren.Recognizer.Core.Rules
{
    public class DocumentTypeRule : IRule
    {
        private readonly IList<LookupValue> _allTypes;

        public DocumentTypeRule(IList<LookupValue> allTypes)
        {
            _allTypes = allTypes;
        }

        public IList<Fact> Apply(string text)
        {
            var res = new List<Fact>();

            Fact curFact = null;
            // Any index a match can return is below this starting bound.
            var lastIndex = int.MaxValue - 1;
            foreach (var type in _allTypes)
            {
                var index = text.IndexOf(type.Name, System.StringComparison.OrdinalIgnoreCase);
                if (index >= 0 && index < lastIndex)
                {
                    lastIndex = index;
                    curFact = new Fact {Name = "Type", Value = type};
                }
            }

            if (curFact != null)
                res.Add(curFact);

            return res;
        }
    }
}
