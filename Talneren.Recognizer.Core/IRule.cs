/*
 * Contract for a rule that finds zero or more facts in extracted text.
 */
using System.Collections.Generic;

namespace Talneren.Recognizer.Core
{
    public interface IRule
    {
        IList<Fact> Apply(string text);
    }
}
