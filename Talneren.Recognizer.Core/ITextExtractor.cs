/*
 * Contract for pulling plain text out of a file's content.
 */
namespace Talneren.Recognizer.Core
{
    public interface ITextExtractor
    {
        string GetText(IFile file);
    }
}
