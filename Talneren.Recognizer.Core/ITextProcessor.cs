/*
 * Contract for turning plain text into a dictionary of facts keyed by name.
 */
using System.Collections.Generic;

namespace Talneren.Recognizer.Core
{
    public interface ITextProcessor
    {
        IDictionary<string, object> GetFacts(string text);
    }
}
