/*
 * Finds which known account is mentioned in the text. Each account name is first stripped of
 * commas and legal-form words, and the cleaned name is then searched for with a case-sensitive
 * match. The first account in list order that matches yields a single "Account" fact and ends the
 * search.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Recognizer.Core.Rules
{
    public class AccountRule : IRule
    {
        private readonly IList<LookupValue> _allAccounts;

        public AccountRule(IList<LookupValue> allAccounts)
        {
            _allAccounts = allAccounts;
        }

        public IList<Fact> Apply(string text)
        {
            var res = new List<Fact>();
            // The list is cleaned again on every call, and facts carry these new LookupValue
            // objects, which keep the original Id but hold the cleaned name.
            var allAccounts = CleanAccounts(_allAccounts);
            foreach (var account in allAccounts)
            {
                var idx = text.IndexOf(account.Name, System.StringComparison.Ordinal);
                if (idx >= 0)
                {
                    res.Add(new Fact {Name = "Account", Value = account});
                    return res;
                }
            }

            return res;
        }

        private IList<LookupValue> CleanAccounts(IList<LookupValue> allAccounts)
        {
            var res = new List<LookupValue>();
            foreach (var account in allAccounts)
            {
                var accTokens = account.Name.Split(new[] {",", "ООО", "ОАО", "ИП", "ОДО", "ЗАО", "LLC", "ИПО"},
                    System.StringSplitOptions.RemoveEmptyEntries);
                // Keeps the longest piece, trimmed of its outer spaces, e.g. "ООО Ромашка" becomes "Ромашка".
                // First throws if the name is only separators.
                var nameWithoutLegalForm = accTokens.OrderByDescending(n => n.Length).First().Trim();
                res.Add(new LookupValue { Id = account.Id, Name = nameWithoutLegalForm});
            }

            return res;
        }
    }
}
