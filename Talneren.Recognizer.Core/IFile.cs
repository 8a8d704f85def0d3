/*
 * Describes an input file by its content stream and a name whose extension chooses the extractor.
 */
using System.IO;

namespace Talneren.Recognizer.Core
{
    public interface IFile
    {
        Stream Stream { get; }
        string Name { get; }
    }
}
