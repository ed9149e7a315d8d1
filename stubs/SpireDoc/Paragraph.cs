// Stand-in for Spire.Doc's paragraphs, found text, text ranges and their formatting
// (namespaces Spire.Doc.Documents, Spire.Doc.Fields, Spire.Doc.Formatting), which no registry serves.
// Only the members Dialog/WindowBaoCaoChiTietVM.cs calls, over NPOI's XWPF paragraphs and runs.
using System;
using NPOI.XWPF.UserModel;
using Spire.Doc.Fields;
using Spire.Doc.Formatting;

namespace Spire.Doc.Documents
{
    public class Paragraph : DocumentObject
    {
        private readonly XWPFParagraph paragraph;

        internal Paragraph(XWPFParagraph paragraph)
        {
            this.paragraph = paragraph;
        }

        internal override IBodyElement Element
        {
            get { return paragraph; }
        }

        // The document body or table cell that holds the paragraph.
        public Body OwnerTextBody
        {
            get { return new Body(paragraph.Body); }
        }

        public ParagraphFormat Format
        {
            get { return new ParagraphFormat(paragraph); }
        }

        // Adds a run holding the text at the end of the paragraph.
        public TextRange AppendText(string text)
        {
            var run = paragraph.CreateRun();
            run.SetText(text ?? "");
            return new TextRange(run, this);
        }
    }

    // Text that Document.FindString found: where it starts in its paragraph, and how long it is.
    public class TextSelection
    {
        private readonly XWPFParagraph paragraph;
        private readonly int start;
        private readonly int length;

        internal TextSelection(XWPFParagraph paragraph, int start, int length)
        {
            this.paragraph = paragraph;
            this.start = start;
            this.length = length;
        }

        // Gathers the found text, which may be split across runs, into the run where it begins,
        // and returns that run.
        public TextRange GetAsOneRange()
        {
            var pieces = TextSearch.Pieces(paragraph);
            string found = TextSearch.TextOf(pieces).Substring(start, length);
            var run = TextSearch.Splice(pieces, start, length, found);
            return new TextRange(run, new Paragraph(paragraph));
        }
    }
}

namespace Spire.Doc.Fields
{
    using Spire.Doc.Documents;

    // One run of text.
    public class TextRange
    {
        private readonly XWPFRun run;

        internal TextRange(XWPFRun run, Paragraph owner)
        {
            this.run = run;
            OwnerParagraph = owner;
        }

        public Paragraph OwnerParagraph { get; }

        public CharacterFormat CharacterFormat
        {
            get { return new CharacterFormat(run); }
        }
    }
}

namespace Spire.Doc.Formatting
{
    // Spacing is in points; the file keeps twentieths of a point.
    public class ParagraphFormat
    {
        private readonly XWPFParagraph paragraph;

        internal ParagraphFormat(XWPFParagraph paragraph)
        {
            this.paragraph = paragraph;
        }

        public float BeforeSpacing
        {
            get { return Math.Max(paragraph.SpacingBefore, 0) / 20f; }
            set { paragraph.SpacingBefore = (int)Math.Round(value * 20); }
        }

        public float AfterSpacing
        {
            get { return Math.Max(paragraph.SpacingAfter, 0) / 20f; }
            set { paragraph.SpacingAfter = (int)Math.Round(value * 20); }
        }
    }

    public class CharacterFormat
    {
        private readonly XWPFRun run;

        internal CharacterFormat(XWPFRun run)
        {
            this.run = run;
        }

        // Set for every script (ASCII, high ANSI, complex, East Asian), so Vietnamese text gets it too.
        public string FontName
        {
            get { return run.GetFontFamily(FontCharRange.None); }
            set { run.SetFontFamily(value, FontCharRange.None); }
        }

        public bool Bold
        {
            get { return run.IsBold; }
            set { run.IsBold = value; }
        }

        // In points.
        public float FontSize
        {
            get { return (float)run.FontSize; }
            set { run.FontSize = value; }
        }
    }
}
