/*
 * Saves and restores a DataGrid's column layout as a "GridInfo" XML element, with one Column child
 * for each column, keyed by its position in grid.Columns. FetchGridInfo records each column's
 * display index, actual width, visibility and any sort direction. RestoreGridInfo accepts either
 * the GridInfo element or a parent that holds one, writes those values back, and skips indices the
 * grid no longer has.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Client.Common
{
    /// <summary>
    /// Keeps a DataGrid's column layout (order, width, visibility, sorting) as a "GridInfo" element.
    /// </summary>
    public static class WpfGridTools
    {
        public const string GridInfoTag = "GridInfo";

        /// <summary>
        /// The grid's column layout, one Column element (by column index) each.
        /// </summary>
        public static XObject FetchGridInfo(DataGrid grid, XmlDocument ownerDocument)
        {
            XObject xGridInfo = new XObject(GridInfoTag, ownerDocument);
            // GridName is written for reference only; RestoreGridInfo does not compare it with the
            // grid it restores.
            xGridInfo.SetAttribute("GridName", grid.Name);
            for (int index = 0; index < grid.Columns.Count; ++index)
            {
                DataGridColumn column = grid.Columns[index];
                XObject xColumn = xGridInfo.AppendChild(new XObject("Column", ownerDocument));
                xColumn.SetAttribute("Index", index);
                xColumn.SetAttribute("DisplayIndex", column.DisplayIndex);
                // ActualWidth is the rendered width, so star or auto widths come back as fixed
                // pixel widths.
                xColumn.SetAttribute("Width", column.ActualWidth);
                xColumn.SetAttribute("Visibility", column.Visibility);
                if (column.SortDirection.HasValue)
                {
                    xColumn.SetAttribute("SortDirection", column.SortDirection.Value);
                }
            }
            return xGridInfo;
        }

        /// <summary>
        /// Applies the GridInfo element found in the settings to the grid's columns; columns the grid no
        /// longer has are skipped.
        /// </summary>
        public static void RestoreGridInfo(DataGrid grid, XObject xSettings)
        {
            // xSettings may be the GridInfo element itself or its parent; in the parent case only
            // the first GridInfo child is used.
            XmlElement xGridInfo = (xSettings.Element.Name == GridInfoTag) ? xSettings.Element : xSettings.Element.SelectSingleNode(GridInfoTag) as XmlElement;
            if (xGridInfo == null)
            {
                return;
            }

            // Applied in ascending DisplayIndex, because each DisplayIndex assignment shifts other
            // columns; setting the lowest first lets the final order match the saved one. For
            // example, saved indices 2, 0, 1 are applied in the order 0, 1, 2.
            foreach (XObject xColumn in xGridInfo.SelectNodes("Column").OfType<XmlElement>().Select(element => new XObject(element)).OrderBy(item => item.GetAttribute<int>("DisplayIndex")))
            {
                int index = xColumn.GetAttribute<int>("Index");
                if ((index < 0) || (index >= grid.Columns.Count))
                {
                    continue;
                }

                DataGridColumn column = grid.Columns[index];
                int displayIndex = xColumn.GetAttribute<int>("DisplayIndex");
                // Out-of-range display indices are ignored, because a DataGrid rejects them when
                // there are now fewer columns.
                if ((displayIndex >= 0) && (displayIndex < grid.Columns.Count))
                {
                    column.DisplayIndex = displayIndex;
                }
                double width = xColumn.GetAttribute<double>("Width");
                // A width of 0 or less keeps the column's current width.
                if (width > 0)
                {
                    column.Width = new DataGridLength(width);
                }
                column.Visibility = xColumn.GetAttributeAsEnum<Visibility>("Visibility");
                if (xColumn.HasAttribute("SortDirection"))
                {
                    // SortDirection only sets the column's sort arrow and does not re-sort the
                    // items.
                    column.SortDirection = xColumn.GetAttributeAsEnum<System.ComponentModel.ListSortDirection>("SortDirection");
                }
            }
        }
    }
}
