/*
 * Contract for building a number string for an entity from ordered part settings.
 */
using System.Collections.Generic;
using Talneren.Numerator.Core.Settings;

namespace Talneren.Numerator.Core
{
    public interface INumerator
    {
        string GetNumber(IEntity entity, IList<NumberPart> settings);
    }
}
