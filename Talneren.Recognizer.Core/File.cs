/*
 * Wraps a file name and its content stream as the input handed to the extractors.
 */
using System.IO;

namespace Talneren.Recognizer.Core
{
    public class File : IFile
    {
        public File(string name, Stream stream)
        {
            Name = name;
            Stream = stream;
        }

        public Stream Stream { get; }

        public string Name { get; }
    }
}
