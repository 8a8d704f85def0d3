// Stand-in for OpenXmlPowerTools (not served by any registry): only the members parts 001 and 007
// call, doing the work on DocumentFormat.OpenXml and System.Xml.Linq.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace OpenXmlPowerTools
{
    /// <summary>Regex replacement in WordprocessingML paragraphs, across run boundaries.</summary>
    public static class OpenXmlRegex
    {
        private static readonly XName t = W.w + "t";
        private static readonly XName space = XNamespace.Xml + "space";

        /// <summary>
        /// Replaces every match of the regex in the text of each paragraph with the replacement
        /// text (taken literally). A match may run over several runs: the replacement goes where
        /// the match starts, in that run's formatting, and the matched text of the other runs is
        /// removed. When doReplacement is given, only matches it approves are replaced. Returns the
        /// number of replacements.
        /// </summary>
        public static int Replace(IEnumerable<XElement> content, Regex regex, string replacement, Func<XElement, Match, bool> doReplacement)
        {
            int count = 0;
            foreach (XElement paragraph in content.ToList())
            {
                // The paragraph's own text elements, not those of paragraphs nested in it (text boxes).
                List<XElement> texts = paragraph.Descendants(t)
                    .Where(x => x.Ancestors(W.p).First() == paragraph).ToList();
                StringBuilder all = new StringBuilder();
                List<int> starts = new List<int>();
                foreach (XElement text in texts)
                {
                    starts.Add(all.Length);
                    all.Append(text.Value);
                }

                // Last match first, so the positions of the earlier ones stay valid.
                foreach (Match match in regex.Matches(all.ToString()).Cast<Match>().Reverse())
                {
                    if (match.Length == 0 || (doReplacement != null && !doReplacement(paragraph, match)))
                    {
                        continue;
                    }
                    bool first = true;
                    for (int i = 0; i < texts.Count; i++)
                    {
                        string value = texts[i].Value;
                        int from = Math.Max(match.Index - starts[i], 0);
                        int to = Math.Min(match.Index + match.Length - starts[i], value.Length);
                        if (from >= to)
                        {
                            continue;
                        }
                        texts[i].Value = value.Substring(0, from) + (first ? replacement : "") + value.Substring(to);
                        texts[i].SetAttributeValue(space, "preserve");
                        first = false;
                    }
                    count++;
                }
            }
            return count;
        }
    }
}
