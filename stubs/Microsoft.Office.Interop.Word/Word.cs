// Stand-in for Microsoft Word and its interop assembly, which this machine does not have.
// It holds only the members that WordInterop calls, and works on the .docx itself through
// DocumentFormat.OpenXml: the tables are the body's top-level tables, numbered from 1.
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveOptions
    {
        /// <summary>
        /// Only wdDoNotSaveChanges is defined here; Word's enum also has values for saving changes
        /// and for prompting.
        /// </summary>
        wdDoNotSaveChanges
    }

    public class Application
    {
        /// <summary>
        /// Setting Visible has no effect in this stub, unlike Word, where true shows the
        /// application window.
        /// </summary>
        public bool Visible { get; set; }
        public Documents Documents { get; } = new Documents();

        /// <summary>
        /// Closes every open document without saving, as Close does here; Word's Quit takes an
        /// optional SaveChanges argument.
        /// </summary>
        public void Quit()
        {
            Documents.CloseAll();
        }
    }

    public class Documents
    {
        private readonly System.Collections.Generic.List<Document> m_pDocs = new System.Collections.Generic.List<Document>();

        /// <summary>
        /// Only the file name is taken, and the file is always opened for writing, whereas Word's
        /// Open has many optional arguments, among them ReadOnly.
        /// </summary>
        public Document Open(object FileName)
        {
            Document d = new Document(WordprocessingDocument.Open((string)FileName, true, new OpenSettings { AutoSave = false }), this);
            m_pDocs.Add(d);
            return d;
        }

        internal void Remove(Document d)
        {
            m_pDocs.Remove(d);
        }

        internal void CloseAll()
        {
            foreach (Document d in m_pDocs.ToList())
                d.Close();
        }
    }

    public class Document
    {
        private readonly WordprocessingDocument m_doc;
        private readonly Documents m_owner;

        internal Document(WordprocessingDocument doc, Documents owner)
        {
            m_doc = doc;
            m_owner = owner;
        }

        public Tables Tables
        {
            get { return new Tables(m_doc.MainDocumentPart); }
        }

        public void Save()
        {
            m_doc.Save();
        }

        // Unsaved changes are dropped, whatever SaveChanges says: Save writes the file.
        public void Close(object SaveChanges = null)
        {
            m_doc.Dispose();
            m_owner.Remove(this);
        }
    }

    public class Tables
    {
        private readonly MainDocumentPart m_main;

        internal Tables(MainDocumentPart main)
        {
            m_main = main;
        }

        public int Count
        {
            get { return m_main.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().Count(); }
        }

        public Table this[int Index]
        {
            get { return new Table(m_main.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().ElementAt(Index - 1)); }
        }
    }

    public class Table
    {
        private readonly DocumentFormat.OpenXml.Wordprocessing.Table m_table;

        internal Table(DocumentFormat.OpenXml.Wordprocessing.Table table)
        {
            m_table = table;
        }

        public Rows Rows
        {
            get { return new Rows(m_table); }
        }

        public Range Range
        {
            get { return new Range(m_table); }
        }

        public Cell Cell(int Row, int Column)
        {
            return Rows[Row].Cells[Column];
        }

        public void Delete()
        {
            m_table.Remove();
        }
    }

    public class Rows
    {
        private readonly DocumentFormat.OpenXml.Wordprocessing.Table m_table;

        internal Rows(DocumentFormat.OpenXml.Wordprocessing.Table table)
        {
            m_table = table;
        }

        public int Count
        {
            get { return m_table.Elements<TableRow>().Count(); }
        }

        public Row this[int Index]
        {
            get { return new Row(m_table.Elements<TableRow>().ElementAt(Index - 1)); }
        }

        // The new row is a copy of the last one with its texts emptied.
        public Row Add()
        {
            TableRow tr = (TableRow)m_table.Elements<TableRow>().Last().CloneNode(true);
            foreach (Text t in tr.Descendants<Text>())
                t.Text = "";
            m_table.AppendChild(tr);
            return new Row(tr);
        }
    }

    public class Row
    {
        private readonly TableRow m_row;

        internal Row(TableRow row)
        {
            m_row = row;
        }

        public Cells Cells
        {
            get { return new Cells(m_row); }
        }
    }

    public class Cells
    {
        private readonly TableRow m_row;

        internal Cells(TableRow row)
        {
            m_row = row;
        }

        public int Count
        {
            get { return m_row.Elements<TableCell>().Count(); }
        }

        public Cell this[int Index]
        {
            get { return new Cell(m_row.Elements<TableCell>().ElementAt(Index - 1)); }
        }
    }

    public class Cell
    {
        private readonly TableCell m_cell;

        internal Cell(TableCell cell)
        {
            m_cell = cell;
        }

        public Range Range
        {
            get { return new Range(m_cell); }
        }
    }

    /// <summary>
    /// The range of a cell, whose Text is read and written, or of a table, over which a file is
    /// inserted.
    /// </summary>
    public class Range
    {
        private readonly OpenXmlElement m_el;

        internal Range(OpenXmlElement el)
        {
            m_el = el;
        }

        // As in Word, a cell's text ends with the end-of-cell marks "\r\a".
        public string Text
        {
            get { return string.Join("\r", m_el.Elements<Paragraph>().Select(p => p.InnerText)) + "\r\a"; }
            set
            {
                Paragraph p0 = m_el.Elements<Paragraph>().FirstOrDefault();
                Run r0 = p0 == null ? null : p0.Descendants<Run>().FirstOrDefault();
                Paragraph p = new Paragraph();
                if (p0 != null && p0.ParagraphProperties != null)
                    p.AppendChild(p0.ParagraphProperties.CloneNode(true));
                Run r = p.AppendChild(new Run());
                if (r0 != null && r0.RunProperties != null)
                    r.AppendChild(r0.RunProperties.CloneNode(true));
                r.AppendChild(new Text(value ?? "") { Space = SpaceProcessingModeValues.Preserve });
                foreach (Paragraph old in m_el.Elements<Paragraph>().ToList())
                    old.Remove();
                m_el.AppendChild(p);
            }
        }

        // The file, HTML here, replaces the range as an altChunk: Word imports it on opening.
        public void InsertFile(string FileName)
        {
            MainDocumentPart main = m_el.Ancestors<DocumentFormat.OpenXml.Wordprocessing.Document>().First().MainDocumentPart;
            AlternativeFormatImportPart part = main.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Html);
            using (FileStream fs = File.OpenRead(FileName))
                part.FeedData(fs);
            m_el.InsertBeforeSelf(new AltChunk { Id = main.GetIdOfPart(part) });
            m_el.Remove();
        }
    }
}
