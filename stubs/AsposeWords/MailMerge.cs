// Stand-in for Aspose.Words' mail merge (MailMerge, MergeImageFieldEventArgs/Handler) as the Data Manager's
// reports call it, on the plain-text documents of Document.cs: Execute fills "<<Name>>" fields outside regions,
// ExecuteWithRegions repeats each "<<TableStart:T>>".."<<TableEnd:T>>" region once per row of the DataSet's
// table T (paragraphs, or table rows when the marks stand in a table), filling the row's columns and asking
// MergeImageField for "<<Image:Name>>" fields; DeleteFields removes the fields left.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Words.Reporting;
using Aspose.Words.Tables;

namespace Aspose.Words.MailMerging
{
    public class MailMerge
    {
        private readonly Document m_document;

        internal MailMerge(Document document)
        {
            m_document = document;
        }

        public event MergeImageFieldEventHandler MergeImageField;

        /// <summary>Fills the fields outside the regions; a region's fields are its rows' to fill.</summary>
        public void Execute(string[] fieldNames, object[] values)
        {
            bool inRegion = false;
            foreach (Paragraph paragraph in m_document.Paragraphs())
            {
                inRegion |= paragraph.Text.Contains("<<TableStart:");
                if (!inRegion)
                    for (int i = 0; i < fieldNames.Length; i++)
                        paragraph.Text = paragraph.Text.Replace("<<" + fieldNames[i] + ">>", Convert.ToString(values[i]));
                inRegion &= !paragraph.Text.Contains("<<TableEnd:");
            }
        }

        public void ExecuteWithRegions(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
                foreach (Section section in m_document.Sections)
                {
                    while (DoMergeRegion(section.Body.Blocks, table)) { }
                    foreach (Table wordTable in section.Body.Tables)
                        while (DoMergeRegion(wordTable.Rows, table)) { }
                }
        }

        public void DeleteFields()
        {
            foreach (Paragraph paragraph in m_document.Paragraphs())
                paragraph.Text = Regex.Replace(paragraph.Text, "<<[^<>]*>>", string.Empty);
        }

        /// <summary>Repeats the region of that table found in items (paragraphs/tables or table rows).</summary>
        private bool DoMergeRegion(IList items, DataTable table)
        {
            string start = "<<TableStart:" + table.TableName + ">>";
            string end = "<<TableEnd:" + table.TableName + ">>";
            int first = DoIndexOf(items, start, 0);
            int last = first < 0 ? -1 : DoIndexOf(items, end, first);
            if (last < 0)
                return false;

            List<object> region = items.Cast<object>().Skip(first).Take(last - first + 1).ToList();
            for (int i = last; i >= first; i--)
                items.RemoveAt(i);

            int insertAt = first;
            for (int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
                foreach (object item in region)
                {
                    object copy = DoCopy(item);
                    foreach (Paragraph paragraph in DoParagraphs(copy))
                        DoMergeRow(paragraph, table, rowIndex, start, end);
                    items.Insert(insertAt++, copy);
                }
            return true;
        }

        private void DoMergeRow(Paragraph paragraph, DataTable table, int rowIndex, string start, string end)
        {
            string text = paragraph.Text.Replace(start, string.Empty).Replace(end, string.Empty);
            foreach (DataColumn column in table.Columns)
                text = text.Replace("<<" + column.ColumnName + ">>", Convert.ToString(table.Rows[rowIndex][column]));
            paragraph.Text = Regex.Replace(text, "<<Image:([^<>]*)>>", match =>
            {
                MergeImageFieldEventArgs args = new MergeImageFieldEventArgs(match.Groups[1].Value, rowIndex);
                // This stub raises the event only from ExecuteWithRegions, so Execute leaves image
                // fields as text. Aspose.Words raises MergeImageField during Execute too.
                MergeImageField?.Invoke(this, args);
                return args.Image == null ? string.Empty : DocumentBuilder.ImageText(args.Image.Width, args.Image.Height);
            });
        }

        private static int DoIndexOf(IList items, string mark, int from)
        {
            // A mark standing in a table is found among that table's rows, not as the whole table.
            for (int i = from; i < items.Count; i++)
                if (!(items[i] is Table) && DoParagraphs(items[i]).Any(p => p.Text.Contains(mark)))
                    return i;
            return -1;
        }

        private static IEnumerable<Paragraph> DoParagraphs(object item)
        {
            if (item is Paragraph paragraph)
                return new[] { paragraph };
            if (item is Row row)
                return row.Cells.SelectMany(c => c.Paragraphs);
            return ((Table)item).Rows.SelectMany(r => r.Cells).SelectMany(c => c.Paragraphs);
        }

        private object DoCopy(object item)
        {
            if (item is Paragraph paragraph)
                return new Paragraph(m_document, paragraph.Text);
            if (item is Row row)
                return DoCopyRow(row);
            Table table = new Table();
            table.Rows.AddRange(((Table)item).Rows.Select(DoCopyRow));
            return table;
        }

        private Row DoCopyRow(Row row)
        {
            return new Row(m_document, row.Cells.Select(c => string.Join(" ", c.Paragraphs.Select(p => p.Text))));
        }
    }
}

namespace Aspose.Words.Reporting
{
    public delegate void MergeImageFieldEventHandler(object sender, MergeImageFieldEventArgs e);

    public class MergeImageFieldEventArgs : EventArgs
    {
        internal MergeImageFieldEventArgs(string fieldName, int recordIndex)
        {
            FieldName = fieldName;
            RecordIndex = recordIndex;
        }

        public string FieldName { get; }
        public int RecordIndex { get; }
        /// <summary>
        /// The stub's args carry no FieldValue, so a handler here finds the record only through
        /// FieldName and RecordIndex. In Aspose.Words, a handler reads the merged field's value
        /// from the data source.
        /// </summary>
        public System.Drawing.Image Image { get; set; }
    }
}
