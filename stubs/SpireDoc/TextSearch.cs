// Part of the stand-in for Spire.Doc: finding and replacing text over NPOI's XWPF paragraphs,
// where one piece of text is often split across several runs.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;

namespace Spire.Doc
{
    internal static class TextSearch
    {
        // Every paragraph in reading order: the body (table cells too), then headers and footers.
        internal static IEnumerable<XWPFParagraph> Paragraphs(XWPFDocument doc)
        {
            var bodies = new IBody[] { doc }.Concat(doc.HeaderList).Concat(doc.FooterList);
            return bodies.SelectMany(ParagraphsOf);
        }

        private static IEnumerable<XWPFParagraph> ParagraphsOf(IBody body)
        {
            foreach (var element in body.BodyElements)
            {
                if (element is XWPFParagraph paragraph)
                {
                    yield return paragraph;
                }
                else if (element is XWPFTable table)
                {
                    foreach (var row in table.Rows)
                        foreach (var cell in row.GetTableCells())
                            foreach (var inner in ParagraphsOf(cell))
                                yield return inner;
                }
            }
        }

        // A whole word may not run on into letters or digits at an end that is itself a letter or digit.
        internal static Regex Pattern(string find, bool caseSensitive, bool wholeWord)
        {
            string pattern = Regex.Escape(find);
            if (wholeWord)
            {
                if (IsWordChar(find[0])) pattern = @"(?<!\w)" + pattern;
                if (IsWordChar(find[find.Length - 1])) pattern += @"(?!\w)";
            }
            var options = RegexOptions.CultureInvariant | (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            return new Regex(pattern, options);
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        // The w:t pieces of the paragraph's runs in order; joined, they are its text.
        internal static List<KeyValuePair<XWPFRun, CT_Text>> Pieces(XWPFParagraph paragraph)
        {
            return paragraph.Runs
                .SelectMany(run => run.GetCTR().GetTList().Select(t => new KeyValuePair<XWPFRun, CT_Text>(run, t)))
                .ToList();
        }

        internal static string TextOf(List<KeyValuePair<XWPFRun, CT_Text>> pieces)
        {
            return string.Concat(pieces.Select(p => p.Value.Value));
        }

        internal static int Replace(XWPFParagraph paragraph, Regex pattern, string replacement)
        {
            var pieces = Pieces(paragraph);
            int count = 0, from = 0;
            Match match;
            while ((match = pattern.Match(TextOf(pieces), from)).Success)
            {
                Splice(pieces, match.Index, match.Length, replacement);
                from = match.Index + replacement.Length;
                count++;
            }
            return count;
        }

        // Replaces the characters [start, start + length) of the joined text. The replacement goes
        // into the piece where the range begins; the rest of the range is cut from the pieces after
        // it, so each run keeps its own formatting. Returns the run the replacement went into.
        internal static XWPFRun Splice(List<KeyValuePair<XWPFRun, CT_Text>> pieces, int start, int length, string replacement)
        {
            XWPFRun first = null;
            int end = start + length, offset = 0;
            foreach (var piece in pieces)
            {
                string value = piece.Value.Value ?? "";
                int from = offset, to = offset + value.Length;
                offset = to;
                if (to <= start || from == to) continue;
                if (from >= end) break;
                int lo = System.Math.Max(from, start) - from, hi = System.Math.Min(to, end) - from;
                string middle = first == null ? replacement : "";
                if (first == null) first = piece.Key;
                piece.Value.Value = value.Substring(0, lo) + middle + value.Substring(hi);
                piece.Value.space = "preserve";
            }
            return first;
        }
    }
}
