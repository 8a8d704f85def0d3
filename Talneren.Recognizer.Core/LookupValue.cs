/*
 * Pairs a GUID identifier with a name that the rules look for in text.
 */
using System;

namespace Talneren.Recognizer.Core
{
    public class LookupValue
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
