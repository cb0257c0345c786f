// Stand-in for Aspose.Words' Document, License, SaveFormat, Section/Body/Paragraph and DocumentBuilder, as
// the Data Manager's reports call them. A document here is plain UTF-8 text: a line "<<Section>>" starts a
// new section, a line starting with "|" is a table row (cells between "|"), each other line a paragraph,
// merge fields are written "<<Name>>", "<<Image:Name>>", "<<TableStart:Name>>" and "<<TableEnd:Name>>".
// Save writes the merged document back in the same plain form (images as "[image WxH]").
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Words.MailMerging;
using Aspose.Words.Tables;

namespace Aspose.Words
{
    public enum SaveFormat { Doc }

    /// <summary>Stands in for the library's licence: there is no licensed library here, nothing is unlocked.</summary>
    public class License
    {
        /// <summary>
        /// The body is empty in this stub, so no licence file is read and nothing fails.
        /// Aspose.Words' SetLicense loads the named licence and throws when it cannot find it.
        /// </summary>
        public void SetLicense(string licenseName) { }
    }

    public class Document
    {
        internal const string SectionMark = "<<Section>>";

        public List<Section> Sections { get; } = new List<Section>();
        public MailMerge MailMerge { get; }

        public Document(Stream stream)
        {
            MailMerge = new MailMerge(this);
            Section section = new Section(this);
            Sections.Add(section);
            Table table = null;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim() == SectionMark)
                    {
                        section = new Section(this);
                        Sections.Add(section);
                        table = null;
                    }
                    else if (line.StartsWith("|"))
                    {
                        if (table == null)
                        {
                            table = new Table();
                            section.Body.Blocks.Add(table);
                        }
                        table.Rows.Add(new Row(this, line.Trim().Trim('|').Split('|').Select(c => c.Trim())));
                    }
                    else
                    {
                        table = null;
                        section.Body.Blocks.Add(new Paragraph(this, line));
                    }
                }
            }
        }

        /// <summary>
        /// The format argument is ignored: this stub writes plain UTF-8 text, while Aspose.Words
        /// writes a Word binary document for SaveFormat.Doc.
        /// </summary>
        public void Save(string fileName, SaveFormat format)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < Sections.Count; i++)
            {
                if (i > 0)
                    text.AppendLine(SectionMark);
                foreach (object block in Sections[i].Body.Blocks)
                {
                    if (block is Table table)
                        foreach (Row row in table.Rows)
                            text.AppendLine("| " + string.Join(" | ", row.Cells.Select(c => string.Join(" ", c.Paragraphs.Select(p => p.Text)))) + " |");
                    else
                        text.AppendLine(((Paragraph)block).Text);
                }
            }
            File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
        }

        /// <summary>All paragraphs in document order, those in table cells included.</summary>
        internal IEnumerable<Paragraph> Paragraphs()
        {
            foreach (Section section in Sections)
                foreach (object block in section.Body.Blocks)
                {
                    if (block is Table table)
                    {
                        foreach (Row row in table.Rows)
                            foreach (Cell cell in row.Cells)
                                foreach (Paragraph paragraph in cell.Paragraphs)
                                    yield return paragraph;
                    }
                    else
                        yield return (Paragraph)block;
                }
        }
    }

    public class Section
    {
        private readonly Document m_document;

        internal Section(Document document)
        {
            m_document = document;
            Body = new Body();
        }

        public Body Body { get; }

        public void Remove()
        {
            m_document.Sections.Remove(this);
        }
    }

    public class Body
    {
        /// <summary>Paragraphs and tables, in order.</summary>
        internal List<object> Blocks { get; } = new List<object>();

        public List<Table> Tables
        {
            // Returns a new list on each call, so adding to it or removing from it leaves the body
            // unchanged. In Aspose.Words, Tables is a live collection of the body's tables.
            get { return Blocks.OfType<Table>().ToList(); }
        }
    }

    public class Paragraph
    {
        public Paragraph(Document doc) : this(doc, string.Empty) { }

        internal Paragraph(Document doc, string text)
        {
            Text = text;
        }

        internal string Text { get; set; }
    }

    public class Font
    {
        public bool Bold { get; set; }
    }

    public class DocumentBuilder
    {
        private Paragraph m_paragraph;
        private int m_position;

        public DocumentBuilder(Document doc)
        {
            Document = doc;
            Font = new Font();
            m_paragraph = doc.Paragraphs().LastOrDefault();
            m_position = m_paragraph?.Text.Length ?? 0;
        }

        public Document Document { get; }
        public Font Font { get; }

        /// <summary>Moves to the merge field of that name and removes the field; false when there is none.</summary>
        public bool MoveToMergeField(string fieldName)
        {
            string field = "<<" + fieldName + ">>";
            foreach (Paragraph paragraph in Document.Paragraphs())
            {
                int index = paragraph.Text.IndexOf(field, StringComparison.Ordinal);
                if (index >= 0)
                {
                    paragraph.Text = paragraph.Text.Remove(index, field.Length);
                    m_paragraph = paragraph;
                    m_position = index;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Font is ignored here and the text carries no formatting, unlike Aspose.Words, which
        /// applies the builder's Font, Bold included, to what it writes.
        /// </summary>
        public void Write(string text)
        {
            if (m_paragraph == null)
                return;
            m_paragraph.Text = m_paragraph.Text.Insert(m_position, text);
            m_position += text.Length;
        }

        public void InsertImage(Image image)
        {
            InsertImage(image, image.Width, image.Height);
        }

        public void InsertImage(Image image, double width, double height)
        {
            Write(ImageText(width, height));
        }

        /// <summary>Ends the current paragraph at the cursor; what followed it goes on in a new one.</summary>
        public void InsertParagraph()
        {
            if (m_paragraph == null)
                return;
            foreach (Section section in Document.Sections)
            {
                int index = section.Body.Blocks.IndexOf(m_paragraph);
                if (index < 0)
                    continue;
                Paragraph next = new Paragraph(Document, m_paragraph.Text.Substring(m_position));
                m_paragraph.Text = m_paragraph.Text.Substring(0, m_position);
                section.Body.Blocks.Insert(index + 1, next);
                m_paragraph = next;
                m_position = 0;
                return;
            }
        }

        internal static string ImageText(double width, double height)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "[image {0:0}x{1:0}]", width, height);
        }
    }
}

namespace Aspose.Words.Tables
{
    public class Table
    {
        public List<Row> Rows { get; } = new List<Row>();
    }

    public class Row
    {
        internal Row(Document doc, IEnumerable<string> cells)
        {
            Cells = cells.Select(text => new Cell(doc, text)).ToList();
        }

        public List<Cell> Cells { get; }
    }

    public class Cell
    {
        internal Cell(Document doc, string text)
        {
            Paragraphs.Add(new Paragraph(doc, text));
        }

        public List<Paragraph> Paragraphs { get; } = new List<Paragraph>();
    }
}
