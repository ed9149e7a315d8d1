// Stand-in for Spire.Doc's document model (namespace Spire.Doc), which no registry serves.
// Only the members Dialog/WindowBaoCaoChiTietVM.cs calls; NPOI's XWPF reads, edits and writes the .docx.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;
using Spire.Doc.Documents;

namespace Spire.Doc
{
    public enum FileFormat
    {
        Docx
    }

    public class Document
    {
        private XWPFDocument doc = new XWPFDocument();

        public void LoadFromStream(Stream stream, FileFormat fileFormat)
        {
            // Docx is the only format there is here. The bytes are copied first, so the caller may
            // close its stream as soon as this returns.
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            doc = new XWPFDocument(copy);
        }

        // A deep copy: the document is written out and read back in.
        public Document Clone()
        {
            return new Document { doc = new XWPFDocument(new MemoryStream(ToBytes())) };
        }

        // Always written as .docx, whatever the file name says.
        public void SaveToFile(string fileName)
        {
            File.WriteAllBytes(fileName, ToBytes());
        }

        // XWPF knows no section objects, so the whole body is the one section.
        public IReadOnlyList<Section> Sections
        {
            get { return new[] { new Section(doc) }; }
        }

        // Replaces every match in the body, table cells, headers and footers, also where the text
        // is split across runs; returns how many were replaced.
        public int Replace(string matchString, string newValue, bool caseSensitive, bool wholeWord)
        {
            if (string.IsNullOrEmpty(matchString)) return 0;
            var pattern = TextSearch.Pattern(matchString, caseSensitive, wholeWord);
            return TextSearch.Paragraphs(doc).Sum(p => TextSearch.Replace(p, pattern, newValue ?? ""));
        }

        // The first match in reading order, or null when there is none.
        public TextSelection FindString(string matchString, bool caseSensitive, bool wholeWord)
        {
            if (string.IsNullOrEmpty(matchString)) return null;
            var pattern = TextSearch.Pattern(matchString, caseSensitive, wholeWord);
            foreach (var paragraph in TextSearch.Paragraphs(doc))
            {
                var match = pattern.Match(TextSearch.TextOf(TextSearch.Pieces(paragraph)));
                if (match.Success) return new TextSelection(paragraph, match.Index, match.Length);
            }
            return null;
        }

        private byte[] ToBytes()
        {
            using (var memory = new MemoryStream())
            {
                doc.Write(memory);
                return memory.ToArray();
            }
        }
    }

    public class Section
    {
        private readonly XWPFDocument doc;

        internal Section(XWPFDocument doc)
        {
            this.doc = doc;
        }

        // The new table goes at the end of the body, one row of one cell until ResetCells.
        public Table AddTable(bool showBorder)
        {
            var table = doc.CreateTable();
            var type = showBorder ? XWPFTable.XWPFBorderType.SINGLE : XWPFTable.XWPFBorderType.NONE;
            table.SetTopBorder(type, 4, 0, "auto");
            table.SetBottomBorder(type, 4, 0, "auto");
            table.SetLeftBorder(type, 4, 0, "auto");
            table.SetRightBorder(type, 4, 0, "auto");
            table.SetInsideHBorder(type, 4, 0, "auto");
            table.SetInsideVBorder(type, 4, 0, "auto");
            return new Table(table);
        }
    }

    // A paragraph or a table: what a body holds.
    public abstract class DocumentObject
    {
        internal abstract IBodyElement Element { get; }
    }

    public class Body
    {
        private readonly IBody body;

        internal Body(IBody body)
        {
            this.body = body;
        }

        public DocumentObjectCollection ChildObjects
        {
            get { return new DocumentObjectCollection(body); }
        }
    }

    // The paragraphs and tables of the document body or of a table cell.
    public class DocumentObjectCollection
    {
        private readonly IBody body;

        internal DocumentObjectCollection(IBody body)
        {
            this.body = body;
        }

        public int IndexOf(DocumentObject entity)
        {
            return body.BodyElements.IndexOf(entity.Element);
        }

        public void Remove(DocumentObject entity)
        {
            int index = IndexOf(entity);
            if (index < 0) return;
            if (body is XWPFDocument doc)
                doc.RemoveBodyElement(index);
            else if (body is XWPFTableCell cell && entity.Element is XWPFParagraph paragraph)
                cell.RemoveParagraph(cell.Paragraphs.IndexOf(paragraph));
            else
                throw new NotSupportedException("Only the document body and table cells' paragraphs can be removed from.");
        }

        // Puts a table at the index; one that sits in the document body already (as Section.AddTable
        // leaves it) is moved from there.
        public void Insert(int index, DocumentObject entity)
        {
            var table = entity as Table ?? throw new NotSupportedException("Only a table can be inserted.");
            XWPFTable xwpf = table.XwpfTable;
            var home = xwpf.Body as XWPFDocument;
            int at = home == null ? -1 : home.BodyElements.IndexOf(xwpf);
            if (at >= 0)
            {
                home.RemoveBodyElement(at);
                if (home == body && at < index) index--;
            }

            // Into the XML first, before the element now at the index (or at the end), then into
            // XWPF's own lists.
            CT_Tbl ct = xwpf.GetCTTbl();
            if (body is XWPFDocument doc)
            {
                int pos = ItemPosition(doc.Document.body.Items, index);
                doc.Document.body.Items.Insert(pos, ct);
                doc.Document.body.ItemsElementName.Insert(pos, DocumentBodyItemChoiceType.tbl);
                doc.InsertTable(index, xwpf);
            }
            else if (body is XWPFTableCell cell)
            {
                int pos = ItemPosition(cell.GetCTTc().Items, index);
                cell.GetCTTc().Items.Insert(pos, ct);
                cell.GetCTTc().ItemsElementName.Insert(pos, ItemsChoiceTableCellType.tbl);
                cell.InsertTable(index, xwpf);
                // A cell must end with a paragraph.
                if (cell.BodyElements.Last() == xwpf) cell.AddParagraph();
            }
            else
            {
                throw new NotSupportedException("Tables can only be inserted into the document body or a table cell.");
            }
        }

        private int ItemPosition(System.Collections.ArrayList items, int index)
        {
            for (int i = index; i < body.BodyElements.Count; i++)
            {
                object ct = body.BodyElements[i] is XWPFParagraph p ? (object)p.GetCTP()
                          : body.BodyElements[i] is XWPFTable t ? t.GetCTTbl() : null;
                int pos = ct == null ? -1 : items.IndexOf(ct);
                if (pos >= 0) return pos;
            }
            return items.Count;
        }
    }

    public class Table : DocumentObject
    {
        private readonly List<TableRow> rows;

        internal Table(XWPFTable table)
        {
            XwpfTable = table;
            rows = table.Rows.Select(r => new TableRow(r, false)).ToList();
        }

        internal XWPFTable XwpfTable { get; }

        internal override IBodyElement Element
        {
            get { return XwpfTable; }
        }

        public IReadOnlyList<TableRow> Rows
        {
            get { return rows; }
        }

        // Drops every row and builds rowsNum rows of columnsNum empty cells, the columns sharing
        // the page's text width.
        public void ResetCells(int rowsNum, int columnsNum)
        {
            while (XwpfTable.NumberOfRows > 0) XwpfTable.RemoveRow(0);
            rows.Clear();

            var grid = new CT_TblGrid();
            ulong width = (ulong)(TextWidth() / Math.Max(columnsNum, 1));
            for (int c = 0; c < columnsNum; c++)
            {
                var column = grid.AddNewGridCol();
                column.w = width;
                column.wSpecified = true;
            }
            XwpfTable.GetCTTbl().tblGrid = grid;

            for (int r = 0; r < rowsNum; r++)
            {
                var row = XwpfTable.InsertNewTableRow(r);
                for (int c = 0; c < columnsNum; c++) row.CreateCell();
                rows.Add(new TableRow(row, true));
            }
        }

        // Page width less the side margins, in twentieths of a point; 9000 (about 16 cm) where the
        // document does not say.
        private long TextWidth()
        {
            var section = XwpfTable.Body.GetXWPFDocument().Document.body.sectPr;
            if (section?.pgSz == null || section.pgMar == null) return 9000;
            long width = (long)section.pgSz.w - (long)section.pgMar.left - (long)section.pgMar.right;
            return width > 0 ? width : 9000;
        }
    }

    public class TableRow
    {
        private readonly XWPFTableRow row;
        private readonly List<TableCell> cells;

        internal TableRow(XWPFTableRow row, bool fresh)
        {
            this.row = row;
            cells = row.GetTableCells().Select(c => new TableCell(c, fresh)).ToList();
        }

        public IReadOnlyList<TableCell> Cells
        {
            get { return cells; }
        }

        // In points; the file keeps twentieths of a point.
        public float Height
        {
            get { return row.Height / 20f; }
            set { row.Height = (int)Math.Round(value * 20); }
        }
    }

    public class TableCell
    {
        private readonly XWPFTableCell cell;
        private bool blankUnused;

        // A cell must hold a paragraph, so a new cell comes with a blank one, which the first
        // AddParagraph hands out instead of adding a second.
        internal TableCell(XWPFTableCell cell, bool fresh)
        {
            this.cell = cell;
            blankUnused = fresh;
        }

        public Paragraph AddParagraph()
        {
            if (blankUnused)
            {
                blankUnused = false;
                return new Paragraph(cell.Paragraphs[0]);
            }
            return new Paragraph(cell.AddParagraph());
        }
    }
}
