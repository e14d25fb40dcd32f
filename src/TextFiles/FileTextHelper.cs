/*
 * Reads and writes whole text files: ReadFileText returns a file's contents or an empty string,
 * and WriteTextToFolder names a new file after the content's first 30 characters and returns a
 * status string.
 */
namespace TextFiles {
    using System;
    using System.IO;
    
    
    internal class FileTextHelper {
        
        public string ReadFileText(string filePath) {
            
            string text = "";
            // A missing file and a failed read both yield an empty string, the same as an empty
            // file.
            if (System.IO.File.Exists(filePath)) {
                try {
                    text = (System.IO.File.ReadAllText(filePath));
                }
                catch {
                    text = "";
                }
            }
            return text;
        }
        
        public string WriteTextToFolder(string folder, string content) {

			if (System.IO.Directory.Exists(folder))
			{
				string fileName = content.Substring(0, Math.Min(content.Length, 30));
				string text = content.Substring(0, content.Length);
				char[] array = new char[]
				{
					':',
					'.',
					Path.DirectorySeparatorChar,
					Path.AltDirectorySeparatorChar
				};
				// Example: content "a.b:c" gives fileName "a.b:c", which is invalid because of '.'
				// and ':', and ends as "a_b_c".
				bool nameIsValid = !string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(Path.GetInvalidPathChars()) < 0 && fileName.IndexOfAny(array) < 0;
				if (!nameIsValid)
				{
					foreach (char value in Path.GetInvalidFileNameChars())
					{
						fileName = fileName.Replace(value, '_');
					}
				}
				// Needed after the invalid-character pass, which keeps '.', so that no name ends
				// up holding any of these four characters.
				foreach (char value2 in array)
				{
					fileName = fileName.Replace(value2, '_');
				}
				string path = folder + Cryptography.Utilities.CryptoHelper.LookupString(1874) + fileName + Cryptography.Utilities.CryptoHelper.LookupString(8960);
				// An existing file is never overwritten; that case returns its own status.
				if (!File.Exists(path))
				{
					try
					{
                        System.IO.File.WriteAllText(path, text);
						return Cryptography.Utilities.CryptoHelper.LookupString(26258);
					}
					catch (Exception)
					{
                        return Cryptography.Utilities.CryptoHelper.LookupString(26266);
                    }
				}
				return Cryptography.Utilities.CryptoHelper.LookupString(26338);
			}
			return Cryptography.Utilities.CryptoHelper.LookupString(26370);
        }
    }
}
