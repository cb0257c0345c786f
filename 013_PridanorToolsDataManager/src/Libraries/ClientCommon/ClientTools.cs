using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Forms.DataVisualization.Charting;

namespace Pridanor.Client.Common
{
    public static class ClientTools
    {
        /// <summary>
        /// The chart drawn as a bitmap (PNG rendering of the chart at its size).
        /// </summary>
        public static System.Drawing.Bitmap ConvertChartToBitmap(Chart chart)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                chart.SaveImage(stream, ChartImageFormat.Png);
                stream.Position = 0;
                using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(stream))
                {
                    return new System.Drawing.Bitmap(image);
                }
            }
        }

        public static BitmapSource ConvertChartToBitmapSource(Chart chart)
        {
            using (System.Drawing.Bitmap bitmap = ConvertChartToBitmap(chart))
            {
                return ConvertBitmapToBitmapSource(bitmap);
            }
        }

        /// <summary>
        /// A WPF image of the bitmap that does not depend on the bitmap afterwards.
        /// </summary>
        public static BitmapSource ConvertBitmapToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// Puts the files on the clipboard, to be pasted (copied, or moved with isMoveOperation) in the shell.
        /// </summary>
        public static void CopyFilesToClipboard(IEnumerable<string> filePaths, bool isMoveOperation)
        {
            StringCollection files = new StringCollection();
            files.AddRange(filePaths.ToArray());

            DataObject data = new DataObject();
            data.SetFileDropList(files);
            data.SetData("Preferred DropEffect", new MemoryStream(BitConverter.GetBytes(isMoveOperation ? 2 : 5)));
            Clipboard.SetDataObject(data, true);
        }

        /// <summary>
        /// The first element of the type with the name in the visual tree below the parent (e.g. a part of
        /// a control's template); null when there is none.
        /// </summary>
        public static T GetFrameworkElementByName<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            return GetFrameworkElements<T>(parent, element => element.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// The elements of the type below the parent (visual tree, and logical tree where the visual one is
        /// not built yet) that match the predicate.
        /// </summary>
        public static List<T> GetFrameworkElements<T>(DependencyObject parent, Func<T, bool> predicate) where T : FrameworkElement
        {
            List<T> found = new List<T>();
            DoCollectFrameworkElements(parent, predicate, found, new HashSet<DependencyObject>());
            return found;
        }

        private static void DoCollectFrameworkElements<T>(DependencyObject parent, Func<T, bool> predicate, List<T> found, HashSet<DependencyObject> visited) where T : FrameworkElement
        {
            List<DependencyObject> children = new List<DependencyObject>();
            if ((parent is Visual) || (parent is System.Windows.Media.Media3D.Visual3D))
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int index = 0; index < count; ++index)
                {
                    children.Add(VisualTreeHelper.GetChild(parent, index));
                }
            }
            children.AddRange(LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>());

            foreach (DependencyObject child in children)
            {
                if (!visited.Add(child))
                {
                    continue;
                }
                T element = child as T;
                if ((element != null) && predicate(element))
                {
                    found.Add(element);
                }
                DoCollectFrameworkElements(child, predicate, found, visited);
            }
        }

        /// <summary>
        /// Scrolls the item into view, ignoring a grid that cannot do it yet (e.g. not laid out).
        /// </summary>
        public static void ScrollIntoViewBestEffort(this DataGrid grid, object item)
        {
            try
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(item);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
