/*
 * Builds file names and paths relative to the directory of the executing assembly, creates its
 * logs folder and log files on demand, and deletes files after waiting for them to be released.
 * Most entry points validate their arguments through the ThrowOn extension methods before touching
 * the file system. Name building appends a local timestamp in yyyyMMddHHmmss form. The
 * name-parsing helpers split on both kinds of slash without using Path.
 */
using Pridanor.Agent.Core.Extensions;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace Pridanor.Agent.Core.Utils
{
	public static class FileHelper
	{
		public const string LOGS_DIRECTORY = "logs";

		public static string BuildFileName(string subject, string extension, bool includeTimeStamp = true)
		{
			return FileHelper.BuildFileName(null, subject, extension, includeTimeStamp);
		}

		public static string BuildFileName(string prefix, string subject, string extension, bool includeTimeStamp = true)
		{
			// Extension to check for invalid file name
			subject.ThrowOnInvalidFileName(() => subject);
			extension.ThrowOnInvalidFileName(() => extension);

			// For example, prefix Log, subject upload and extension txt give "Log upload <14-digit
			// timestamp>.txt", or "Log upload.txt" without the timestamp.
			string file = "";

			if (!prefix.IsNullOrWhiteSpace())
			{
				extension.ThrowOnInvalidFileName(() => extension);

				file += prefix + " ";
			}

			file += subject;

			if (includeTimeStamp)
			{
				file += " " + FileHelper.GetTimeString();
			}

			file += "." + extension;

			return file;
		}

		public static string BuildLocalFilePath(string fileName)
		{
			fileName.ThrowOnNullOrWhiteSpace(() => fileName);
			// Extension to check for invalid file name
			fileName.ThrowOnInvalidFileName(() => fileName);

			// A second, explicit check against the platform's invalid file name characters, so a
			// name that contains a directory separator is rejected.
			if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				throw new ArgumentException("constains invalid characters", "fileName");
			}

			return Path.Combine(FileHelper.GetLocalDirectory(), fileName);
		}

		public static string EnsureLocalLogFileExists(string logFileName)
		{
			logFileName.ThrowOnNullOrWhiteSpace(() => logFileName);
			// Extension to check for invalid file name
			logFileName.ThrowOnInvalidFileName(() => logFileName);

			string path = Path.Combine(FileHelper.EnsureLocalLogDirectoryExists(), logFileName);
			if (!File.Exists(path))
			{
				// Disposing the stream at once keeps the new empty file from staying locked.
				using(File.Create(path))
				{

				}
			}

			return path;
		}

		public static void EnsureFileDne(string filePath, int deleteRetryAttempts = 10, int deleteRetryWaitMs = 500)
		{
			filePath.ThrowOnNullOrWhiteSpace(() => filePath);
			// Extension to check for invalid path
			filePath.ThrowOnInvalidPath(() => filePath);

			int currentAttempt = 0;

			if (FileHelper.FileExists(filePath))
			{
				// Polls every 200 ms up to deleteRetryAttempts times, about 2 seconds with the
				// defaults; the delete below runs even if the file never became available, so it
				// can still throw.
				while (!IsFileAvailableForDeletion(filePath) && currentAttempt < deleteRetryAttempts)
				{
					Thread.Sleep(200);
					currentAttempt++;
				}

				File.Delete(filePath);
			}
		}

		public static bool FileExists(string filePath)
		{
			filePath.ThrowOnNullOrWhiteSpace(() => filePath);
			// Extension to check for invalid path
			filePath.ThrowOnInvalidPath(() => filePath);

			return File.Exists(filePath);
		}

		public static bool FolderExists(string folderPath)
		{
			// Extension to check for invalid path
			folderPath.ThrowOnInvalidPath(() => folderPath);

			return Directory.Exists(folderPath);
		}

		public static string GetTimeString()
		{
			return DateTime.Now.ToString("yyyyMMddHHmmss");
		}

		public static string EnsureLocalDirectoryExists(string directory)
		{
			directory.ThrowOnNullOrWhiteSpace(() => directory);
			// Extension to check for invalid file name
			directory.ThrowOnInvalidFileName(() => directory);

			string path = Path.Combine(FileHelper.GetLocalDirectory(), directory);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			return path;
		}

		private static bool IsFileAvailableForDeletion(string path)
		{
			try
			{
				// Opening with no sharing succeeds only when no other handle is open; an empty
				// file also reports false, so it uses up the full wait.
				using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					return stream.Length > 0;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static string EnsureLocalLogDirectoryExists()
		{
			return FileHelper.EnsureLocalDirectoryExists(FileHelper.LOGS_DIRECTORY);
		}

		public static string GetLocalDirectory()
		{
			UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
			// Unescaping turns sequences such as %20 back into spaces.
			string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

			if (!String.IsNullOrWhiteSpace(uri.Host))
			{
				path = @"\\" + uri.Host + path;
			}

			return path;
		}

		public static string ReplaceExtension(string filePath, string extension)
		{
			// Extension to check for invalid path
			filePath.ThrowOnInvalidPath(() => filePath);
			// Extension to check for invalid file name
			extension.ThrowOnInvalidFileName(() => extension);

			string fileName = FileHelper.GetFileName(filePath, true);
			string replaceWith = FileHelper.GetFileName(filePath) + "." + extension;
			// String.Replace swaps every occurrence of the name, so C:\data\a.txt with csv becomes
			// C:\data\a.csv.
			return filePath.Replace(fileName, replaceWith);
		}

		public static string GetFileName(string filePath,  bool includeExtension = false)
		{
			string fileName = filePath;

			if (filePath.IsNullOrWhiteSpace())
			{
				return fileName;
			}

			// A backslash counts only past index 0, while a forward slash checked afterwards
			// overrides it, so forward slashes win when both appear.
			if (filePath.LastIndexOf("\\") > 0)
			{
				fileName = filePath.Substring(filePath.LastIndexOf("\\") + 1);
			}

			if (filePath.LastIndexOf("/") >= 0)
			{
				fileName = filePath.Substring(filePath.LastIndexOf("/") + 1);
			}

			if (!includeExtension)
			{
				// Only the last extension is dropped, so file.tar.gz becomes file.tar; a name
				// without a dot is returned as is.
				if (fileName.Contains("."))
				{
					fileName = fileName.Substring(0, fileName.LastIndexOf("."));
				}
			}

			return fileName;
		}
	}
}
