/*
 * Turns a file into facts in two steps. The file's extension picks a text extractor from the
 * injected map, and the extracted text goes to the text processor. An extension with no matching
 * extractor gives empty text, and the processor turns empty text into no facts.
 */
using System.Collections.Generic;
using System.IO;

namespace Talneren.Recognizer.Core
{
    public class InfoExtractor : IInfoExtractor
    {
        private readonly IDictionary<string, ITextExtractor> _extractors;
        private readonly ITextProcessor _textProcessor;

        public InfoExtractor(IDictionary<string, ITextExtractor> extractors, ITextProcessor textProcessor)
        {
            _extractors = extractors;
            _textProcessor = textProcessor;
        }

        public IDictionary<string, object> GetInfo(IFile file)
        {
            var text = ExtractText(file);
            return _textProcessor.GetFacts(text);
        }

        private string ExtractText(IFile file)
        {
            var extension = Path.GetExtension(file.Name);
            if (extension != null)
            {
                // Map keys must be lowercase and include the leading dot, as in ".docx".
                extension = extension.ToLower();
                if (_extractors.TryGetValue(extension, out var extractor))
                {
                    return extractor.GetText(file);
                }
            }

            return "";
        }
    }
}
