/*
 * Resolves a presentation's slides, in the order its slide id list gives, by mapping each id's
 * relationship id to its part; single-slide lookup reuses that list.
 */
namespace Quatemex.OpenXml
{
    using System.Collections.Generic;
    using System.Linq;

    using DocumentFormat.OpenXml.Packaging;

    /// <summary>
    /// The powerpoint extensions.
    /// </summary>
    public static class PowerpointExtensions
    {
        /// <summary>
        /// The get slides.
        /// </summary>
        /// <param name="presentation">
        /// The presentation.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        public static List<SlidePart> GetSlides(this PresentationDocument presentation)
        {
            var presentationPart = presentation.PresentationPart;
            // The cast to SlidePart throws if any listed id resolves to a different part type.
            return presentationPart.Presentation.SlideIdList.ChildElements.Cast<DocumentFormat.OpenXml.Presentation.SlideId>()
                .Select(x => presentationPart?.GetPartById(x.RelationshipId)).Cast<SlidePart>().ToList();
        }

        public static SlidePart GetSlide(this PresentationDocument presentation, int slideNumber)
        {
            // The number is one-based, so 1 gives the first slide; 0 or a number past the count
            // makes ElementAt throw.
            return presentation.GetSlides().ElementAt(slideNumber - 1);
        }
    }
}
