/*
 * Serves the PNG images embedded in the assembly as Bitmap objects, one property per file, each
 * routed through a shared loader that builds the full resource name.
 */
namespace Pridanor.Tools.DataManager.Properties
{
    using System.Drawing;

    /// <summary>
    /// The images the charts and reports use, read from the PNG files embedded from Resources/.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each read creates a new Bitmap, so callers get a separate image every time.
        /// </summary>
        internal static Bitmap Carbs2 { get { return DoLoadImage("Carbs2.png"); } }
        internal static Bitmap Exercise3 { get { return DoLoadImage("Exercise3.png"); } }
        internal static Bitmap Health3 { get { return DoLoadImage("Health3.png"); } }
        internal static Bitmap needle3 { get { return DoLoadImage("needle3.png"); } }
        internal static Bitmap negative_improvement { get { return DoLoadImage("negative_improvement.png"); } }
        internal static Bitmap positive_improvement { get { return DoLoadImage("positive_improvement.png"); } }

        private static Bitmap DoLoadImage(string fileName)
        {
            // The name is the fixed prefix plus the file name. GetManifestResourceStream returns
            // null when no resource has that exact name.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("Pridanor.Tools.DataManager.Resources." + fileName));
        }
    }
}
