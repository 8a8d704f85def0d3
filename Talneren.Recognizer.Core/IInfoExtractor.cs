/*
 * Contract for turning a file into a dictionary of named facts.
 */
using System.Collections.Generic;

namespace Talneren.Recognizer.Core
{
    public interface IInfoExtractor
    {
        IDictionary<string, object> GetInfo(IFile file);
    }
}
