/*
 * Builds an entry's new name from a formula, with each {filename} replaced by the old name without
 * its extension.
 */
using OneCommander;

namespace FileRenaming
{
	using Path = Alphaleonis.Win32.Filesystem.Path;

	internal static class FileNameRenamer
	{
		public static void ApplyNamePattern(cListEntry entry, string formula)
		{
			string currentFileName = Path.GetFileNameWithoutExtension(entry.FileName);
			string currentFileFilenameNoExt = Path.GetFileNameWithoutExtension(entry.FileNameNew);

			currentFileFilenameNoExt = formula.Replace("{filename}", currentFileName); // replaces {filename} with currentFileName

			// The old extension is kept: formula "{filename}_v2" on "report.txt" gives
			// "report_v2.txt".
			entry.FileNameNew = currentFileFilenameNoExt + Path.GetExtension(entry.FileName);
		}

	}
}
