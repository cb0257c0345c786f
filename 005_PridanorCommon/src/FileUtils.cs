using System.IO;
using System.Text;

namespace Pridanor.Common
{
    public static class FileUtils
    {
        /// <summary>
        /// Writes the text to the file (UTF-8), replacing any file of that name.
        /// </summary>
        public static void WriteTextFile(string filePath, string text)
        {
            File.WriteAllText(filePath, text, Encoding.UTF8);
        }
    }
}
